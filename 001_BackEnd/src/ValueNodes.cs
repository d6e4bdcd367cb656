/*
 * Holds pieces of a value-node model: nodes that keep either a raw object or another node and
 * evaluate to a plain object for a requested type, a list-backed stack of nodes, and a
 * StringBuilder wrapper for building text step by step. ObjectValue.Evaluate unwraps nested nodes
 * recursively and turns reflection objects into runtime handles when the requested type asks for
 * one. Equality checks on both node kinds first hand off to the other node when its U0YWmEO85VU()
 * returns true, and otherwise compare evaluated results by reference.
 */
using App.Core;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace
  ValueSerialization
{
  internal partial class ValueNodes
  {
    /// <summary>
    /// Every field starts at byte 0, so the struct is 8 bytes and all fields share storage; writing
    /// AsSByte = -1 then reading AsByte gives 255, and writing AsInt = -1 gives AsUInt =
    /// 4294967295.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    private struct IntegralUnion
    {
      [System.Runtime.InteropServices.FieldOffset(0)]
      public byte AsByte;
      [System.Runtime.InteropServices.FieldOffset(0)]
      public sbyte AsSByte;
      [System.Runtime.InteropServices.FieldOffset(0)]
      public ushort AsUShort;
      [System.Runtime.InteropServices.FieldOffset(0)]
      public short AsShort;
      [System.Runtime.InteropServices.FieldOffset(0)]
      public uint AsUInt;
      [System.Runtime.InteropServices.FieldOffset(0)]
      public int AsInt;
      [System.Runtime.InteropServices.FieldOffset(0)]
      public ulong AsULong;
      [System.Runtime.InteropServices.FieldOffset(0)]
      public long AsLong;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public struct SmallIntUnion
    {
      [System.Runtime.InteropServices.FieldOffset(0)]
      public byte AsByte;
      [System.Runtime.InteropServices.FieldOffset(0)]
      public sbyte AsSByte;
      [System.Runtime.InteropServices.FieldOffset(0)]
      public ushort AsUShort;
      [System.Runtime.InteropServices.FieldOffset(0)]
      public short AsShort;
      [System.Runtime.InteropServices.FieldOffset(0)]
      public uint AsUInt;
      [System.Runtime.InteropServices.FieldOffset(0)]
      public int AsInt;
    }

    private delegate void CopyMemoryHandler(IntPtr destination, IntPtr source, uint count);
    private delegate object InvokeMethodHandler(object target, object[] parameters);
    private delegate object TargetResolver(object target);
    private delegate void FillMemoryHandler(IntPtr destination, byte value, int count);

    [Serializable]
    private sealed class ComparerCache<T>
    {
      public static readonly ValueNodes.ComparerCache<T> Instance;
      public static System.Comparison<ValueNodes.ComparableItem> Comparison;

      /// <summary>
      /// A static constructor runs once per closed type, so each distinct T gets its own Instance.
      /// </summary>
      static ComparerCache()
      {
        NoOpHelper.Initialize();
        ValueNodes.ComparerCache<T>.Instance = new ValueNodes.ComparerCache<T>();
      }

      public ComparerCache() => NoOpHelper.Initialize();

      /// <summary>
      /// Orders two items by calling CompareTo on each one's hVtWTePSOqJ.vMGWTfAY98V member, so the
      /// sign of that call decides the order; T plays no part.
      /// </summary>
      internal int Compare(ValueNodes.ComparableItem x, ValueNodes.ComparableItem y) => x.hVtWTePSOqJ.vMGWTfAY98V.CompareTo(y.hVtWTePSOqJ.vMGWTfAY98V);
    }

    private partial class ObjectValue : ValueNodes.ValueNode
    {
      /// <summary>
      /// A by-ref type such as Int32&amp; is first reduced to Int32, a nested node is evaluated
      /// recursively, and a mismatched reflection object becomes the handle the type asks for.
      /// </summary>
      internal override object Evaluate(Type type)
      {
        object result;
        if (this.Value == null)
          return (object)null;
        if (type != null && type.IsByRef)
          type = type.GetElementType();
        if (!(this.Value is ValueNodes.ValueNode))
        {
          result = this.Value;
          // Only three mismatches are converted: type = typeof(RuntimeTypeHandle) with Value =
          // typeof(string) yields typeof(string).TypeHandle, and any other mismatch comes back
          // unchanged.
          if (result != null && type != null && result.GetType() != type)
          {
            if (type == typeof(RuntimeFieldHandle) && result is FieldInfo)
              result = ((FieldInfo)result).FieldHandle;
            else if (type == typeof(RuntimeTypeHandle) && result is Type)
              result = ((Type)result).TypeHandle;
            else if (type == typeof(RuntimeMethodHandle) && result is MethodBase)
              result = ((MethodBase)result).MethodHandle;
          }
        }
        else
        {
          // A DeclaredType overrides the requested type, and the inner result returns at once,
          // skipping the handle conversion below.
          if (this.DeclaredType != null)
            return ((ValueNodes.ValueNode)this.Value).Evaluate(this.DeclaredType);
          result = ((ValueNodes.ValueNode)this.Value).Evaluate(type);
          if (result != null && type != null && result.GetType() != type)
          {
            if (type == typeof(RuntimeFieldHandle) && result is FieldInfo)
              result = ((FieldInfo)result).FieldHandle;
            else if (type == typeof(RuntimeTypeHandle) && result is Type)
              result = ((Type)result).TypeHandle;
            else if (type == typeof(RuntimeMethodHandle) && result is MethodBase)
              result = ((MethodBase)result).MethodHandle;
          }
        }
        return result;
      }

      internal override bool IsEqualTo(
        ValueNodes.ValueNode other)
      {
        // When the other node returns true from U0YWmEO85VU(), it is cast to DeferredNode and
        // compares itself against this node, so its rules take precedence.
        if (other.U0YWmEO85VU())
          return ((ValueNodes.DeferredNode)(object)other).IsEqualTo(this);
        object obj = this.Evaluate((Type) null);
        object target = other.Evaluate((Type) null);
        // == on object operands compares references: two nulls count as equal, but two separately
        // boxed 5s count as unequal.
        return obj == target;
      }

      internal override bool IsNotEqualTo(
        ValueNodes.ValueNode other)
      {
        if (other.U0YWmEO85VU())
          return ((ValueNodes.DeferredNode)(object)other).IsNotEqualTo(this);
        object obj = this.Evaluate((Type) null);
        object target = other.Evaluate((Type) null);
        return obj != target;
      }

      internal override ValueNodes.ValueNode Resolve()
      {
        ValueNodes.ValueNode node = this.Value as ValueNodes.ValueNode;
        // Follows nested nodes down to the innermost one, returning this when Value is a raw
        // object or null.
        return node != null ? node.Resolve() : this;
      }

      internal override bool HasValue()
      {
        if (this.Value == null)
          return false;
        // A nested node counts only when it evaluates to non-null; any non-null raw object counts.
        return this.Value is ValueNodes.ValueNode node ? node.Evaluate((Type) null) != null : true;
      }
    }

    private class StringValue : ValueNodes.ValueNode
    {
      public string Text;

      public StringValue(string text)
        : base(ValueNodes.NodeKind.String)
      {
        NoOpHelper.Initialize();
        this.Text = text;
      }

      internal override void CopyFrom(
        ValueNodes.ValueNode other)
      {
        this.Text = ((ValueNodes.StringValue) other).Text;
      }

      internal override void AssignFrom(
        ValueNodes.ValueNode other)
      {
        this.CopyFrom(other);
      }

      public override string ToString()
      {
        // Non-null text is shown between asterisks, so "abc" becomes *abc*.
        return this.Text == null ? ValueNodes.DisplayKind.Null.ToString() : '*'.ToString() + this.Text + '*'.ToString();
      }

      internal override bool HasValue() => this.Text != null;

      internal override object Evaluate(Type type) => (object) this.Text;

      internal override bool IsEqualTo(
        ValueNodes.ValueNode other)
      {
        if (other.U0YWmEO85VU())
          return ((ValueNodes.DeferredNode)(object)other).IsEqualTo(this);
        string text = this.Text;
        object target = other.Evaluate((Type) null);
        // A reference comparison, so two distinct string instances with the same characters count
        // as unequal.
        return (object) text == target;
      }

      internal override bool IsNotEqualTo(
        ValueNodes.ValueNode other)
      {
        if (other.U0YWmEO85VU())
          return ((ValueNodes.DeferredNode)(object)other).IsNotEqualTo(this);
        string text = this.Text;
        object target = other.Evaluate((Type) null);
        return (object) text != target;
      }

      internal override ValueNodes.ValueNode Resolve() => this;
    }

    internal class NodeStack
    {
      private List<ValueNodes.ValueNode> items;

      [SpecialName]
      public int Count() => this.items.Count;

      public void Clear() => this.items.Clear();

      public void Push(ValueNodes.ValueNode node) => this.items.Add(node);

      /// <summary>
      /// The top is the last list index; on an empty stack the index is -1 and the list throws
      /// ArgumentOutOfRangeException.
      /// </summary>
      public ValueNodes.ValueNode Peek() => this.items[this.items.Count - 1];

      public ValueNodes.ValueNode Pop()
      {
        ValueNodes.ValueNode node = this.Peek();
        if (this.items.Count != 0)
          this.items.RemoveAt(this.items.Count - 1);
        return node;
      }

      public NodeStack()
      {
        NoOpHelper.Initialize();
        this.items = new List<ValueNodes.ValueNode>();
      }
    }

    /// <summary>
    /// The StringBuilder is a reference held in a struct, so copies of a TextBuilder append to the
    /// same buffer; a default instance has a null builder and throws on its first append.
    /// </summary>
    private struct TextBuilder
    {
      private StringBuilder builder;

      public TextBuilder(int literalLength, int formattedCount)
      {
        NoOpHelper.Initialize();
        this.builder = new StringBuilder();
      }

      public TextBuilder(int literalLength, int formattedCount, IFormatProvider provider)
      {
        NoOpHelper.Initialize();
        this.builder = new StringBuilder();
      }

      public void AppendLiteral(string value)
      {
        if (value == null)
          return;
        this.builder.Append(value);
      }

      /// <summary>
      /// Null references are skipped, while a value type boxes to a non-null object and is always
      /// appended.
      /// </summary>
      public void AppendValue<T>(T value)
      {
        if (object.Equals((object) value, (object) null))
          return;
        this.builder.Append((object) value);
      }

      /// <summary>
      /// With no format the value goes through Append(object), which adds nothing for null.
      /// </summary>
      public void AppendFormattedValue<T>(
        T value,
        string format)
      {
        // AppendFormat needs a composite format such as "{0:N2}", so a bare "N2" is wrapped into
        // one before use.
        if (format != null)
          this.builder.AppendFormat("{0:" + format + "}", (object) value);
        else
          this.builder.Append((object) value);
      }

      public void AppendValueWithPadding<T>(
        T value,
        int alignment)
      {
        if (object.Equals((object) value, (object) null))
          return;
        this.builder.Append((object) value);
      }

      /// <summary>
      /// Here format is used as the whole composite format, so it must already hold a placeholder
      /// such as {0:N2} for the value to appear.
      /// </summary>
      public void AppendAlignedFormattedValue<T>(
        T value,
        int alignment,
        string format)
      {
        if (format != null)
          this.builder.AppendFormat(format, (object) value);
        else
          this.builder.Append((object) value);
      }

      public void AppendString(string value)
      {
        if (value == null)
          return;
        this.builder.Append(value);
      }

      public void AppendFormattedText(string value, int alignment = 0, string format = null)
      {
        if (format != null)
          this.builder.AppendFormat(format, (object) value);
        else
          this.builder.Append(value);
      }

      public void AppendFormattedObject(object value, int alignment = 0, string format = null)
      {
        if (format != null)
          this.builder.AppendFormat(format, value);
        else
          this.builder.Append(value);
      }

      /// <summary>
      /// Clearing after reading lets the buffer start over, so a second Flush with no appends in
      /// between returns an empty string.
      /// </summary>
      public string Flush()
      {
        string str = this.builder.ToString();
        this.builder.Clear();
        return str;
      }
    }
  }
}
