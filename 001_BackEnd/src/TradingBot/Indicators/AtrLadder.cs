/*
 * Pure rules for the ATR exit ladder: target and stop prices per step, the size of a partial exit,
 * a stop comparison, and the Heikin-Ashi trailing test that AtrLadderPosition runs each bar. Any
 * side string other than LONG, in any letter case, is treated as short.
 */
using TradingBot.Exchange;

namespace TradingBot.Indicators;

/// <summary>
/// Deterministic ATR exit ladder — spec v1 (atr_ladder_spec.md), v2 HA trailing.
/// </summary>
public readonly record struct AtrTrailUpdate(bool Moved, int TrailSteps, double QualifyingHigh, double QualifyingLow);

public static class AtrLadder
{
    public const double StepMult = 0.5;
    public const double ReduceFraction = AtrCalculator.Tp1Fraction;
    public const double Sl1AtrMult = 1.8;
    public const double Sl3StartAtrMult = 0.5;
    public const int MaxTpStep = 3;

    public static double TpPrice(string positionSide, double entry, double atr, int step)
    {
        step = Math.Max(1, step);
        // Target distance is 0.5, 1.5 and then 2.0 ATR for steps 1, 2 and 3 or above; entry 100
        // with ATR 2 gives long targets of 101, 103 and 104.
        var dist = (step == 1 ? StepMult : step == 2 ? StepMult * 3 : StepMult * 4) * atr;
        return positionSide.Equals("LONG", StringComparison.OrdinalIgnoreCase)
            ? entry + dist
            : entry - dist;
    }

    public static double SlPrice(string positionSide, double entry, double atr, int step, int trailSteps = 0)
    {
        step = Math.Max(1, step);
        trailSteps = Math.Max(0, trailSteps);
        // Step 1 stops 1.8 ATR against the trade, step 2 stops at entry, and later steps stop 0.5
        // ATR in profit plus 0.5 ATR per trail step; a long at 100 with ATR 2 and two trail steps
        // stops at 103.
        var mult = step switch
        {
            1 => -Sl1AtrMult,
            2 => 0.0,
            _ => Sl3StartAtrMult + trailSteps * StepMult,
        };
        return positionSide.Equals("LONG", StringComparison.OrdinalIgnoreCase)
            ? entry + mult * atr
            : entry - mult * atr;
    }

    public static double ReduceQty(double remainingQty, double stepSize, double fraction = ReduceFraction)
    {
        var q = Math.Abs(remainingQty) * fraction;
        return OrderQuantity.FloorToStep(q, stepSize);
    }

    public static bool IsTighterStop(string positionSide, double oldSl, double newSl)
    {
        return positionSide.Equals("LONG", StringComparison.OrdinalIgnoreCase)
            ? newSl > oldSl
            : newSl < oldSl;
    }

    /// <summary>
    /// Evaluate one closed Heikin-Ashi candle (strategy HA feed). Qualifying HA: LONG high &gt; trigger high;
    /// SHORT low &lt; trigger low. trigger_steps index A_n (0 = A(0)).
    /// </summary>
    public static AtrTrailUpdate EvaluateClosedHa(
        string positionSide,
        OhlcBar closedHa,
        int trailSteps,
        double qualifyingHigh,
        double qualifyingLow)
    {
        trailSteps = Math.Max(0, trailSteps);
        var isLong = positionSide.Equals("LONG", StringComparison.OrdinalIgnoreCase);
        // The comparison is strict, so a candle that only matches the level does not advance the
        // trail.
        var qualifies = isLong
            ? closedHa.High > qualifyingHigh
            : closedHa.Low < qualifyingLow;
        if (!qualifies)
            return new AtrTrailUpdate(false, trailSteps, qualifyingHigh, qualifyingLow);
        // On a move, both levels are replaced by this candle's high and low, whichever side is
        // held.
        return new AtrTrailUpdate(true, trailSteps + 1, closedHa.High, closedHa.Low);
    }

}
