/*
 * Turns a close-price series and a strategy's settings into a BUY, SELL or HOLD signal. Evaluate
 * computes each enabled indicator over the latest closes with Sma, Alma and the RSI functions. It
 * stores each value and a bullish and bearish flag under a shared key, then combines the flags
 * according to CombineMode. Every method is static and keeps no state between calls.
 */
using TradingBot.Models;

namespace TradingBot.Indicators;

/// <summary>
/// Stateless indicator calculations and signal evaluation:
/// SMA, ALMA, RSI, RSI-SMA and combined BUY / SELL / HOLD resolution.
/// </summary>
public static class IndicatorEngine
{
    public static SignalResult Evaluate(IReadOnlyList<double> closes, StrategyParams strategy)
    {
        if (closes is null || closes.Count == 0)
            return new SignalResult { Signal = "HOLD", Warning = "No price data." };

        // Keys ignore case, and all three dictionaries are handed back in the SignalResult so
        // callers can show why a signal was chosen.
        var values = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        var bull   = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        var bear   = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        var price  = closes[^1];
        var enabledCount = 0;

        double? rsiValue = null;
        List<double>? rsiSeries = null;
        // RSI runs when either RSI check is on, so its value is reported even if only the RSI-SMA
        // rule votes. With too few closes the series is empty and Rsi falls back to 50.
        if (strategy.RsiEnabled || strategy.RsiSmaEnabled)
        {
            rsiSeries = RsiSeries(closes, strategy.RsiPeriod);
            rsiValue  = rsiSeries.Count > 0 ? rsiSeries[^1] : Rsi(closes, strategy.RsiPeriod);
            values["rsi"] = rsiValue.Value;
        }

        if (strategy.SmaEnabled)
        {
            enabledCount++;
            var fast = Sma(closes, strategy.SmaFast);
            var slow = Sma(closes, strategy.SmaSlow);
            values["sma_fast"] = fast;
            values["sma_slow"] = slow;
            bull["sma"] = fast > slow;
            bear["sma"] = fast < slow;
        }

        if (strategy.AlmaEnabled)
        {
            enabledCount++;
            var alma = Alma(closes, strategy.AlmaLength, strategy.AlmaOffset, strategy.AlmaSigma);
            values["alma"] = alma;
            bull["alma"]   = price > alma;
            bear["alma"]   = price < alma;
        }

        // This plain overbought and oversold check is skipped whenever RsiSmaEnabled is set, so at
        // most one RSI rule votes.
        if (strategy.RsiEnabled && !strategy.RsiSmaEnabled)
        {
            enabledCount++;
            var rsi = rsiValue ?? Rsi(closes, strategy.RsiPeriod);
            bull["rsi"] = rsi <= strategy.RsiOversold;
            bear["rsi"] = rsi >= strategy.RsiOverbought;
        }

        if (strategy.RsiSmaEnabled)
        {
            enabledCount++;
            var rsi = rsiValue ?? Rsi(closes, strategy.RsiPeriod);
            rsiSeries ??= RsiSeries(closes, strategy.RsiPeriod);
            // Smooths the RSI series itself. For example, RsiSmaPeriod 3 over RSI values 40, 50
            // and 60 gives 50, so a latest RSI of 60 counts as bullish.
            var rsiMa = rsiSeries.Count > 0 ? Sma(rsiSeries, strategy.RsiSmaPeriod) : rsi;

            values["rsi_sma"] = rsiMa;
            bull["rsi_sma"]   = rsi > rsiMa;
            bear["rsi_sma"]   = rsi < rsiMa;
        }

        // With nothing enabled the bull map is empty and the signal is always HOLD.
        if (enabledCount == 0)
        {
            return new SignalResult
            {
                Signal  = "HOLD",
                Values  = values,
                BullishFlags = bull,
                BearishFlags = bear,
                Warning = "No indicators enabled.",
            };
        }

        // With flags sma true and alma false, AND mode gives HOLD, while OR mode gives BUY unless
        // some bear flag is also true.
        var anyBull = bull.Values.Any(v => v);
        var anyBear = bear.Values.Any(v => v);
        var allBull = bull.Count > 0 && bull.Values.All(v => v);
        var allBear = bear.Count > 0 && bear.Values.All(v => v);

        // A null mode means AND, and any text other than OR, after trimming and uppercasing, also
        // falls through to AND.
        var combine  = (strategy.CombineMode ?? "AND").Trim().ToUpperInvariant();
        string signal;

        if (combine == "OR")
        {
            if (anyBull && anyBear) signal = "HOLD";
            else if (anyBull)       signal = "BUY";
            else if (anyBear)       signal = "SELL";
            else                    signal = "HOLD";
        }
        else // AND
        {
            if (allBull)        signal = "BUY";
            else if (allBear)   signal = "SELL";
            else                signal = "HOLD";
        }

        return new SignalResult
        {
            Signal       = signal,
            Values       = values,
            BullishFlags = bull,
            BearishFlags = bear,
        };
    }

