using TradingBot.Indicators;

namespace TradingBot.Trading;

/// <summary>
/// Centralized risk/position sizing for bots.
/// </summary>
public static class PositionSizer
{
    public const double PaperBalanceUsdt = 10_000;
    public const int TrendSmaPeriod = 200;

    /// <summary>Aligned with SMA200 (BUY above / SELL below): 25% of available balance.</summary>
    public const double AlignedPct = 0.25;

    /// <summary>Counter to SMA200: 15% of available balance.</summary>
    public const double AgainstPct = 0.15;

    /// <param name="signal">BUY or SELL.</param>
    /// <param name="closes">Raw closes in chronological order (at least <see cref="TrendSmaPeriod"/>).</param>
    /// <param name="availableBalance">Free USDT to commit (paper balance or wallet available).</param>
    /// <param name="leverage">Futures multiplier applied to notional (default 1 = spot-like / 1x).</param>
    public static SizeResult Compute(
        string signal,
        IReadOnlyList<double> closes,
        double availableBalance,
        int leverage = 1)
    {
        // The SMA needs a full window of 200 closes, so shorter histories are rejected rather than
        // sized on a partial trend.
        if (closes.Count < TrendSmaPeriod)
        {
            throw new InvalidOperationException(
                $"Need at least {TrendSmaPeriod} closes for SMA sizing.");
        }

        if (availableBalance <= 0)
        {
            throw new InvalidOperationException("Available balance must be positive.");
        }

        var sma200 = IndicatorEngine.Sma(closes, TrendSmaPeriod);
        var lastClose = closes[^1];
        // Any signal other than BUY, including null-free garbage, is treated as SELL.
        var isBuy = signal.Equals("BUY", StringComparison.OrdinalIgnoreCase);
        // A close exactly on the SMA counts as against the trend for both sides.
        var aligned = isBuy ? lastClose > sma200 : lastClose < sma200;
        var sizePct = aligned ? AlignedPct : AgainstPct;

        var margin = availableBalance * sizePct;
        // Leverage below 1 is clamped to 1. Example: balance 10000, aligned, leverage 5 gives
        // margin 2500 and notional 12500.
        var notional = margin * Math.Max(1, leverage);

        return new SizeResult(notional, margin, sizePct, sma200, aligned);
    }

    public sealed record SizeResult(
        double NotionalUsdt,
        double MarginUsdt,
        double SizePct,
        double Sma200,
        bool AlignedWithTrend);
}
