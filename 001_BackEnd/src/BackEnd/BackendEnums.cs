// The SDK's public enums and the content progress delegate, moved out of
// Reflection/Bindings/backend-private.d.cs, whose other parts stay out of the build.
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
