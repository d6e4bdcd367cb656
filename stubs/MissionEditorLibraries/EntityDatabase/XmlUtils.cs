// Stand-in for the maker's EntityDatabase library (not to be had): XML helpers with typed
// attribute reading and writing, and XML load / save (text, and a packed binary form).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using DataTypes;
using XmlCompiler;

namespace EntityDatabase
{
	public static class XmlUtils
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		/// <summary>The first child element of that name; throws when there is none.</summary>
		public static XmlElement FindChildElement(XmlNode node, string name)
		{
			XmlElement element = node.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == name);
			if (element == null)
				throw new XmlException("Element <" + name + "> not found in <" + node.Name + ">.");
			return element;
		}

		/// <summary>The first child element; throws when there is none.</summary>
		public static XmlElement FindFirstChildElement(XmlNode node)
		{
			XmlElement element = node.ChildNodes.OfType<XmlElement>().FirstOrDefault();
			if (element == null)
				throw new XmlException("<" + node.Name + "> has no child element.");
			return element;
		}

		/// <summary>The attribute's value as T; throws when the attribute is missing.</summary>
		public static T GetAttributeValue<T>(XmlElement node, string name)
		{
			if (!node.HasAttribute(name))
				throw new XmlException("Attribute \"" + name + "\" not found in <" + node.Name + ">.");
			return (T)Parse(typeof(T), node.GetAttribute(name));
		}

		/// <summary>The attribute's value as T, or the default when the attribute is missing.</summary>
		public static T GetAttributeValue<T>(XmlElement node, string name, T defaultValue)
		{
			return node.HasAttribute(name) ? (T)Parse(typeof(T), node.GetAttribute(name)) : defaultValue;
		}

		public static object GetAttributeValue(XmlElement node, string name, Type type, object defaultValue)
		{
			return node.HasAttribute(name) ? Parse(type, node.GetAttribute(name)) : defaultValue;
		}

		public static void SetAttributeValue<T>(XmlElement node, string name, T value)
		{
			SetAttributeValue(node, name, typeof(T), value);
		}

		public static void SetAttributeValue(XmlElement node, string name, Type type, object value)
		{
			node.SetAttribute(name, Format(type, value));
		}

		/// <summary>Reads an XML file; whitespace is dropped unless <paramref name="ignoreWhitespace"/> is false.</summary>
		public static XmlDocument LoadXmlFromFile(string fileName, bool ignoreWhitespace)
		{
			XmlReaderSettings settings = new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = ignoreWhitespace };
			XmlDocument doc = new XmlDocument();
			using (XmlReader reader = XmlReader.Create(fileName, settings))
				doc.Load(reader);
			return doc;
		}

		public static void SaveXmlToFile(XmlDocument doc, string fileName)
		{
			XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
			using (XmlWriter writer = XmlWriter.Create(fileName, settings))
				doc.Save(writer);
		}

		/// <summary>
		/// Writes the document packed: "BXML", then each element as its name, its attributes
		/// (count, then name and value pairs), its text and its child elements (count, then each).
		/// Counts are 32-bit in the given byte order; strings are a count and UTF-8 bytes.
		/// </summary>
		public static void SaveBinaryXmlToFile(XmlDocument doc, string fileName, Endianness endianness)
		{
			using (FileStream stream = File.Create(fileName))
			{
				stream.Write(Encoding.ASCII.GetBytes("BXML"), 0, 4);
				WriteElement(stream, doc.DocumentElement, endianness);
			}
		}

		static void WriteElement(Stream stream, XmlElement element, Endianness endianness)
		{
			WriteString(stream, element.Name, endianness);
			WriteCount(stream, element.Attributes.Count, endianness);
			foreach (XmlAttribute attribute in element.Attributes)
			{
				WriteString(stream, attribute.Name, endianness);
				WriteString(stream, attribute.Value, endianness);
			}
			WriteString(stream, string.Concat(element.ChildNodes.OfType<XmlText>().Select(t => t.Value)), endianness);
			XmlElement[] children = element.ChildNodes.OfType<XmlElement>().ToArray();
			WriteCount(stream, children.Length, endianness);
			foreach (XmlElement child in children)
				WriteElement(stream, child, endianness);
		}

		static void WriteString(Stream stream, string text, Endianness endianness)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			WriteCount(stream, bytes.Length, endianness);
			stream.Write(bytes, 0, bytes.Length);
		}

		static void WriteCount(Stream stream, int count, Endianness endianness)
		{
			byte[] bytes = BitConverter.GetBytes(count);
			if (BitConverter.IsLittleEndian != (endianness == Endianness.Little))
				Array.Reverse(bytes);
			stream.Write(bytes, 0, 4);
		}

		static object Parse(Type type, string text)
		{
			if (type == typeof(string)) return text;
			if (type.IsEnum) return Enum.Parse(type, text, true);
			if (type == typeof(bool)) return text == "1" || bool.Parse(text);
			if (type == typeof(ShortName)) return new ShortName(text);
			if (type == typeof(Float2)) return Float2.Parse(text);
			if (type == typeof(Float3)) return Float3.Parse(text);
			if (type == typeof(float[])) return Floats(text, -1);
			if (type == typeof(SharpDX.Vector3)) { float[] f = Floats(text, 3); return new SharpDX.Vector3(f); }
			if (type == typeof(SharpDX.Matrix)) return new SharpDX.Matrix(Floats(text, 16));
			if (type == typeof(PointF)) { float[] f = Floats(text, 2); return new PointF(f[0], f[1]); }
			if (type == typeof(Color)) return (Color)TypeDescriptor.GetConverter(typeof(Color)).ConvertFromInvariantString(text);
			if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(text, type, Inv);
			TypeConverter converter = TypeDescriptor.GetConverter(type);
			if (converter.CanConvertFrom(typeof(string)))
				return converter.ConvertFromInvariantString(text);
			throw new NotSupportedException("Cannot read a " + type.Name + " from XML.");
		}

		static string Format(Type type, object value)
		{
			if (value == null) return "";
			if (value is float[] floats) return string.Join(" ", floats.Select(f => f.ToString("R", Inv)));
			if (value is SharpDX.Vector3 v) return string.Join(" ", v.ToArray().Select(f => f.ToString("R", Inv)));
			if (value is SharpDX.Matrix m) return string.Join(" ", m.ToArray().Select(f => f.ToString("R", Inv)));
			if (value is PointF p) return p.X.ToString("R", Inv) + " " + p.Y.ToString("R", Inv);
			if (value is Color c) return TypeDescriptor.GetConverter(typeof(Color)).ConvertToInvariantString(c);
			if (value is IFormattable formattable && !(value is Enum)) return formattable.ToString(value is float || value is double ? "R" : null, Inv);
			TypeConverter converter = TypeDescriptor.GetConverter(value.GetType());
			if (!(value is Enum) && converter.CanConvertFrom(typeof(string)) && converter.CanConvertTo(typeof(string)))
				return converter.ConvertToInvariantString(value);
			return value.ToString();
		}

		static float[] Floats(string text, int count)
		{
			float[] values = text.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => float.Parse(p, Inv)).ToArray();
			if (count >= 0 && values.Length != count)
				throw new FormatException("Expected " + count + " numbers in \"" + text + "\".");
			return values;
		}
	}
}
