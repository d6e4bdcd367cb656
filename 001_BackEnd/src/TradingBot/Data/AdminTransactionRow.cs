namespace TradingBot.Data;

/// <summary>
/// Snapshot of a billing transaction with the user's email joined in.
/// </summary>
public sealed record AdminTransactionRow(
    long Id,
    long UserId,
    string UserEmail,
    string? OrderId,
    string? Provider,
    string? PlanCode,
    string? Interval,
    decimal PriceAmount,
    string PriceCurrency,
    decimal? PayAmount,
    string? PayCurrency,
    decimal? ActuallyPaid,
    string? PaymentId,
    string? InvoiceId,
    string? InvoiceUrl,
    string? PaymentStatus,
    bool IsProcessed,
    string? RawPayload,
    DateTimeOffset CreatedAt,
    DateTimeOffset UpdatedAt,
    DateTimeOffset? ProcessedAt);
