/*
 * Turns a declared Type plus a boxed value into a node of the ValueNodes tree. GetTypeCode reduces
 * a type to a ValueTypeCode after stripping by-ref and Nullable wrappers. CreateNode classifies
 * both the declared type and the runtime value, then picks a node class by the declared category:
 * PrimitiveValue, WideIntegerValue, FloatValue, NativeIntValue, StringValue or ObjectValue. It
 * allows a fixed set of conversions, chiefly from char and bool, and throws InvalidCastException
 * for any other pairing, then wraps the result in ByRefValue for by-ref types. Enums and
 * unclassified types go through CreateObjectNode, which tries the enum's underlying integer first
 * and falls back to ObjectValue.
 */
using System;


namespace ValueSerialization
{
	internal partial class ValueNodes
	{
		internal abstract partial class ValueNode
		{
			/// <summary>
			/// Each node kind implements this; AsReferenceNode calls it only when HasReference() is
			/// true, and ObjectValue.CopyFrom stores its result.
			/// </summary>
			internal abstract ValueNodes.ValueNode Resolve();

			/// <summary>
			/// Classifies by exact type identity, so only the listed primitives, string and object
			/// get their own code; a null type gives Null.
			/// </summary>
			internal static ValueNodes.ValueTypeCode GetTypeCode(Type type)
			{
				Type resolvedType = type;
				if (resolvedType == null)
					return ValueNodes.ValueTypeCode.Null;
				// A by-ref type such as ref int is classified by its element type, so ref int and
				// int share a code.
				if (resolvedType.IsByRef)
					resolvedType = resolvedType.GetElementType();
				// Nullable<T> is unwrapped, so int? maps to Int32 just like int.
				if (resolvedType != null && Nullable.GetUnderlyingType(resolvedType) != null)
					resolvedType = Nullable.GetUnderlyingType(resolvedType);
				if (resolvedType == typeof (string))
					return ValueNodes.ValueTypeCode.String;
				if (resolvedType == typeof (byte))
					return ValueNodes.ValueTypeCode.Byte;
				if (resolvedType == typeof (sbyte))
					return ValueNodes.ValueTypeCode.SByte;
				if (resolvedType == typeof (short))
					return ValueNodes.ValueTypeCode.Int16;
				if (resolvedType == typeof (ushort))
					return ValueNodes.ValueTypeCode.UInt16;
				if (resolvedType == typeof (int))
					return ValueNodes.ValueTypeCode.Int32;
				if (resolvedType == typeof (uint))
					return ValueNodes.ValueTypeCode.UInt32;
				if (resolvedType == typeof (long))
					return ValueNodes.ValueTypeCode.Int64;
				if (resolvedType == typeof (ulong))
					return ValueNodes.ValueTypeCode.UInt64;
				if (resolvedType == typeof (float))
					return ValueNodes.ValueTypeCode.Single;
				if (resolvedType == typeof (double))
					return ValueNodes.ValueTypeCode.Double;
				if (resolvedType == typeof (bool))
					return ValueNodes.ValueTypeCode.Boolean;
				if (resolvedType == typeof (IntPtr))
					return ValueNodes.ValueTypeCode.IntPtr;
				if (resolvedType == typeof (UIntPtr))
					return ValueNodes.ValueTypeCode.UIntPtr;
				if (resolvedType == typeof (char))
					return ValueNodes.ValueTypeCode.Char;
				// Only exactly System.Object matches here; a derived class falls through.
				if (resolvedType == typeof (object))
					return ValueNodes.ValueTypeCode.Object;
				// Enums are tested after every exact match; anything left, such as decimal, a
				// struct or a class, is Other.
				if (resolvedType.IsEnum)
					return ValueNodes.ValueTypeCode.Enum;
				return ValueNodes.ValueTypeCode.Other;
			}