    // ── Indicator implementations ──────────────────────────────────────────

    public static double Sma(IReadOnlyList<double> closes, int period)
    {
        // Fewer closes than the period returns the mean of all closes, and Evaluate has already
        // rejected an empty list.
        period = Math.Max(1, period);
        if (closes.Count < period)
            return closes.Average();

        double sum = 0;
        // Only the last period closes are summed. For closes 1 to 5 with period 3 this gives
        // (3+4+5)/3 = 4.
        for (var i = closes.Count - period; i < closes.Count; i++)
            sum += closes[i];

        return sum / period;
    }

    /// <summary>
    /// Arnaud Legoux Moving Average using a gaussian weighting window.
    /// </summary>
    public static double Alma(IReadOnlyList<double> closes, int length, double offset, double sigma)
    {
        length = Math.Max(1, length);
        if (closes.Count < length)
            return closes.Average();

        // m sets where the gaussian weight peaks in the window. Offset 0.85 with length 9 gives
        // floor(6.8) = 6, the seventh of the last nine closes, so recent prices count most. s =
        // length / sigma sets how wide the peak is.
        var m     = Math.Floor(offset * (length - 1));
        var s     = length / sigma;
        double normSum = 0, weightedSum = 0;

        for (var i = 0; i < length; i++)
        {
            var weight = Math.Exp(-Math.Pow(i - m, 2) / (2 * s * s));
            normSum   += weight;
            weightedSum += closes[closes.Count - length + i] * weight;
        }

        return normSum != 0 ? weightedSum / normSum : closes[^1];
    }

    public static double Rsi(IReadOnlyList<double> closes, int period)
    {
        var series = RsiSeries(closes, period);
        // 50 is returned when there are no more closes than the period.
        return series.Count > 0 ? series[^1] : 50.0;
    }

    public static List<double> RsiSeries(IReadOnlyList<double> closes, int period)
    {
        period = Math.Max(1, period);
        var result = new List<double>();
        // period + 1 closes are needed, because the first value uses period price changes.
        if (closes.Count <= period) return result;

        // Seed with SMA of gains/losses
        double avgGain = 0, avgLoss = 0;
        for (var i = 1; i <= period; i++)
        {
            var change = closes[i] - closes[i - 1];
            if (change >= 0) avgGain += change;
            else             avgLoss -= change;
        }
        avgGain /= period;
        avgLoss /= period;

        result.Add(ToRsi(avgGain, avgLoss));

        for (var i = period + 1; i < closes.Count; i++)
        {
            var change = closes[i] - closes[i - 1];
            var gain   = change > 0 ? change : 0;
            var loss   = change < 0 ? -change : 0;
            // Wilder smoothing: with period 14, avgGain 1.0 and a new gain of 2, the result is (13
            // + 2) / 14 ≈ 1.071.
            avgGain = (avgGain * (period - 1) + gain) / period;
            avgLoss = (avgLoss * (period - 1) + loss) / period;
            result.Add(ToRsi(avgGain, avgLoss));
        }

        return result;
    }

    private static double ToRsi(double avgGain, double avgLoss)
    {
        // Zero average loss gives 100 and avoids dividing by zero, even when the average gain is
        // also zero.
        if (avgLoss == 0) return 100.0;
        var rs = avgGain / avgLoss;
        // With avgGain 2 and avgLoss 1, rs is 2 and the result is 100 − 100/3 ≈ 66.67.
        return 100 - (100 / (1 + rs));
    }
}
