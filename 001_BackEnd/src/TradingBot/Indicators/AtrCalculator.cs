/*
 * Computes Wilder's average true range from a bar list, and provides first-target helpers that
 * pass through to AtrLadder. As a result, the first take-profit price and size follow the same
 * ladder rules as the later steps.
 */
using TradingBot.Exchange;

namespace TradingBot.Indicators;

public static class AtrCalculator
{
    public const int DefaultPeriod = 14;
    public const double DefaultMult = 0.5;
    public const double Tp1Fraction = 0.3;

    /// <summary>Wilder ATR(14) on entry timeframe.</summary>
    public static double WilderAtr(IReadOnlyList<OhlcBar> bars, int period = DefaultPeriod)
    {
        // A period below 1 is raised to 1, and fewer bars than the period throws, so an empty list
        // always throws.
        period = Math.Max(1, period);
        if (bars.Count < period)
            throw new InvalidOperationException("Not enough bars for ATR.");

        var tr = new double[bars.Count];
        // The first bar has no previous close, so its true range is just high minus low.
        tr[0] = bars[0].High - bars[0].Low;
        for (var i = 1; i < bars.Count; i++)
        {
            var b = bars[i];
            var prevClose = bars[i - 1].Close;
            tr[i] = Math.Max(
                b.High - b.Low,
                Math.Max(Math.Abs(b.High - prevClose), Math.Abs(b.Low - prevClose)));
        }

        // The seed is the simple mean of the first period true ranges, and Wilder smoothing is
        // applied to each later bar; with period 14 and 20 bars, 14 values are averaged and then
        // six updates of (atr*13+tr)/14 follow.
        double atr = 0;
        for (var i = 0; i < period; i++)
            atr += tr[i];
        atr /= period;

        for (var i = period; i < bars.Count; i++)
            atr = (atr * (period - 1) + tr[i]) / period;

        return atr;
    }

    public static double Tp1Price(string positionSide, double entry, double atr, double mult = DefaultMult) =>
        AtrLadder.TpPrice(positionSide, entry, atr, 1);

    public static double Tp1Quantity(double filledQty, double stepSize, double fraction = Tp1Fraction) =>
        AtrLadder.ReduceQty(filledQty, stepSize, fraction);
}
