/*
 * Simulates one position walking the ATR ladder bar by bar; each ApplyBar checks the stop first,
 * then the current target, and returns at most one fill. Each target hit exits 30% of what remains
 * and advances the step, which moves the stop from 1.8 ATR against entry to breakeven and then
 * into profit. The second target arms Heikin-Ashi trailing, which moves the stop another half ATR
 * into profit for each qualifying candle.
 */
using TradingBot.Exchange;

namespace TradingBot.Indicators;

/// <summary>
/// Fraction is a share of the original quantity, not of what remained before the fill.
/// </summary>
public sealed record AtrLadderFill(string Kind, int Step, double Exit, double Fraction, string Status);

/// <summary>
/// One LONG/SHORT v1 exit ladder instance. Stateless recovery is done by the caller.
/// </summary>
public sealed class AtrLadderPosition
{
    public AtrLadderPosition(string side, double entry, double atr)
    {
        Side = side;
        Entry = entry;
        Atr = atr;
        Step = 1;
        RemainingFraction = 1.0;
        HasTp = true;
    }

    public string Side { get; }
    public double Entry { get; }
    public double Atr { get; }
    public int Step { get; private set; }
    /// <summary>Remaining fraction relative to original working quantity.</summary>
    public double RemainingFraction { get; private set; }
    public bool HasTp { get; private set; }
    public bool TrailArmed { get; private set; }
    public int TrailSteps { get; private set; }
    public double QualifyingHigh { get; private set; }
    public double QualifyingLow { get; private set; }
    /// <summary>
    /// Open time of the last Heikin-Ashi candle fed to the trail, so repeated calls with the same
    /// candle count only once.
    /// </summary>
    private DateTimeOffset? lastTrailBarOpen;

    public bool IsFlat => RemainingFraction <= 0;

    /// <summary>
    /// Evaluate one bar. Stop has priority over same-bar TP. Returns a fill or null if nothing executed.
    /// </summary>
    public AtrLadderFill? ApplyBar(OhlcBar bar) => ApplyBar(bar, bar);

    public AtrLadderFill? ApplyBar(OhlcBar priceBar, OhlcBar haBar, OhlcBar? previousClosedHa = null)
    {
        if (IsFlat) return null;

        var sl = AtrLadder.SlPrice(Side, Entry, Atr, Step, TrailSteps);
        var isLong = Side.Equals("LONG", StringComparison.OrdinalIgnoreCase);

        var slHit = isLong ? priceBar.Low <= sl : priceBar.High >= sl;
        var tpHit = false;
        double tp = 0;
        if (HasTp)
        {
            tp = AtrLadder.TpPrice(Side, Entry, Atr, Step);
            tpHit = isLong ? priceBar.High >= tp : priceBar.Low <= tp;
        }

        if (slHit)
            return CloseRemainder(sl, "stop_loss", "SL");

        if (!tpHit)
        {
            MaybeTrail(haBar);
            return null;
        }

        // Each target takes 30% of the remainder: a full position of 1.0 leaves 0.7, then 0.49,
        // then 0.343 after the third target.
        var qty = RemainingFraction * AtrLadder.ReduceFraction;
        RemainingFraction -= qty;
        var tpStep = Step;
        if (tpStep == 2)
            ArmTrail(haBar, previousClosedHa);

        // After the third target no more targets exist and Step stays at 3, so the rest exits only
        // through the trailing stop or CloseRemainder.
        if (Step >= AtrLadder.MaxTpStep)
            HasTp = false;
        else
            Step++;

        // Snaps floating-point residue to zero so that IsFlat becomes true.
        if (RemainingFraction <= 1e-12)
            RemainingFraction = 0;

        MaybeTrail(haBar);
        return new AtrLadderFill("TP", tpStep, tp, qty, "take_profit");
    }

    public AtrLadderFill CloseRemainder(double price, string status, string kind = "EXIT")
    {
        var qty = RemainingFraction;
        RemainingFraction = 0;
        return new AtrLadderFill(kind, Step, price, qty, status);
    }

    private void ArmTrail(OhlcBar haBar, OhlcBar? previousClosedHa)
    {
        TrailArmed = true;
        TrailSteps = 0;
        // With a previous closed candle, its levels become the bar to beat and the current candle
        // may qualify at once; without one, the current candle sets the levels and is marked as
        // seen, so it cannot count against itself.
        if (previousClosedHa is not null)
        {
            QualifyingHigh = previousClosedHa.High;
            QualifyingLow = previousClosedHa.Low;
        }
        else
        {
            QualifyingHigh = haBar.High;
            QualifyingLow = haBar.Low;
            lastTrailBarOpen = haBar.OpenTime;
        }
    }

    private void MaybeTrail(OhlcBar haBar)
    {
        if (!TrailArmed || IsFlat) return;
        if (lastTrailBarOpen.HasValue && lastTrailBarOpen.Value == haBar.OpenTime) return;
        lastTrailBarOpen = haBar.OpenTime;

        var next = AtrLadder.EvaluateClosedHa(Side, haBar, TrailSteps, QualifyingHigh, QualifyingLow);
        if (!next.Moved) return;
        TrailSteps = next.TrailSteps;
        QualifyingHigh = next.QualifyingHigh;
        QualifyingLow = next.QualifyingLow;
    }
}