			/// <summary>
			/// The switch is keyed on the declared type; the runtime value's code then picks the
			/// conversion. Unboxing casts below rely on valueCode matching the boxed type exactly.
			/// </summary>
			internal static ValueNodes.ValueNode CreateNode(Type type, object value)
			{
				ValueNodes.ValueTypeCode typeCode = ValueNodes.ValueNode.GetTypeCode(type);
				ValueNodes.ValueTypeCode valueCode = ValueNodes.ValueTypeCode.Null;
				// A null value keeps valueCode Null, which only the String, Boolean, Object, Enum
				// and Other branches accept; every other branch throws for it.
				if (value != null)
					valueCode = ValueNodes.ValueNode.GetTypeCode(value.GetType());
				ValueNodes.ValueNode node = null;
				switch (typeCode)
				{
				// A null declared type throws here, before type.IsByRef at the end is reached.
				case ValueNodes.ValueTypeCode.Null:
					throw new InvalidCastException ();
				// A char target accepts any integer of 32 bits or fewer and stores it as int with
				// the Char flag; bool and 64-bit values are rejected.
				case ValueNodes.ValueTypeCode.Char:
					switch (valueCode)
					{
					case ValueNodes.ValueTypeCode.Byte:
						node = new ValueNodes.PrimitiveValue(Convert.ToInt32 ((byte)value), ValueNodes.ValueFlags.Char);
						break;
					case ValueNodes.ValueTypeCode.Char:
						node = new ValueNodes.PrimitiveValue(Convert.ToInt32 ((char)value), ValueNodes.ValueFlags.Char);
						break;
					case ValueNodes.ValueTypeCode.SByte:
						node = new ValueNodes.PrimitiveValue(Convert.ToInt32 ((sbyte)value), ValueNodes.ValueFlags.Char);
						break;
					case ValueNodes.ValueTypeCode.UInt16:
						node = new ValueNodes.PrimitiveValue(Convert.ToInt32 ((ushort)value), ValueNodes.ValueFlags.Char);
						break;
					case ValueNodes.ValueTypeCode.Int16:
						node = new ValueNodes.PrimitiveValue(Convert.ToInt32 ((short)value), ValueNodes.ValueFlags.Char);
						break;
					case ValueNodes.ValueTypeCode.UInt32:
						// The uint is reinterpreted as int; in an unchecked context 4294967295
						// becomes -1.
						node = new ValueNodes.PrimitiveValue((int)(uint)value, ValueNodes.ValueFlags.Char);
						break;
					case ValueNodes.ValueTypeCode.Int32:
						node = new ValueNodes.PrimitiveValue ((int)value, ValueNodes.ValueFlags.Char);
						break;
					default:
						throw new InvalidCastException ();
					}
					break;
				case ValueNodes.ValueTypeCode.String:
					// The as-cast yields null for any non-string value, so a mismatched value
					// gives a StringValue holding null instead of throwing.
					node = new ValueNodes.StringValue (value as string);
					break;
				case ValueNodes.ValueTypeCode.Byte:
					switch (valueCode)
					{
					case ValueNodes.ValueTypeCode.Byte:
						node = new ValueNodes.PrimitiveValue(Convert.ToInt32 ((byte)value), ValueNodes.ValueFlags.Byte);
						break;
					case ValueNodes.ValueTypeCode.Char:
						// Narrowing keeps only the low 8 bits: in an unchecked context char 0x141
						// becomes 0x41, stored as 65.
						node = new ValueNodes.PrimitiveValue((int)(byte)(char)value, ValueNodes.ValueFlags.Byte);
						break;
					case ValueNodes.ValueTypeCode.Boolean:
						if ((bool)value)
							node = new ValueNodes.PrimitiveValue(1, ValueNodes.ValueFlags.Byte);
						else
							node = new ValueNodes.PrimitiveValue(0, ValueNodes.ValueFlags.Byte);
						break;
					case ValueNodes.ValueTypeCode.SByte:
						// The sbyte's bit pattern is reused, so -1 becomes 255.
						node = new ValueNodes.PrimitiveValue((int)(byte)(sbyte)value, ValueNodes.ValueFlags.Byte);
						break;
					default:
						throw new InvalidCastException ();
					}
					break;
				case ValueNodes.ValueTypeCode.SByte:
					switch (valueCode)
					{
					case ValueNodes.ValueTypeCode.SByte:
						node = new ValueNodes.PrimitiveValue(Convert.ToInt32 ((sbyte)value), ValueNodes.ValueFlags.SByte);
						break;
					case ValueNodes.ValueTypeCode.Char:
						node = new ValueNodes.PrimitiveValue((int)(sbyte)(char)value, ValueNodes.ValueFlags.SByte);
						break;
					case ValueNodes.ValueTypeCode.Boolean:
						if ((bool)value)
							node = new ValueNodes.PrimitiveValue(1, ValueNodes.ValueFlags.SByte);
						else
							node = new ValueNodes.PrimitiveValue(0, ValueNodes.ValueFlags.SByte);
						break;
					case ValueNodes.ValueTypeCode.Byte:
						// Reinterpreted as signed, so byte 200 becomes -56.
						node = new ValueNodes.PrimitiveValue((int)(sbyte)(byte)value, ValueNodes.ValueFlags.SByte);
						break;
					default:
						throw new InvalidCastException ();
					}
					break;
				// The 16- and 32-bit targets accept only their own type, char and bool; an Int32
				// target given a short value throws.
				case ValueNodes.ValueTypeCode.UInt16:
					switch (valueCode)
					{
					case ValueNodes.ValueTypeCode.UInt16:
						node = new ValueNodes.PrimitiveValue(Convert.ToInt32 ((ushort)value), ValueNodes.ValueFlags.UInt16);
						break;
					case ValueNodes.ValueTypeCode.Char:
						node = new ValueNodes.PrimitiveValue(Convert.ToInt32 ((char)value), ValueNodes.ValueFlags.UInt16);
						break;
					case ValueNodes.ValueTypeCode.Boolean:
						if ((bool)value)
							node = new ValueNodes.PrimitiveValue(1, ValueNodes.ValueFlags.UInt16);
						else
							node = new ValueNodes.PrimitiveValue(0, ValueNodes.ValueFlags.UInt16);
						break;
					default:
						throw new InvalidCastException ();
					}
					break;
				case ValueNodes.ValueTypeCode.Int16:
					switch (valueCode)
					{
					case ValueNodes.ValueTypeCode.Int16:
						node = new ValueNodes.PrimitiveValue(Convert.ToInt32 ((short)value), ValueNodes.ValueFlags.Int16);
						break;
					case ValueNodes.ValueTypeCode.Char:
						// A char above 0x7FFF wraps negative in an unchecked context: 0xFFFF
						// becomes -1.
						node = new ValueNodes.PrimitiveValue((int)(short)(char)value, ValueNodes.ValueFlags.Int16);
						break;
					case ValueNodes.ValueTypeCode.Boolean:
						if ((bool)value)
							node = new ValueNodes.PrimitiveValue(1, ValueNodes.ValueFlags.Int16);
						else
							node = new ValueNodes.PrimitiveValue(0, ValueNodes.ValueFlags.Int16);
						break;
					default:
						throw new InvalidCastException ();
					}
					break;
				case ValueNodes.ValueTypeCode.UInt32:
					switch (valueCode)
					{
					case ValueNodes.ValueTypeCode.UInt32:
						// UInt32 is stored through the uint overload, while the smaller types all
						// go through int.
						node = new ValueNodes.PrimitiveValue(Convert.ToUInt32 ((uint)value), ValueNodes.ValueFlags.UInt32);
						break;
					case ValueNodes.ValueTypeCode.Char:
						node = new ValueNodes.PrimitiveValue(Convert.ToUInt32 ((char)value), ValueNodes.ValueFlags.UInt32);
						break;
					case ValueNodes.ValueTypeCode.Boolean:
						if ((bool)value)
							node = new ValueNodes.PrimitiveValue ((uint)1, ValueNodes.ValueFlags.UInt32);
						else
							node = new ValueNodes.PrimitiveValue ((uint)0, ValueNodes.ValueFlags.UInt32);
						break;
					default:
						throw new InvalidCastException ();
					}
					break;
				case ValueNodes.ValueTypeCode.Int32:
					switch (valueCode)
					{
					case ValueNodes.ValueTypeCode.Int32:
						node = new ValueNodes.PrimitiveValue ((int)value, ValueNodes.ValueFlags.Int32);
						break;
					case ValueNodes.ValueTypeCode.Char:
						node = new ValueNodes.PrimitiveValue(Convert.ToInt32 ((char)value), ValueNodes.ValueFlags.Int32);
						break;
					case ValueNodes.ValueTypeCode.Boolean:
						if ((bool)value)
							node = new ValueNodes.PrimitiveValue (1, ValueNodes.ValueFlags.Int32);
						else
							node = new ValueNodes.PrimitiveValue (0, ValueNodes.ValueFlags.Int32);
						break;
					default:
						throw new InvalidCastException ();
					}
					break;
				// 64-bit targets use WideIntegerValue instead of PrimitiveValue, with the same
				// three accepted sources.
				case ValueNodes.ValueTypeCode.UInt64:
					switch (valueCode)
					{
					case ValueNodes.ValueTypeCode.UInt64:
						node = new ValueNodes.WideIntegerValue (Convert.ToUInt64 ((ulong)value), ValueNodes.ValueFlags.UInt64);
						break;
					case ValueNodes.ValueTypeCode.Char:
						node = new ValueNodes.WideIntegerValue (Convert.ToUInt64 ((char)value), ValueNodes.ValueFlags.UInt64);
						break;
					case ValueNodes.ValueTypeCode.Boolean:
						if ((bool)value)
							node = new ValueNodes.WideIntegerValue ((ulong)1, ValueNodes.ValueFlags.UInt64);
						else
							node = new ValueNodes.WideIntegerValue ((ulong)0, ValueNodes.ValueFlags.UInt64);
						break;
					default:
						throw new InvalidCastException ();
					}
					break;
				case ValueNodes.ValueTypeCode.Int64:
					switch (valueCode)
					{
					case ValueNodes.ValueTypeCode.Int64:
						node = new ValueNodes.WideIntegerValue ((long)value, ValueNodes.ValueFlags.Int64);
						break;
					case ValueNodes.ValueTypeCode.Char:
						node = new ValueNodes.WideIntegerValue ((long)(char)value, ValueNodes.ValueFlags.Int64);
						break;
					case ValueNodes.ValueTypeCode.Boolean:
						if ((bool)value)
							node = new ValueNodes.WideIntegerValue ((long)1, ValueNodes.ValueFlags.Int64);
						else
							node = new ValueNodes.WideIntegerValue ((long)0, ValueNodes.ValueFlags.Int64);
						break;
					default:
						throw new InvalidCastException ();
					}
					break;
				// A Boolean target treats any integer as a zero test, so Int32 5 gives true and 0
				// gives false.
				case ValueNodes.ValueTypeCode.Boolean:
					switch (valueCode)
					{
					case ValueNodes.ValueTypeCode.Boolean:
						node = new ValueNodes.PrimitiveValue ((bool)value);
						break;
					// A null value is read as false rather than rejected.
					case ValueNodes.ValueTypeCode.Null:
						node = new ValueNodes.PrimitiveValue (false);
						break;
					case ValueNodes.ValueTypeCode.Byte:
						node = new ValueNodes.PrimitiveValue ((byte)value != (byte)0);
						break;
					case ValueNodes.ValueTypeCode.SByte:
						node = new ValueNodes.PrimitiveValue ((sbyte)value != (sbyte)0);
						break;
					case ValueNodes.ValueTypeCode.UInt16:
						node = new ValueNodes.PrimitiveValue ((ushort)value != (ushort)0);
						break;
					case ValueNodes.ValueTypeCode.Int16:
						node = new ValueNodes.PrimitiveValue ((short)value != (short)0);
						break;
					case ValueNodes.ValueTypeCode.UInt32:
						node = new ValueNodes.PrimitiveValue ((uint)value != 0U);
						break;
					case ValueNodes.ValueTypeCode.Int32:
						node = new ValueNodes.PrimitiveValue ((int)value != 0);
						break;
					case ValueNodes.ValueTypeCode.UInt64:
						node = new ValueNodes.PrimitiveValue ((ulong)value != 0UL);
						break;
					case ValueNodes.ValueTypeCode.Int64:
						node = new ValueNodes.PrimitiveValue ((long)value != 0L);
						break;
					// Floating-point, native-int, string, char and enum values cannot become bool.
					case ValueNodes.ValueTypeCode.Single:
					case ValueNodes.ValueTypeCode.Double:
					case ValueNodes.ValueTypeCode.IntPtr:
					case ValueNodes.ValueTypeCode.UIntPtr:
					case ValueNodes.ValueTypeCode.String:
					case ValueNodes.ValueTypeCode.Char:
					case ValueNodes.ValueTypeCode.Enum:
						throw new InvalidCastException ();
					// Only Object and Other value codes reach here, and both imply a non-null
					// value, so this branch always produces true.
					default:
						node = new ValueNodes.PrimitiveValue (value != null);
						break;
					}
					break;
				// Native integers and floating types need an exact match; a float target given a
				// double throws.
				case ValueNodes.ValueTypeCode.IntPtr:
					if (valueCode == ValueNodes.ValueTypeCode.IntPtr)
						node = new ValueNodes.NativeIntValue ((IntPtr)value);
					else
						throw new InvalidCastException ();

					break;
				case ValueNodes.ValueTypeCode.UIntPtr:
					if (valueCode == ValueNodes.ValueTypeCode.UIntPtr)
						node = new ValueNodes.NativeIntValue ((UIntPtr)value);
					else
						throw new InvalidCastException ();

					break;
				case ValueNodes.ValueTypeCode.Single:
					if (valueCode == ValueNodes.ValueTypeCode.Single)
						node = new ValueNodes.FloatValue ((float)value);
					else
						throw new InvalidCastException ();

					break;
				case ValueNodes.ValueTypeCode.Double:
					if (valueCode == ValueNodes.ValueTypeCode.Double)
						node = new ValueNodes.FloatValue ((double)value);
					else
						throw new InvalidCastException ();

					break;
				// A char value is kept as-is in an ObjectValue; every other value, enums included,
				// goes through CreateObjectNode.
				case ValueNodes.ValueTypeCode.Object:
					if (valueCode == ValueNodes.ValueTypeCode.Char)
						node = new ValueNodes.ObjectValue (value);
					else
						node = ValueNodes.ValueNode.CreateObjectNode (value);
					break;
				case ValueNodes.ValueTypeCode.Enum:
				case ValueNodes.ValueTypeCode.Other:
					node = ValueNodes.ValueNode.CreateObjectNode (value);
					break;
				}
				// The switch used the element type's code; the finished node is then wrapped with
				// that element type, so ref int gives a ByRefValue holding an Int32
				// PrimitiveValue.
				if (type.IsByRef)
					node = new ValueNodes.ByRefValue (node, type.GetElementType ());
				return node;
			}

