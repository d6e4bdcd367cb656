// Stand-in for the designer attributes of the maker's libraries (not to be had): they tell a
// property grid how to order and filter marker properties. Nothing here draws anything.
using System;

namespace DataTypes
{
	/// <summary>The database data types that a property may be filtered to.</summary>
	public enum DataType { Int = 1, String = 2, Boolean = 4, Float = 5, Quaternion = 6, Shortname = 7, Vector = 8, Float2 = 9, EntityRef = 10, EntityRefRefresh = 11, Attachment = 12, ParameterReference = 16, Path = 20, RVPoint = 21 }

	/// <summary>Position of a property in a property grid; lower comes first.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class PropertyOrderAttribute : Attribute
	{
		public PropertyOrderAttribute(int order) { Order = order; }
		public int Order { get; }
	}

	/// <summary>The data types of the markers a property may point at.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class DataTypeFilterAttribute : Attribute
	{
		public DataTypeFilterAttribute(DataType[] dataTypes) { DataTypes = dataTypes; }
		public DataType[] DataTypes { get; }
	}

	/// <summary>The property is not drawn as a link between markers.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class NoDesignerLinkAttribute : Attribute { }
}
