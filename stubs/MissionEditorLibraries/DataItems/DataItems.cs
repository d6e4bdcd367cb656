// Stand-in for the maker's DataItems library (not to be had): a tree of named data items (lists,
// dictionaries and typed values) packed into one binary package file such as templates.dat.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace DataItems
{
	/// <summary>A named item of a package.</summary>
	public abstract class DataItem
	{
		protected DataItem(string name) { Name = name; }
		public string Name { get; }
		internal abstract void Pack(PackWriter writer);
	}

	/// <summary>Items in order.</summary>
	public class DataItemList : DataItem
	{
		readonly List<DataItem> m_items = new List<DataItem>();
		public DataItemList(string name) : base(name) { }
		public int Length { get { return m_items.Count; } }
		public void append(DataItem item) { m_items.Add(item); }
		internal override void Pack(PackWriter w)
		{
			w.Byte(1); w.String(Name); w.Int(m_items.Count);
			foreach (DataItem item in m_items) item.Pack(w);
		}
	}

	/// <summary>Items under keys; a key appears once.</summary>
	public class DataItemDictionary : DataItem
	{
		readonly List<KeyValuePair<string, DataItem>> m_items = new List<KeyValuePair<string, DataItem>>();
		public DataItemDictionary(string name) : base(name) { }
		public int Length { get { return m_items.Count; } }
		public void insert(string key, DataItem item)
		{
			if (m_items.Any(i => i.Key == key))
				throw new ArgumentException("Key \"" + key + "\" is already in dictionary " + Name + ".");
			m_items.Add(new KeyValuePair<string, DataItem>(key, item));
		}
		internal override void Pack(PackWriter w)
		{
			w.Byte(2); w.String(Name); w.Int(m_items.Count);
			foreach (var item in m_items) { w.String(item.Key); item.Value.Pack(w); }
		}
	}

	/// <summary>A value of a variant type, given as text and packed by its type.</summary>
	public class Variant : DataItem
	{
		public Variant(string name, string typeName, string value) : base(name) { TypeName = typeName; Value = value; }
		public string TypeName { get; }
		public string Value { get; }
		internal override void Pack(PackWriter w)
		{
			VariantType type = w.Cache.getTypes().getType(TypeName);
			if (type == null)
				throw new InvalidOperationException("Variant " + Name + " has unknown type " + TypeName + ".");
			w.Byte(3); w.String(Name); w.FourCC(type.TypeId);
			ValueBin bin = w.Cache.FindBin(type);
			if (bin != null) w.Int(bin.IndexOf(Value));
			else type.Pack(w, Value);
		}
	}

	/// <summary>The root item of a package file with the package's name and four-letter kind.</summary>
	public class DataItemPackage
	{
		public DataItemPackage(string name, DataItem root, string kind) { Name = name; Root = root; Kind = kind; }
		public string Name { get; }
		public DataItem Root { get; }
		public string Kind { get; }
	}

	/// <summary>A type of variant value: its name in the data, its four-letter id and its packing.</summary>
	public abstract class VariantType
	{
		public abstract string TypeName { get; }
		public abstract string TypeId { get; }
		internal virtual void Pack(PackWriter w, string value) { w.String(value); }
	}

	public class VariantType_Shortname : VariantType
	{
		public override string TypeName { get { return "shortname"; } }
		public override string TypeId { get { return "shrt"; } }
	}

	class SimpleVariantType : VariantType
	{
		readonly string m_name, m_id; readonly int m_floats;
		public SimpleVariantType(string name, string id, int floats) { m_name = name; m_id = id; m_floats = floats; }
		public override string TypeName { get { return m_name; } }
		public override string TypeId { get { return m_id; } }
		internal override void Pack(PackWriter w, string value)
		{
			CultureInfo inv = CultureInfo.InvariantCulture;
			if (m_name == "bool") w.Byte((byte)(value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : 0));
			else if (m_name == "int32") w.Int(int.Parse(value, inv));
			else if (m_floats > 0)
			{
				string[] parts = value.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length != m_floats)
					throw new FormatException("A " + m_name + " needs " + m_floats + " numbers, not \"" + value + "\".");
				foreach (string p in parts) w.Float(float.Parse(p, inv));
			}
			else w.String(value);
		}
	}

	/// <summary>The variant types a packer knows, by name.</summary>
	public class VariantTypes
	{
		readonly Dictionary<string, VariantType> m_types = new Dictionary<string, VariantType>();
		internal VariantTypes()
		{
			registerType(new SimpleVariantType("bool", "bool", 0));
			registerType(new SimpleVariantType("int32", "i32 ", 0));
			registerType(new SimpleVariantType("float", "flt ", 1));
			registerType(new SimpleVariantType("vector3", "vec3", 3));
			registerType(new SimpleVariantType("quat", "quat", 4));
			registerType(new SimpleVariantType("sstring", "sstr", 0));
			registerType(new SimpleVariantType("dstring", "dstr", 0));
			registerType(new VariantType_Shortname());
		}
		public void registerType(VariantType type) { m_types[type.TypeName] = type; }
		public VariantType getType(string name) { VariantType t; return m_types.TryGetValue(name, out t) ? t : null; }
	}

	/// <summary>A short name value, as held in a value bin.</summary>
	public class Shortname
	{
		public Shortname(string text) { Text = text; }
		public string Text { get; }
	}

	/// <summary>A table of the distinct values of one variant type; values are packed as indices into it.</summary>
	public abstract class ValueBin
	{
		readonly List<string> m_values = new List<string>();
		protected ValueBin(VariantType type) { Type = type; }
		public VariantType Type { get; }
		internal IList<string> Values { get { return m_values; } }
		internal int IndexOf(string value)
		{
			int i = m_values.IndexOf(value);
			if (i < 0) { m_values.Add(value); i = m_values.Count - 1; }
			return i;
		}
	}

	public class ValueBin<T> : ValueBin
	{
		public ValueBin(VariantType type) : base(type)
		{
			if (type == null)
				throw new ArgumentNullException("type");
		}
	}

	/// <summary>The types and value bins of a packer.</summary>
	public class ValueCache
	{
		readonly VariantTypes m_types = new VariantTypes();
		readonly List<ValueBin> m_bins = new List<ValueBin>();
		public VariantTypes getTypes() { return m_types; }
		public void addTypeBin(ValueBin bin) { m_bins.Add(bin); }
		internal IList<ValueBin> Bins { get { return m_bins; } }
		internal ValueBin FindBin(VariantType type) { return m_bins.FirstOrDefault(b => b.Type == type); }
	}

	/// <summary>
	/// Writes a package: its kind, its name, the value bins (type id, count, values), then the item
	/// tree. Numbers are in the chosen byte order.
	/// </summary>
	public class BinaryPacker
	{
		readonly ValueCache m_cache = new ValueCache();
		public bool LittleEndian { get; set; } = true;
		public ValueCache getValueCache() { return m_cache; }

		public void saveAs(string fileName, DataItemPackage package)
		{
			foreach (ValueBin bin in m_cache.Bins) bin.Values.Clear();
			PackWriter body = new PackWriter(m_cache, LittleEndian);
			package.Root.Pack(body);
			PackWriter file = new PackWriter(m_cache, LittleEndian);
			file.FourCC(package.Kind);
			file.String(package.Name);
			file.Int(m_cache.Bins.Count);
			foreach (ValueBin bin in m_cache.Bins)
			{
				file.FourCC(bin.Type.TypeId);
				file.Int(bin.Values.Count);
				foreach (string value in bin.Values) file.String(value);
			}
			file.Bytes(body.ToArray());
			File.WriteAllBytes(fileName, file.ToArray());
		}
	}

	class PackWriter
	{
		readonly MemoryStream m_stream = new MemoryStream();
		readonly bool m_little;
		public PackWriter(ValueCache cache, bool little) { Cache = cache; m_little = little; }
		public ValueCache Cache { get; }
		public void Byte(byte b) { m_stream.WriteByte(b); }
		public void Bytes(byte[] b) { m_stream.Write(b, 0, b.Length); }
		public void Int(int v) { Ordered(BitConverter.GetBytes(v)); }
		public void Float(float v) { Ordered(BitConverter.GetBytes(v)); }
		public void String(string s) { byte[] b = Encoding.UTF8.GetBytes(s); Int(b.Length); Bytes(b); }
		public void FourCC(string id)
		{
			if (id.Length != 4) throw new ArgumentException("A four-letter id is needed, not \"" + id + "\".");
			Bytes(Encoding.ASCII.GetBytes(id));
		}
		void Ordered(byte[] b) { if (BitConverter.IsLittleEndian != m_little) Array.Reverse(b); Bytes(b); }
		public byte[] ToArray() { return m_stream.ToArray(); }
	}
}

namespace DataItems.ObjectItems
{
	/// <summary>Items that hold objects; the mission editor imports the namespace only.</summary>
	internal static class ObjectItemsNamespace { }
}
