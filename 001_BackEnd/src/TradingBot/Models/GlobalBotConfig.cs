/*
 * Holds the single bot-wide trading setup, along with the rules that normalise and check its
 * symbol, timeframe, leverage and margin mode.
 */
namespace TradingBot.Models;

public sealed record GlobalBotConfig(
    long? StrategyId,
    string StrategyName,
    string Symbol,
    string Timeframe,
    int Leverage,
    string MarginMode,
    DateTimeOffset UpdatedAt)
{
    /// <summary>
    /// False for a null or non-positive strategy id.
    /// </summary>
    public bool Configured => StrategyId is > 0;

    public static readonly HashSet<string> AllowedTimeframes = new(StringComparer.OrdinalIgnoreCase)
        { "1m", "5m", "15m", "1h", "4h" };

    public static (string symbol, string timeframe, int leverage, string marginMode) ValidateAndNormalize(
        string? symbol,
        string? timeframe,
        int leverage,
        string? marginMode)
    {
        // Slashes are removed and the text is upper-cased, so " btc/usdt " becomes BTCUSDT;
        // timeframe is lower-cased and margin mode upper-cased, and the first bad field throws
        // ArgumentException.
        var sym = (symbol ?? "").Replace("/", "").Trim().ToUpperInvariant();
        if (string.IsNullOrWhiteSpace(sym)) throw new ArgumentException("Symbol is required.");
        var tf = (timeframe ?? "").Trim().ToLowerInvariant();
        if (!AllowedTimeframes.Contains(tf)) throw new ArgumentException("Timeframe must be one of: 1m, 5m, 15m, 1h, 4h.");
        if (leverage is < 1 or > 125) throw new ArgumentException("Leverage must be between 1 and 125.");
        var mm = (marginMode ?? "").Trim().ToUpperInvariant();
        if (mm is not ("ISOLATED" or "CROSSED")) throw new ArgumentException("Margin mode must be ISOLATED or CROSSED.");
        return (sym, tf, leverage, mm);
    }
}
