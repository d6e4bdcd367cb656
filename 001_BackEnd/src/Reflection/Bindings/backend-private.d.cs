using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using BackEnd.GalvovelNewtonsoft.Json.Shims;

namespace Reflection.Bindings
{
    /// <summary>
    /// Plain data holder; nothing here keeps IsStatic in step with Member.
    /// </summary>
    internal struct MemberBindingInfo
    {
        public MemberInfo Member;

        public bool IsStatic;

        public Type DeclaringType;
    }
}
namespace BackEnd
{
    /// <summary>
    /// Numbering differs from PostType, which puts User at 1: Rank is 1 here but 2 there, so
    /// converting between the two by number shifts every member after Admin.
    /// </summary>
    public enum MailType
    {
        Admin,
        Rank,
        Coupon,
        WebShop,
    }
}

namespace
  BackEnd
{
  public enum RandomType
  {
    User,
    Guild,
  }

  public enum RandomLookupType
  {
    Player,
    Guild,
  }

  /// <summary>
  /// The same ten names and values as GoodsType; they are still two types, and conversion between
  /// them needs an explicit cast.
  /// </summary>
  public enum goodsType
  {
    goods1,
    goods2,
    goods3,
    goods4,
    goods5,
    goods6,
    goods7,
    goods8,
    goods9,
    goods10,
  }

  /// <summary>
  /// None is 0, so an unset field of this type reads as None.
  /// </summary>
  public enum ReceiptType
  {
    None,
    fake,
    Google,
    Apple,
    OneStore,
  }

  public enum VersionInfo
  {
    GooglePlayStore,
    AppStore,
    OneStore,
    Steam,
  }

  public enum GoodsType
  {
    goods1,
    goods2,
    goods3,
    goods4,
    goods5,
    goods6,
    goods7,
    goods8,
    goods9,
    goods10,
  }

  public enum GoodsUse
  {
    Give,
    Spend,
  }

  public enum GameInfoOperator
  {
    addition,
    subtraction,
  }

  /// <summary>
  /// Same members in the same order as QuestionType, so values match one to one.
  /// </summary>
  public enum InquiryType
  {
    Account,
    Payment,
    Restore,
    GameQuestion,
    Report,
    SetupOrExecute,
    Bug,
    Event,
    Suggestions,
    Etc,
  }

  public enum QuestionType
  {
    Account,
    Payment,
    Restore,
    GameQuestion,
    Report,
    SetupOrExecute,
    Bug,
    Event,
    Suggestions,
    Etc,
  }

  /// <summary>
  /// DESC is 0, so an unset field of this type sorts descending.
  /// </summary>
  public enum RefundSortOrder
  {
    DESC,
    ASC,
  }

  public enum isDevelopment
  {
    iosDev,
    iosProd,
  }

  /// <summary>
  /// DESC is 0 here as well, so default ordering is descending.
  /// </summary>
  public enum TableSortOrder
  {
    DESC,
    ASC,
  }

  public enum NetworkType
  {
    UNITY_WEB_REQUEST,
    HTTP_CLIENT,
  }

  public enum TransactionAction
  {
    Get,
    Update,
    Delete,
    Put,
    None,
  }

  /// <summary>
  /// Members take values 0 to 6 in declared order, so inserting one in the middle renumbers all
  /// that follow it.
  /// </summary>
  public enum RefundStatus
  {
    PURCHASED,
    REFUNDED,
    NOTIFICATION_SENT,
    REFUND_COMPLETED,
    REFUND_EXCLUDED,
    BLOCKING_EXCLUDED,
    OTHER,
  }

  public enum FederationType
  {
    Google,
    GPGS2,
    Facebook,
    Apple,
    Steam,
    Line,
  }

  /// <summary>
  /// User sits at 1, which moves Rank, Coupon and WebShop one value higher than in MailType.
  /// </summary>
  public enum PostType
  {
    Admin,
    User,
    Rank,
    Coupon,
    WebShop,
  }
}

namespace
  BackEnd.Content
{
  public delegate void ContentProgressDelegate(int totalCount, int remainCount, string downloadFile);
}

namespace
  BackEnd.GalvovelNewtonsoft.Json
{
  /// <summary>
  /// With Flags, IgnoreAndPopulate is 3, the same as Ignore | Populate; Include is 0, so it cannot
  /// be tested with HasFlag.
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
  /// All is 3, equal to Objects | Arrays; Auto is 4 and is a separate bit, so All does not include
  /// it.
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
  /// All is 3, equal to Objects | Arrays.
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

  /// <summary>
  /// Ignore is 0, so only Merge can be tested as a set bit.
  /// </summary>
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

  /// <summary>
  /// The type argument does not appear in the signature; every constructor returns object and takes
  /// its arguments untyped.
  /// </summary>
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

  public delegate void ExporterFunc<T>(T obj, JsonWriter writer);

  public delegate TValue ImporterFunc<TJson, TValue>(TJson input);
}
