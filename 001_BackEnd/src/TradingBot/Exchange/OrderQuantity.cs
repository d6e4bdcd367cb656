/*
 * Converts a USDT notional into a base-asset quantity floored to the step size, checking the
 * minimum notional and minimum quantity both before and after rounding. It also rounds prices to
 * the tick size and formats values. StepPrecision supplies the decimal count used by all of these.
 */
using System.Globalization;
namespace TradingBot.Exchange;

/// <summary>Floors base quantity from USDT notional to exchange step size.</summary>
public static class OrderQuantity
{
    public static double FromNotional(double quoteUsdt, double markPrice, SymbolFilters filters)
    {
        if (markPrice <= 0) throw new InvalidOperationException("Invalid mark price.");
        if (quoteUsdt < filters.MinNotional)
            throw new InvalidOperationException($"Order notional {quoteUsdt} is below exchange min notional {filters.MinNotional}.");

        var rawQty = quoteUsdt / markPrice;
        var qty = FloorToStep(rawQty, filters.StepSize);
        if (qty < filters.MinQty)
            throw new InvalidOperationException($"Quantity {qty} is below exchange min qty {filters.MinQty}.");
        // Flooring can drop the notional below the minimum: quote 5 at mark 3000 with step 0.001
        // gives 0.001666, floored to 0.001, which is 3 USDT and throws.
        if (qty * markPrice < filters.MinNotional)
            throw new InvalidOperationException(
                $"Rounded notional {qty * markPrice:F4} is below min notional {filters.MinNotional}.");
        return qty;
    }

    public static double FloorToStep(double value, double step)
    {
        if (step <= 0) return value;
        var precision = StepPrecision(step);
        // The 1e-9 makes a quotient like 2.9999999999 floor to 3, and the rounding toward zero
        // trims binary tails like 0.30000000000000004.
        var floored = Math.Floor(value / step + 1e-9) * step;
        return Math.Round(floored, precision, MidpointRounding.ToZero);
    }

    public static double RoundPrice(double price, double tickSize)
    {
        if (tickSize <= 0) return price;
        var precision = StepPrecision(tickSize);
        // Rounds to the nearest tick, not down: 100.126 with tick 0.01 gives 100.13.
        var rounded = Math.Round(price / tickSize, MidpointRounding.AwayFromZero) * tickSize;
        return Math.Round(rounded, precision);
    }

    public static string Format(double value, double step)
    {
        var precision = StepPrecision(step);
        return value.ToString("F" + precision, CultureInfo.InvariantCulture);
    }

    private static int StepPrecision(double step)
    {
        // Counts decimals from the text form: 0.001 gives 3 and 1 gives 0, so Format(0.5, 0.001)
        // returns "0.500".
        var text = step.ToString("0.############################", CultureInfo.InvariantCulture);
        var dot = text.IndexOf('.');
        if (dot < 0) return 0;
        return text.Length - dot - 1;
    }
}
