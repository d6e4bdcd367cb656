using TradingBot.Exchange;

namespace TradingBot.Trading;

/// <summary>
/// Exit-mode and position rules shared by the backtest, the paper loop and the live executor.
/// </summary>
public static class BacktestEngine
{
    /// <summary>
    /// "fixed_candles" in any case or padding stays fixed_candles; anything else, empty included,
    /// is the default "atr_ladder".
    /// </summary>
    public static string NormalizeExitMode(string? exitMode)
    {
        var mode = (exitMode ?? "").Trim().ToLowerInvariant();
        return mode == "fixed_candles" ? mode : "atr_ladder";
    }

    /// <summary>
    /// Closed candles after the entry candle, up to and including the candle that opened at
    /// closedOpenTime. Bars the window holds are counted; where the window starts after the entry,
    /// the count comes from the elapsed time in timeframe steps.
    /// </summary>
    public static int CountClosedCandlesSince(
        IReadOnlyList<OhlcBar> bars,
        DateTimeOffset entryCandleOpenTime,
        DateTimeOffset closedOpenTime,
        int timeframeSeconds)
    {
        if (closedOpenTime <= entryCandleOpenTime)
        {
            return 0;
        }

        if (bars.Count == 0 || bars[0].OpenTime > entryCandleOpenTime)
        {
            return (int)((closedOpenTime - entryCandleOpenTime).TotalSeconds / Math.Max(1, timeframeSeconds));
        }

        return bars.Count(b => b.OpenTime > entryCandleOpenTime && b.OpenTime <= closedOpenTime);
    }

    /// <summary>
    /// Profit of closing a position of the given notional (leverage already applied). A loss never
    /// exceeds the margin behind it, notional / leverage, where an isolated position is liquidated.
    /// </summary>
    public static double ClosePnl(string positionSide, double entry, double exit, double notional, int leverage)
    {
        if (entry <= 0)
        {
            return 0;
        }

        var direction = string.Equals(positionSide, "SHORT", StringComparison.OrdinalIgnoreCase) ? -1 : 1;
        var pnl = notional * (exit - entry) / entry * direction;
        return Math.Max(pnl, -notional / Math.Max(1, leverage));
    }
}
