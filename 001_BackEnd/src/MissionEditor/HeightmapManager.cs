/*
 * Loads a terrain description from an XML file, memory-maps the raw heightmap it names, and
 * answers altitude queries for world positions. Load must run first: until then, and after
 * Dispose, every sample reads as 0, so GetHeight returns the minimum altitude. GetHeight turns a
 * world point into pixel coordinates through the world rectangle, reads four neighbouring 16-bit
 * samples, scales each into the altitude range and blends them bilinearly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using EntityDatabase;
using DataTypes;
using MemoryMappedFile;
using System.Runtime.InteropServices;

namespace MissionEditor
{
	public class HeightmapManager : IDisposable
	{
		#region --- public ---

		/// <summary>
		/// Until Load replaces it, the world rectangle spans 20000 by 10000 units from the origin,
		/// and the zero map size puts every sample lookup out of range.
		/// </summary>
		public HeightmapManager()
		{
			m_heightmapWidth = 0;
			m_heightmapHeight = 0;
			m_heightmapMin = 0;
			m_heightmapMax = 0;

			RectangleF rect = new RectangleF();
			rect.X = 0;
			rect.Y = 0;
			rect.Width = 20000;
			rect.Height = 10000;

			m_worldRect = rect;
		}

		public RectangleF WorldRect
		{
			get
			{
				return m_worldRect;
			}
		}

		public void Load(string filename)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.CheckCharacters = false;
			settings.IgnoreComments = true;
			settings.IgnoreProcessingInstructions = true;

			XmlDocument doc = new XmlDocument();
			doc.Load(XmlReader.Create(filename, settings));

			XmlElement rectEl = XmlUtils.FindChildElement(doc.DocumentElement, "Rect");

			float x1 = XmlUtils.GetAttributeValue<float>(rectEl, "x1");
			float y1 = XmlUtils.GetAttributeValue<float>(rectEl, "y1");
			float x2 = XmlUtils.GetAttributeValue<float>(rectEl, "x2");
			float y2 = XmlUtils.GetAttributeValue<float>(rectEl, "y2");

			// The XML gives opposite corners, so x1=100 and x2=300 give a width of 200.
			m_worldRect = new RectangleF(x1, y1, x2 - x1, y2 - y1);

			XmlElement el = XmlUtils.FindChildElement(doc.DocumentElement, "Heightmap");

			string hfilename = XmlUtils.GetAttributeValue<string>(el, "filename");
			m_heightmapMin = XmlUtils.GetAttributeValue<float>(el, "minAlt");
			m_heightmapMax = XmlUtils.GetAttributeValue<float>(el, "maxAlt");
			int width = XmlUtils.GetAttributeValue<int>(el, "width");
			int height = XmlUtils.GetAttributeValue<int>(el, "height");

			string fullfn = Path.Combine(Path.GetDirectoryName(filename), hfilename);

			FileInfo fi = new FileInfo(fullfn);

			// Each sample takes two bytes, so a 1024 by 512 map needs exactly 1,048,576 bytes; any
			// other size throws before the file is mapped.
			if (width < 0 || height < 0 || fi.Length != (long)width * height * 2)
				throw new Exception("Heightmap file size does not match its width and height.");

			m_heightmapWidth = width;
			m_heightmapHeight = height;

			m_file = new MemoryMappedFile.MemoryMappedFile(fullfn);
		}

		/// <summary>
		/// Returns height at point p.
		/// </summary>
		/// <param name="p">World position</param>
		/// <returns>Height in meters</returns>
		public unsafe float GetHeight(PointF p)
		{
			// Center of top-left pixel is at 0,0

			float x = (p.X - m_worldRect.X) / m_worldRect.Width * m_heightmapWidth;
			float y = (p.Y - m_worldRect.Y) / m_worldRect.Height * m_heightmapHeight;

			int x1 = (int)Math.Floor(x);
			int x2 = (int)Math.Ceiling(x);
			int y1 = (int)Math.Floor(y);
			int y2 = (int)Math.Ceiling(y);

			// Each sample is scaled to 0..1 and then into the altitude range: 65535 gives maxAlt
			// and 0 gives minAlt.
			float h11 = GetHeightSample(x1, y1) / (float)UInt16.MaxValue;
			float a11 = (m_heightmapMax - m_heightmapMin) * h11 + m_heightmapMin;
			float h21 = GetHeightSample(x2, y1) / (float)UInt16.MaxValue;
			float a21 = (m_heightmapMax - m_heightmapMin) * h21 + m_heightmapMin;
			float h12 = GetHeightSample(x1, y2) / (float)UInt16.MaxValue;
			float a12 = (m_heightmapMax - m_heightmapMin) * h12 + m_heightmapMin;
			float h22 = GetHeightSample(x2, y2) / (float)UInt16.MaxValue;
			float a22 = (m_heightmapMax - m_heightmapMin) * h22 + m_heightmapMin;

			// With a map width of 1000 over the default 20000-unit rectangle, p.X=30 gives x=1.5,
			// so x1=1, x2=2 and f=0.5 takes the midpoint of the two samples.
			float f = x - x1;

			float ax1 = (a21 - a11) * f + a11;
			float ax2 = (a22 - a12) * f + a12;

			return (ax2 - ax1) * (y - y1) + ax1;
		}

		// Returns 16-bit value at x,y
		unsafe ushort GetHeightSample(int x, int y)
		{
			var file = m_file;

			// Coordinates out of range read as 0 and never touch memory outside the mapping.
			if (file == null || x < 0 || x >= m_heightmapWidth || y <= 0 || y >= m_heightmapHeight)
				return 0;

			byte* ptr = (byte*)m_file.Pointer.ToPointer();

			// Rows are counted from the end of the file: y=1 reads row height-1.
			long o = ((long)(m_heightmapHeight - y) * m_heightmapWidth + x) * 2;

			// The first byte is the high byte, so bytes 0x01 and 0x02 give 258.
			ushort height =	(ushort)(ptr[o] * 256 + ptr[o + 1]);

			return height;
		}
		#endregion

		RectangleF m_worldRect;
		int m_heightmapWidth;
		int m_heightmapHeight;
		float m_heightmapMin, m_heightmapMax;

		MemoryMappedFile.MemoryMappedFile m_file;

		#region IDisposable Members

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool isDisposing)
		{
			if (isDisposing)
			{
				if (m_file != null)
				{
					m_file.Dispose();
					// Clearing the field makes later lookups return 0 instead of using the
					// released mapping.
					m_file = null;
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