			/// <summary>
			/// An enum value is rebuilt from its underlying integer when that node resolves to a
			/// ReferenceNode; otherwise, and for every non-enum or null value, the value is wrapped
			/// in an ObjectValue.
			/// </summary>
			private static ValueNodes.ValueNode CreateObjectNode(object value)
			{
				if (value != null && value.GetType().IsEnum)
				{
					Type underlyingType = Enum.GetUnderlyingType(value.GetType());
					// Convert.ChangeType unwraps the enum: a byte-based enum holding 2 becomes
					// byte 2, which CreateNode turns into a PrimitiveValue with the Byte flag.
					object underlyingValue = Convert.ChangeType(value, underlyingType);
					ValueNodes.ValueNode item = ValueNodes.ValueNode.AsReferenceNode(ValueNodes.ValueNode.CreateNode(underlyingType, underlyingValue));
					// When the integer node is not a ReferenceNode, this falls through and the
					// enum value itself is kept in an ObjectValue.
					if (item != null)
						return item as ValueNodes.ReferenceNode;
				}
				return new ValueNodes.ObjectValue(value);
			}

			/// <summary>
			/// Returns the node if it is already a ReferenceNode, otherwise whatever Resolve yields
			/// when HasReference() is true; null when neither holds.
			/// </summary>
			private static ValueNodes.ReferenceNode AsReferenceNode(ValueNodes.ValueNode node)
			{
				ValueNodes.ReferenceNode item = node as ValueNodes.ReferenceNode;
				if (item == null && node.HasReference())
					item = node.Resolve() as ValueNodes.ReferenceNode;
				return item;
			}
		}

