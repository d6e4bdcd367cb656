namespace TradingBot.Data;

/// <summary>
/// Volume, trade count, realized profit and platform revenue over one period.
/// </summary>
public sealed record GlobalMetricPeriod(
    decimal Volume,
    int TradeCount,
    decimal RealizedPnl,
    decimal PlatformRevenue);

/// <summary>
/// Revenue and subscription counts across all payment transactions.
/// </summary>
public sealed record AdminBillingStats(
    decimal TotalRevenue,
    decimal MonthlyRevenue,
    int ActiveSubscriptions,
    int TotalTransactions,
    int PendingTransactions);

/// <summary>
/// Trade event with its bot's name and owner's email joined in.
/// </summary>
public sealed record AdminTradeEventRow(
    long Id,
    DateTimeOffset EventTime,
    long? BotId,
    string? BotName,
    string? UserEmail,
    long? StrategyId,
    string Symbol,
    string Side,
    double Amount,
    string Mode,
    string Status,
    string? PositionSide,
    double? Pnl,
    string? Remark);

/// <summary>
/// Referrer with the number of users referred and commission totals.
/// </summary>
public sealed record AdminAffiliateSummaryRow(
    long UserId,
    string Email,
    string ReferralCode,
    int ReferredCount,
    decimal TotalCommission,
    decimal PaidCommission,
    decimal PendingCommission);
