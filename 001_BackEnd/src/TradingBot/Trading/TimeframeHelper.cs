/*
 * Maps an interval label such as " 4H" to seconds (14400), ignoring case and spaces, and null or
 * unknown labels give 60.
 */
namespace TradingBot.Trading;

public static class TimeframeHelper
{
    public static int ToSeconds(string interval)
    {
        var normalized = (interval ?? "").Trim().ToLowerInvariant();
        return normalized switch
        {
            "1m" => 60,
            "5m" => 300,
            "15m" => 900,
            "1h" => 3600,
            "4h" => 14400,
            "1d" => 86400,
            _ => 60
        };
    }
}
