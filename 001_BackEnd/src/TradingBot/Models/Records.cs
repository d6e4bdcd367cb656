/*
 * Plain data shapes for trading strategies, bots and backtests. Request classes receive snake_case
 * JSON, and their ToRecord methods turn them into record objects, filling defaults where values
 * are null. StrategyRecord.ToParams then passes a strategy's signal and exit settings on as
 * StrategyParams. The property initializers on the request classes apply whenever a JSON body
 * leaves a field out. They match the record defaults, so an omitted field and a freshly built
 * record agree.
 */
using System.Text.Json.Serialization;

namespace TradingBot.Models;

/// <summary>
/// Stored strategy settings. Id, UserId and UpdatedAt are not filled by StrategyRequest.ToRecord
/// and stay 0 or default until set elsewhere.
/// </summary>
public sealed class StrategyRecord
{
    public long Id { get; set; }
    public long UserId { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// Held as a string and read here only by ToParams. StrategyRequest.ToRecord turns a null into
    /// "AND".
    /// </summary>
    public string CombineMode { get; set; } = "AND";
    public bool SmaEnabled { get; set; }
    public int SmaFast { get; set; } = 5;
    public int SmaSlow { get; set; } = 20;
    public bool AlmaEnabled { get; set; }
    public int AlmaLength { get; set; } = 9;
    public double AlmaOffset { get; set; } = 0.85;
    public double AlmaSigma { get; set; } = 6;
    public bool RsiEnabled { get; set; }
    public int RsiPeriod { get; set; } = 14;
    public double RsiOversold { get; set; } = 30;
    public double RsiOverbought { get; set; } = 70;
    public bool RsiSmaEnabled { get; set; }
    public int RsiSmaPeriod { get; set; } = 14;
    public string ExitMode { get; set; } = "atr_ladder";
    public int ExitCandles { get; set; } = 3;
    public DateTimeOffset UpdatedAt { get; set; }

    /// <summary>
    /// Copies only the signal and exit settings. Id, UserId, Name and UpdatedAt are left out, so
    /// the params carry no identity.
    /// </summary>
    public StrategyParams ToParams() => new()
    {
        CombineMode = CombineMode,
        SmaEnabled = SmaEnabled, SmaFast = SmaFast, SmaSlow = SmaSlow,
        AlmaEnabled = AlmaEnabled, AlmaLength = AlmaLength, AlmaOffset = AlmaOffset, AlmaSigma = AlmaSigma,
        RsiEnabled = RsiEnabled, RsiPeriod = RsiPeriod, RsiOversold = RsiOversold, RsiOverbought = RsiOverbought,
        RsiSmaEnabled = RsiSmaEnabled, RsiSmaPeriod = RsiSmaPeriod,
        ExitMode = ExitMode, ExitCandles = ExitCandles,
    };
}

/// <summary>
/// Incoming strategy JSON. The bools default to false when omitted, so every indicator is off
/// unless the client turns it on.
/// </summary>
public sealed class StrategyRequest
{
    [JsonPropertyName("name")] public string? Name { get; set; }
    [JsonPropertyName("combine_mode")] public string? CombineMode { get; set; }
    [JsonPropertyName("sma_enabled")] public bool SmaEnabled { get; set; }
    [JsonPropertyName("sma_fast")] public int SmaFast { get; set; } = 5;
    [JsonPropertyName("sma_slow")] public int SmaSlow { get; set; } = 20;
    [JsonPropertyName("alma_enabled")] public bool AlmaEnabled { get; set; }
    [JsonPropertyName("alma_length")] public int AlmaLength { get; set; } = 9;
    [JsonPropertyName("alma_offset")] public double AlmaOffset { get; set; } = 0.85;
    [JsonPropertyName("alma_sigma")] public double AlmaSigma { get; set; } = 6;
    [JsonPropertyName("rsi_enabled")] public bool RsiEnabled { get; set; }
    [JsonPropertyName("rsi_period")] public int RsiPeriod { get; set; } = 14;
    [JsonPropertyName("rsi_oversold")] public double RsiOversold { get; set; } = 30;
    [JsonPropertyName("rsi_overbought")] public double RsiOverbought { get; set; } = 70;
    [JsonPropertyName("rsi_sma_enabled")] public bool RsiSmaEnabled { get; set; }
    [JsonPropertyName("rsi_sma_period")] public int RsiSmaPeriod { get; set; } = 14;
    /// <summary>
    /// A non-nullable default does not stop an explicit JSON null or a blank string, which is why
    /// ToRecord checks with IsNullOrWhiteSpace.
    /// </summary>
    [JsonPropertyName("exit_mode")] public string ExitMode { get; set; } = "atr_ladder";
    [JsonPropertyName("exit_candles")] public int ExitCandles { get; set; } = 3;

