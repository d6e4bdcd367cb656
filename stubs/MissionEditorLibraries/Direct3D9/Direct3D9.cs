// Stand-in for SlimDX.Direct3D9 (a Direct3D 9 device; not to be had here): plain types that let
// the editor's code run without a device. A texture holds the image it was made from.
using System;
using System.Drawing;
using System.IO;

namespace SlimDX.Direct3D9
{
	/// <summary>A rendering device. The editor copes with none (null); nothing here renders.</summary>
	public class Device : IDisposable
	{
		public void Dispose() { }
	}

	[Flags]
	public enum VertexFormat { None = 0, Position = 0x002, Diffuse = 0x040, Texture1 = 0x100 }

	public enum Usage { None = 0 }

	public enum Pool { Default = 0, Managed = 1, SystemMemory = 2 }

	public enum Filter { None = 1, Point = 2, Linear = 3, Box = 0x500000 }

	public enum Format { Unknown = 0, A8R8G8B8 = 21, Index16 = 101, Index32 = 102 }

	public enum PrimitiveType { PointList = 1, LineList = 2, LineStrip = 3, TriangleList = 4, TriangleStrip = 5, TriangleFan = 6 }

	/// <summary>A texture: here the image it was loaded from.</summary>
	public class Texture : IDisposable
	{
		Texture(Bitmap image) { Image = image; }

		public Bitmap Image { get; private set; }

		public static Texture FromFile(Device device, string fileName, int width, int height, int levelCount, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
		{
			return new Texture(new Bitmap(fileName));
		}

		public static Texture FromStream(Device device, Stream stream, Usage usage, Pool pool)
		{
			return new Texture(new Bitmap(stream));
		}

		public void Dispose()
		{
			if (Image != null)
				Image.Dispose();
			Image = null;
		}
	}
}
