/*
 * Formats the HA close to two decimals and appends the raw close only when it is given and
 * positive.
 */
namespace TradingBot.Trading;

public static class SignalCandleLog
{
    public static string Describe(double haClose, double? rawClose = null)
    {
        var line = $"signal HA close={haClose:F2}";
        if (rawClose is > 0)
        {
            line += $"; candle close={rawClose.Value:F2}";
        }

        return line;
    }
}
