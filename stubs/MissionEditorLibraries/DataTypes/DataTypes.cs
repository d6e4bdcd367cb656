// Stand-in for the maker's DataTypes library (not to be had): the short-name and vector value
// types that the mission editor and the entity database stand-in use.
using System;
using System.Globalization;

namespace DataTypes
{
	/// <summary>
	/// A short identifier. Names compare without regard to case, as the database looks templates,
	/// components and parameters up by name in any case.
	/// </summary>
	public class ShortName : IComparable<ShortName>
	{
		public ShortName() : this("") { }
		public ShortName(string text) { Text = text ?? ""; }

		public string Text { get; }

		public override string ToString() { return Text; }
		public override bool Equals(object obj) { return obj is ShortName other && string.Equals(Text, other.Text, StringComparison.OrdinalIgnoreCase); }
		public override int GetHashCode() { return StringComparer.OrdinalIgnoreCase.GetHashCode(Text); }
		public int CompareTo(ShortName other) { return string.Compare(Text, other?.Text, StringComparison.OrdinalIgnoreCase); }
		public static bool operator ==(ShortName a, ShortName b) { return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b)); }
		public static bool operator !=(ShortName a, ShortName b) { return !(a == b); }
	}

	/// <summary>Two floats, written as "x y".</summary>
	public class Float2
	{
		public Float2(float x, float y) { X = x; Y = y; }
		public float X { get; set; }
		public float Y { get; set; }
		public override string ToString() { return Floats.Format(X, Y); }
		public static Float2 Parse(string s) { float[] f = Floats.Parse(s, 2); return new Float2(f[0], f[1]); }
	}

	/// <summary>Three floats, written as "x y z".</summary>
	public class Float3
	{
		public Float3(float x, float y, float z) { X = x; Y = y; Z = z; }
		public float X { get; set; }
		public float Y { get; set; }
		public float Z { get; set; }
		public override string ToString() { return Floats.Format(X, Y, Z); }
		public static Float3 Parse(string s) { float[] f = Floats.Parse(s, 3); return new Float3(f[0], f[1], f[2]); }
	}

	static class Floats
	{
		internal static string Format(params float[] values)
		{
			return string.Join(" ", Array.ConvertAll(values, v => v.ToString("R", CultureInfo.InvariantCulture)));
		}

		internal static float[] Parse(string s, int count)
		{
			string[] parts = s.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length != count)
				throw new FormatException("Expected " + count + " numbers in \"" + s + "\".");
			return Array.ConvertAll(parts, p => float.Parse(p, CultureInfo.InvariantCulture));
		}
	}
}