    /// <summary>
    /// A null Name becomes empty and a null CombineMode becomes "AND". An ExitMode that is null or
    /// whitespace falls back to "atr_ladder", and any other value is trimmed, e.g. " atr_ladder "
    /// becomes "atr_ladder". Numbers are copied unchanged, with no range checks.
    /// </summary>
    public StrategyRecord ToRecord() => new()
    {
        Name = Name ?? "",
        CombineMode = CombineMode ?? "AND",
        SmaEnabled = SmaEnabled, SmaFast = SmaFast, SmaSlow = SmaSlow,
        AlmaEnabled = AlmaEnabled, AlmaLength = AlmaLength, AlmaOffset = AlmaOffset, AlmaSigma = AlmaSigma,
        RsiEnabled = RsiEnabled, RsiPeriod = RsiPeriod, RsiOversold = RsiOversold, RsiOverbought = RsiOverbought,
        RsiSmaEnabled = RsiSmaEnabled, RsiSmaPeriod = RsiSmaPeriod,
        ExitMode = string.IsNullOrWhiteSpace(ExitMode) ? "atr_ladder" : ExitMode.Trim(),
        ExitCandles = ExitCandles,
    };
}

/// <summary>
/// Stored bot settings plus position state. The Entry* fields are nullable, and BotRequest.ToRecord
/// sets none of them.
/// </summary>
public sealed class BotRecord
{
    public long Id { get; set; }
    public long UserId { get; set; }
    public string Name { get; set; } = "";
    public string Symbol { get; set; } = "BTCUSDT";
    public string Timeframe { get; set; } = "1m";
    public bool Enabled { get; set; }
    public long StrategyId { get; set; }
    public string? StrategyName { get; set; }
    public double OrderQuoteAmount { get; set; } = 25;
    public int PollSeconds { get; set; } = 60;
    public bool Sandbox { get; set; } = true;
    public bool LiveTrading { get; set; }
    public int Leverage { get; set; } = 5;
    public string MarginMode { get; set; } = "ISOLATED";
    /// <summary>
    /// Only encrypted key material is kept on the record; the plaintext arrives on BotRequest.
    /// </summary>
    public string? ApiKeyEncrypted { get; set; }
    public string? ApiSecretEncrypted { get; set; }
    public string? ApiKeyMasked { get; set; }
    public bool HasApiKeys { get; set; }
    public DateTimeOffset? EntryCandleOpenTime { get; set; }
    public double? EntryPrice { get; set; }
    public string? EntrySide { get; set; }
    public double? EntryNotional { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
}

/// <summary>
/// Incoming bot JSON. ApiKey and ApiSecret hold the plaintext credentials, which ToRecord never
/// copies.
/// </summary>
public sealed class BotRequest
{
    [JsonPropertyName("name")] public string? Name { get; set; }
    [JsonPropertyName("symbol")] public string? Symbol { get; set; }
    [JsonPropertyName("timeframe")] public string? Timeframe { get; set; }
    [JsonPropertyName("enabled")] public bool Enabled { get; set; }
    [JsonPropertyName("strategy_id")] public long StrategyId { get; set; }
    [JsonPropertyName("order_quote_amount")] public double OrderQuoteAmount { get; set; } = 25;
    [JsonPropertyName("poll_seconds")] public int PollSeconds { get; set; } = 60;
    [JsonPropertyName("sandbox")] public bool Sandbox { get; set; } = true;
    [JsonPropertyName("live_trading")] public bool LiveTrading { get; set; }
    [JsonPropertyName("leverage")] public int Leverage { get; set; } = 5;
    [JsonPropertyName("margin_mode")] public string MarginMode { get; set; } = "ISOLATED";
    [JsonPropertyName("api_key")] public string? ApiKey { get; set; }
    [JsonPropertyName("api_secret")] public string? ApiSecret { get; set; }

    /// <summary>
    /// The caller passes the key and secret already encrypted. Both default to null, which leaves
    /// the record without key material. A null Symbol, Timeframe or MarginMode falls back to
    /// "BTCUSDT", "1m" or "ISOLATED". ApiKeyMasked, HasApiKeys and StrategyName are left at their
    /// defaults.
    /// </summary>
    public BotRecord ToRecord(string? keyEnc = null, string? secretEnc = null) => new()
    {
        Name = Name ?? "", Symbol = Symbol ?? "BTCUSDT", Timeframe = Timeframe ?? "1m",
        Enabled = Enabled, StrategyId = StrategyId,
        OrderQuoteAmount = OrderQuoteAmount, PollSeconds = PollSeconds,
        Sandbox = Sandbox, LiveTrading = LiveTrading,
        Leverage = Leverage, MarginMode = MarginMode ?? "ISOLATED",
        ApiKeyEncrypted = keyEnc, ApiSecretEncrypted = secretEnc
    };
}

/// <summary>
/// Body for a request that only toggles a bot's enabled flag; an omitted field reads as false.
/// </summary>
public sealed class EnabledRequest
{
    [JsonPropertyName("enabled")] public bool Enabled { get; set; }
}

public sealed class BacktestRequest
{
    [JsonPropertyName("strategy_id")] public long StrategyId { get; set; }
    /// <summary>
    /// Marked non-null but initialized to null, so a body without symbol or timeframe leaves these
    /// null after deserialization.
    /// </summary>
    [JsonPropertyName("symbol")] public string Symbol { get; set; } = null!;
    [JsonPropertyName("timeframe")] public string Timeframe { get; set; } = null!;
    [JsonPropertyName("from")] public DateTimeOffset From { get; set; }
    [JsonPropertyName("to")] public DateTimeOffset To { get; set; }
    /// <summary>
    /// Leverage defaults to 1 here, unlike the 5 used for bots.
    /// </summary>
    [JsonPropertyName("leverage")] public int Leverage { get; set; } = 1;
    [JsonPropertyName("order_quote_amount")] public double OrderQuoteAmount { get; set; } = 25;
    [JsonPropertyName("sandbox")] public bool Sandbox { get; set; } = true;
    [JsonPropertyName("exit_mode")] public string ExitMode { get; set; } = "atr_ladder";
    [JsonPropertyName("exit_candles")] public int ExitCandles { get; set; } = 3;
}
