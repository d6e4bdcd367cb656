/*
 * A user's plan subscription; when omitted, the provider defaults to "nowpayments" and the invoice
 * id to null.
 */
namespace TradingBot.Data;

public sealed record SubscriptionRow(
    long UserId,
    long PlanId,
    string PlanCode,
    string Status,
    DateTimeOffset? CurrentPeriodEnd,
    string BillingCountry,
    string PaymentProvider = "nowpayments",
    string? NowPaymentsInvoiceId = null
);
