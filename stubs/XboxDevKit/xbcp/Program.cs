// Stand-in for the Xbox 360 SDK's xbcp.exe (not to be had): copies files to a dev kit.
//   xbcp /X:KIT [/R] [/H] [/Y] [/T] SOURCE xe:\FOLDER\
// SOURCE is a file or FOLDER\* (with /R, its subfolders too); /T creates the target folders. The
// dev kit stands in as a folder: drive xe: of kit KIT is %XEDK%\bin\devkits\KIT\xe. Without /Y an
// existing file is not overwritten.
using System;
using System.IO;
using System.Linq;

static class Program
{
	static int Main(string[] args)
	{
		string kit = args.FirstOrDefault(a => a.StartsWith("/X:", StringComparison.OrdinalIgnoreCase));
		string[] paths = args.Where(a => !a.StartsWith("/X:", StringComparison.OrdinalIgnoreCase) && !(a.Length == 2 && a[0] == '/')).ToArray();
		if (kit == null || paths.Length != 2 || !paths[1].StartsWith("xe:\\", StringComparison.OrdinalIgnoreCase))
		{
			Console.Error.WriteLine("usage: xbcp /X:KIT [/R] [/H] [/Y] [/T] SOURCE xe:\\FOLDER\\");
			return 1;
		}
		string source = paths[0].Replace('\\', '/');
		string target = Path.Combine(Environment.GetEnvironmentVariable("XEDK") ?? ".", "bin", "devkits", kit.Substring(3), "xe", paths[1].Substring(4).Replace('\\', '/'));
		if (!Directory.Exists(target) && !args.Contains("/T"))
		{
			Console.Error.WriteLine(paths[1] + " does not exist on " + kit.Substring(3) + ".");
			return 1;
		}
		try
		{
			if (source.EndsWith("/*"))
				Copy(source.Substring(0, source.Length - 2), target, args.Contains("/R"), args.Contains("/Y"));
			else
				CopyFile(source, Path.Combine(target, Path.GetFileName(source)), args.Contains("/Y"));
			return 0;
		}
		catch (IOException e)
		{
			Console.Error.WriteLine(e.Message);
			return 1;
		}
	}

	static void Copy(string folder, string target, bool recursive, bool overwrite)
	{
		if (!Directory.Exists(folder))
			throw new DirectoryNotFoundException(folder + " not found.");
		foreach (string file in Directory.GetFiles(folder))
			CopyFile(file, Path.Combine(target, Path.GetFileName(file)), overwrite);
		if (recursive)
			foreach (string subfolder in Directory.GetDirectories(folder))
				Copy(subfolder, Path.Combine(target, Path.GetFileName(subfolder)), true, overwrite);
	}

	static void CopyFile(string file, string target, bool overwrite)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(target));
		File.Copy(file, target, overwrite);
		Console.WriteLine(file + " -> " + target);
	}
}
