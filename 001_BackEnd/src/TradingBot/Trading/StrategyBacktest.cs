/*
 * Data shapes for backtest output, serialized with System.Text.Json under snake_case names.
 * BacktestResult holds a run's summary counts and its list of BacktestTrade entries. Each entry
 * records a fill's time, side and entry price, and may also carry an exit, a profit or loss, a
 * step and a fraction.
 */
using System.Text.Json.Serialization;
using TradingBot.Models;

namespace TradingBot.Trading;

/// <summary>
/// Time and Entry are required, so every trade must set them when it is created. Exit, Pnl, Step
/// and Fraction are nullable and stay null when not set.
/// </summary>
public sealed class BacktestTrade
{
    [JsonPropertyName("time")]
    public required DateTimeOffset Time { get; init; }

    [JsonPropertyName("side")]
    public string Side { get; init; } = "";

    [JsonPropertyName("entry")]
    public required double Entry { get; init; }

    [JsonPropertyName("exit")]
    public double? Exit { get; init; }

    [JsonPropertyName("pnl")]
    public double? Pnl { get; init; }

    [JsonPropertyName("kind")]
    public string Kind { get; init; } = "";

    [JsonPropertyName("position_side")]
    public string PositionSide { get; init; } = "";

    [JsonPropertyName("status")]
    public string Status { get; init; } = "";

    [JsonPropertyName("step")]
    public int? Step { get; init; }

    [JsonPropertyName("fraction")]
    public double? Fraction { get; init; }
}

/// <summary>
/// Symbol, Timeframe and Strategy can be set after construction. The counts and Trades are
/// init-only, and Trades starts as an empty list.
/// </summary>
public sealed class BacktestResult
{
    [JsonPropertyName("symbol")]
    public string Symbol { get; set; } = "";

    [JsonPropertyName("timeframe")]
    public string Timeframe { get; set; } = "";

    [JsonPropertyName("strategy")]
    public string Strategy { get; set; } = "";

    [JsonPropertyName("candles")]
    public int Candles { get; init; }

    [JsonPropertyName("closed_trades")]
    public int ClosedTrades { get; init; }

    [JsonPropertyName("wins")]
    public int Wins { get; init; }

    [JsonPropertyName("win_rate")]
    public double WinRate { get; init; }

    [JsonPropertyName("realized_pnl")]
    public double RealizedPnl { get; init; }

    [JsonPropertyName("trades")]
    public List<BacktestTrade> Trades { get; init; } = [];
}
