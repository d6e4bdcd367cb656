/*
 * Bundles metrics for four periods with unrealized PnL and the active trader count.
 */
namespace TradingBot.Data;

public sealed record AdminGlobalMetricsResponse(
    GlobalMetricPeriod Period24h,
    GlobalMetricPeriod Period7d,
    GlobalMetricPeriod Period30d,
    GlobalMetricPeriod PeriodAllTime,
    decimal UnrealizedPnl,
    int ActiveTradersCount);
