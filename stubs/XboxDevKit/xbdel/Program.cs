// Stand-in for the Xbox 360 SDK's xbdel.exe (not to be had): deletes files on a dev kit.
//   xbdel /X:KIT [/R] [/H] [/F] xe:\PATH
// The dev kit stands in as a folder: drive xe: of kit KIT is %XEDK%\bin\devkits\KIT\xe. /R
// deletes a folder with all it holds; /H and /F (hidden and read-only files) are taken as given.
using System;
using System.IO;
using System.Linq;

static class Program
{
	static int Main(string[] args)
	{
		string kit = args.FirstOrDefault(a => a.StartsWith("/X:", StringComparison.OrdinalIgnoreCase));
		string target = args.LastOrDefault(a => !a.StartsWith("/"));
		if (kit == null || target == null || !target.StartsWith("xe:\\", StringComparison.OrdinalIgnoreCase))
		{
			Console.Error.WriteLine("usage: xbdel /X:KIT [/R] [/H] [/F] xe:\\PATH");
			return 1;
		}
		string path = Path.Combine(Environment.GetEnvironmentVariable("XEDK") ?? ".", "bin", "devkits", kit.Substring(3), "xe", target.Substring(4).Replace('\\', '/').TrimEnd('/'));
		if (Directory.Exists(path) && args.Contains("/R"))
			Directory.Delete(path, true);
		else if (File.Exists(path))
			File.Delete(path);
		else
		{
			Console.Error.WriteLine(target + " not found on " + kit.Substring(3) + ".");
			return 1;
		}
		Console.WriteLine("deleted " + target);
		return 0;
	}
}