		private partial class ObjectValue : ValueNodes.ValueNode
		{
			/// <summary>
			/// Holds any object; after CopyFrom from a node of another kind it holds the resolved
			/// node itself.
			/// </summary>
			public object Value;

			/// <summary>
			/// Null unless set by the two-argument constructor or copied from another ObjectValue.
			/// </summary>
			public Type DeclaredType;

			public ObjectValue()
				: this(null)
			{
			}

			/// <summary>
			/// Copying from another ObjectValue takes both fields; from any other node only Value
			/// changes, becoming source.Resolve(), and DeclaredType is left as it was.
			/// </summary>
			internal override void CopyFrom(ValueNodes.ValueNode source)
			{
				ValueNodes.ObjectValue objectValue = source as ValueNodes.ObjectValue;
				if (objectValue != null)
				{
					Value = objectValue.Value;
					DeclaredType = objectValue.DeclaredType;
				}
				else
					Value = source.Resolve();
			}

			/// <summary>
			/// Assignment has no separate rule for this kind and behaves exactly as CopyFrom.
			/// </summary>
			internal override void AssignFrom(ValueNodes.ValueNode source)
			{
				CopyFrom(source);
			}

			public ObjectValue(object value)
				: base(ValueNodes.NodeKind.Object)
			{
				Value = value;
				DeclaredType = null;
			}

			public ObjectValue(object value, Type declaredType)
				: base(ValueNodes.NodeKind.Object)
			{
				Value = value;
				DeclaredType = declaredType;
			}

			/// <summary>
			/// A null Value prints the name of DisplayKind.Null instead of an empty string.
			/// </summary>
			public override string ToString()
			{
				if (Value != null)
					return Value.ToString ();
				return ValueNodes.DisplayKind.Null.ToString();
			}
		}
	}
}
