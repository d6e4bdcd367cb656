namespace TradingBot.Exchange;

public sealed record KlineBar(DateTimeOffset OpenTime, double Close)
{
    /// <summary>
    /// Drops the last (still forming) kline unless <c>lastIsClosed</c> is set.
    /// </summary>
    public static List<KlineBar> StripForming(IReadOnlyList<KlineBar> bars, bool lastIsClosed)
    {
        if (bars.Count == 0) return [];
        // A single bar is always kept even if still forming, so callers never receive an empty
        // list from non-empty input.
        if (bars.Count == 1 | lastIsClosed) return bars.ToList();
        return bars.Take(bars.Count - 1).ToList();
    }
}

public static class OhlcBarExtensions
{
    /// <summary>
    /// When the last kline is Binance’s in-progress interval, drop it from rolling windows
    /// to match a closed-bar stream convention. Pass <c>lastIsClosed=true</c> for the closed entry timeframe.
    /// </summary>
    public static List<OhlcBar> StripForming(this IReadOnlyList<OhlcBar> bars, bool lastIsClosed = false)
    {
        if (bars.Count == 0) return [];
        // Example: three bars with lastIsClosed false return the first two; with true all three
        // are returned.
        if (bars.Count == 1 || lastIsClosed) return bars.ToList();
        return bars.Take(bars.Count - 1).ToList();
    }
}

public sealed record OhlcBar(DateTimeOffset OpenTime, double Open, double High, double Low, double Close);

public sealed class SymbolFilters
{
    /// <summary>
    /// Defaults apply when a symbol's filters are not supplied.
    /// </summary>
    public double StepSize { get; init; } = 0.001;
    public double MinQty { get; init; } = 0.001;
    public double MinNotional { get; init; } = 5;
    public double TickSize { get; init; } = 0.01;
}
