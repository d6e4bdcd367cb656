// Stand-in for the game's texture tool TextureConditioner.exe (not to be had), which the mission
// editor runs beside itself to turn the mission image into a texture for a platform:
//   TextureConditioner -width W -height H -win|-xbox360|-ps3 "INPUT" "OUTPUT"
// It scales INPUT to W x H and writes OUTPUT as "TXTR", then the width and the height as 32-bit
// numbers, then each pixel's 32-bit ARGB value, row by row: numbers little-endian for -win,
// big-endian for the consoles. A wrong command line or an unreadable image exits with 1.
using System;
using System.Drawing;
using System.IO;
using System.Text;

static class Program
{
	static int Main(string[] args)
	{
		try
		{
			if (args.Length != 7 || args[0] != "-width" || args[2] != "-height")
				throw new ArgumentException("usage: TextureConditioner -width W -height H -win|-xbox360|-ps3 INPUT OUTPUT");
			int width = int.Parse(args[1]), height = int.Parse(args[3]);
			bool little;
			if (args[4] == "-win")
				little = true;
			else if (args[4] == "-xbox360" || args[4] == "-ps3")
				little = false;
			else
				throw new ArgumentException("Unknown platform " + args[4] + ".");

			using (Bitmap input = new Bitmap(args[5]))
			using (Bitmap scaled = new Bitmap(width, height))
			using (BinaryWriter output = new BinaryWriter(File.Create(args[6])))
			{
				using (Graphics graphics = Graphics.FromImage(scaled))
					graphics.DrawImage(input, 0, 0, width, height);
				output.Write(Encoding.ASCII.GetBytes("TXTR"));
				Write(output, width, little);
				Write(output, height, little);
				for (int y = 0; y < height; ++y)
					for (int x = 0; x < width; ++x)
						Write(output, scaled.GetPixel(x, y).ToArgb(), little);
			}
			Console.WriteLine("{0} -> {1} ({2}x{3}, {4})", args[5], args[6], width, height, args[4].Substring(1));
			return 0;
		}
		catch (Exception e)
		{
			Console.Error.WriteLine(e.Message);
			return 1;
		}
	}

	static void Write(BinaryWriter output, int value, bool little)
	{
		byte[] bytes = BitConverter.GetBytes(value);
		if (BitConverter.IsLittleEndian != little)
			Array.Reverse(bytes);
		output.Write(bytes);
	}
}
