/*
 * Declares shared types with no behavior of their own: a struct pairing a reflected member with
 * its static flag and declaring type, the option enums and small interfaces of the
 * BackEnd.GalvovelNewtonsoft.Json namespaces, and delegates through which callers supply
 * conversion and callback code. Each enum member takes its implicit value from its position,
 * starting at 0, so reordering or inserting members changes the numbers that stored or compared
 * values rely on.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using BackEnd.GalvovelNewtonsoft.Json.Shims;

namespace Reflection.Bindings
{
    /// <summary>
    /// As a struct it is copied on assignment, so changing a copy's Member, IsStatic or
    /// DeclaringType leaves the original untouched.
    /// </summary>
    internal struct MemberBindingInfo
    {
        public MemberInfo Member;

        public bool IsStatic;

        public Type DeclaringType;
    }
}
namespace
  BackEnd.GalvovelNewtonsoft.Json
{
  /// <summary>
  /// The implicit values run 0 to 3, so IgnoreAndPopulate (3) equals Ignore | Populate (1 | 2), and
  /// HasFlag(Ignore) is true for both Ignore and IgnoreAndPopulate; Include is 0, so
  /// HasFlag(Include) is true for every value.
  /// </summary>
  [Preserve]
  [Flags]
  public enum DefaultValueHandling
  {
    Include,
    Ignore,
    Populate,
    IgnoreAndPopulate,
  }

  [Preserve]
  public enum ObjectCreationHandling
  {
    Auto,
    Reuse,
    Replace,
  }

  [Preserve]
  public enum ReferenceLoopHandling
  {
    Error,
    Ignore,
    Serialize,
  }

  [Preserve]
  public enum MissingMemberHandling
  {
    Ignore,
    Error,
  }

  [Preserve]
  public enum NullValueHandling
  {
    Include,
    Ignore,
  }

  [Preserve]
  public enum Formatting
  {
    None,
    Indented,
  }

  [Preserve]
  public enum FloatFormatHandling
  {
    String,
    Symbol,
    DefaultValue,
  }

  [Preserve]
  public enum FloatParseHandling
  {
    Double,
    Decimal,
  }

  [Preserve]
  public enum DateFormatHandling
  {
    IsoDateFormat,
    MicrosoftDateFormat,
  }

  [Preserve]
  public enum DateTimeZoneHandling
  {
    Local,
    Utc,
    Unspecified,
    RoundtripKind,
  }

  [Preserve]
  public enum DateParseHandling
  {
    None,
    DateTime,
    DateTimeOffset,
  }

  [Preserve]
  public enum StringEscapeHandling
  {
    Default,
    EscapeNonAscii,
    EscapeHtml,
  }

  [Preserve]
  public enum MetadataPropertyHandling
  {
    Default,
    ReadAhead,
    Ignore,
  }

  [Preserve]
  public enum ConstructorHandling
  {
    Default,
    AllowNonPublicDefaultConstructor,
  }

  [Preserve]
  public enum MemberSerialization
  {
    OptOut,
    OptIn,
    Fields,
  }

  /// <summary>
  /// All (3) is Objects | Arrays (1 | 2), while Auto is 4, a separate bit, so Auto | All gives 7,
  /// which matches no named member.
  /// </summary>
  [Preserve]
  [Flags]
  public enum TypeNameHandling
  {
    None,
    Objects,
    Arrays,
    All,
    Auto,
  }

  /// <summary>
  /// As in TypeNameHandling, All (3) is the union of Objects (1) and Arrays (2), and None (0) sets
  /// no bit.
  /// </summary>
  [Preserve]
  [Flags]
  public enum PreserveReferencesHandling
  {
    None,
    Objects,
    Arrays,
    All,
  }

  [Preserve]
  public enum Required
  {
    Default,
    AllowNull,
    Always,
    DisallowNull,
  }

  [Preserve]
  public interface IArrayPool<T>
  {
    T[] Rent(int minimumLength);

    void Return(T[] array);
  }

  [Preserve]
  public interface IJsonLineInfo
  {
    bool HasLineInfo();

    int LineNumber { get; }

    int LinePosition { get; }
  }
}

namespace
  BackEnd.GalvovelNewtonsoft.Json.ComponentModel
{
  [Preserve]
  public enum NotifyCollectionChangedAction
  {
    Add,
    Remove,
    Replace,
    Move,
    Reset,
  }

  [Preserve]
  public delegate void AddingNewEventHandler(object sender, AddingNewEventArgs e);

  [Preserve]
  public delegate void NotifyCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e);

  [Preserve]
  public delegate void PropertyChangingEventHandler(object sender, PropertyChangingEventArgs e);

  [Preserve]
  public interface INotifyCollectionChanged
  {
    event NotifyCollectionChangedEventHandler CollectionChanged;
  }

  [Preserve]
  public interface INotifyPropertyChanging
  {
    event PropertyChangingEventHandler PropertyChanging;
  }
}

namespace
  BackEnd.GalvovelNewtonsoft.Json.Linq
{
  [Preserve]
  public enum LineInfoHandling
  {
    Ignore,
    Load,
  }

  [Preserve]
  public enum CommentHandling
  {
    Ignore,
    Load,
  }

  [Preserve]
  public enum MergeArrayHandling
  {
    Concat,
    Union,
    Replace,
    Merge,
  }

  [Preserve]
  [Flags]
  public enum MergeNullValueHandling
  {
    Ignore,
    Merge,
  }
}

namespace
  BackEnd.GalvovelNewtonsoft.Json.Serialization
{
  /// <summary>
  /// Yields an object's key/value pairs as one sequence, while ExtensionDataSetter takes a single
  /// key and value per call.
  /// </summary>
  [Preserve]
  public delegate IEnumerable<KeyValuePair<object, object>> ExtensionDataGetter(
    object o);

  [Preserve]
  public delegate void ExtensionDataSetter(object o, string key, object value);

  [Preserve]
  public interface IValueProvider
  {
    void SetValue(object target, object value);

    object GetValue(object target);
  }

  [Preserve]
  public interface IContractResolver
  {
    JsonContract ResolveContract(Type type);
  }

  [Preserve]
  public delegate object ObjectConstructor<T>(params object[] args);

  [Preserve]
  public delegate void SerializationCallback(object o, StreamingContext context);

  [Preserve]
  public delegate void SerializationErrorCallback(
    object o,
    StreamingContext context,
    ErrorContext errorContext);
}

namespace
  BackEnd.GalvovelLitJson
{
  public delegate IJsonWrapper WrapperFactory();

  /// <summary>
  /// Exporting and importing are supplied by the caller as delegates, one writing a value to a
  /// JsonWriter and one turning a TJson input into a TValue.
  /// </summary>
  public delegate void ExporterFunc<T>(T obj, JsonWriter writer);

  public delegate TValue ImporterFunc<TJson, TValue>(TJson input);
}
