/*
 * Immutable record of one payment order: the plan, interval and price asked, plus provider
 * payment, invoice and status fields, which are nullable and so may be absent.
 */
namespace TradingBot.Data;

public sealed record PaymentTransactionRecord(
    long Id,
    long UserId,
    string OrderId,
    string Provider,
    string PlanCode,
    string Interval,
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
    DateTimeOffset? ProcessedAt
);
