using TradingBot.Exchange;

namespace TradingBot.Indicators;

/// <summary>
/// Transforms raw OHLC bars into Heikin-Ashi bars.
///
/// HA formulas:
///   HA_Close = (O + H + L + C) / 4
///   HA_Open  = (prevHA_Open + prevHA_Close) / 2  (seed: (rawOpen + rawClose) / 2)
///   HA_High  = max(H, HA_Open, HA_Close)
///   HA_Low   = min(L, HA_Open, HA_Close)
/// </summary>
public static class HeikinAshiConverter
{
    /// <summary>Returns only the Heikin-Ashi Close series.</summary>
    public static List<double> ToHaCloses(IReadOnlyList<OhlcBar> raw)
    {
        if (raw.Count == 0) return [];

        var result = new List<double>(raw.Count);
        // These hold the previous bar's HA values, because each HA open depends on the bar before
        // it. Their zero start is never read, since bar 0 uses the seed formula.
        double prevHaOpen = 0, prevHaClose = 0;

        for (var i = 0; i < raw.Count; i++)
        {
            var bar      = raw[i];
            var haClose  = (bar.Open + bar.High + bar.Low + bar.Close) / 4.0;
            // Example: if the previous HA open was 10 and the HA close was 12, this bar's HA open
            // is 11.
            var haOpen   = i == 0
                ? (bar.Open + bar.Close) / 2.0
                : (prevHaOpen + prevHaClose) / 2.0;

            prevHaOpen  = haOpen;
            prevHaClose = haClose;
            result.Add(haClose);
        }

        return result;
    }

    /// <summary>
    /// Returns a list of <see cref="KlineBar"/> where <c>Close</c> is the HA Close
    /// and <c>OpenTime</c> is preserved.
    /// </summary>
    public static List<KlineBar> ToHaBars(IReadOnlyList<OhlcBar> raw)
    {
        var haCloses = ToHaCloses(raw);
        // Relies on haCloses being index-aligned with raw: one entry per bar, in order. For an
        // empty input both are empty.
        return raw.Select((bar, i) => new KlineBar(bar.OpenTime, haCloses[i])).ToList();
    }

    /// <summary>
    /// Returns full OHLC bars using Heikin-Ashi formulas.
    /// OpenTime is preserved from the raw bar.
    /// </summary>
    public static List<OhlcBar> ToHaOhlc(IReadOnlyList<OhlcBar> raw)
    {
        if (raw.Count == 0) return [];

        var result       = new List<OhlcBar>(raw.Count);
        double prevHaOpen = 0, prevHaClose = 0;

        for (var i = 0; i < raw.Count; i++)
        {
            var bar      = raw[i];
            var haClose  = (bar.Open + bar.High + bar.Low + bar.Close) / 4.0;
            var haOpen   = i == 0
                ? (bar.Open + bar.Close) / 2.0
                : (prevHaOpen + prevHaClose) / 2.0;

            // The high and low are widened to cover the HA body, so a smoothed open or close never
            // falls outside the bar's range.
            var haHigh   = Math.Max(bar.High,  Math.Max(haOpen, haClose));
            var haLow    = Math.Min(bar.Low,   Math.Min(haOpen, haClose));

            result.Add(new OhlcBar(bar.OpenTime, haOpen, haHigh, haLow, haClose));
            // This update must come after the bar is added, so the next bar reads this bar's HA
            // values and not its own.
            prevHaOpen  = haOpen;
            prevHaClose = haClose;
        }

        return result;
    }
}
