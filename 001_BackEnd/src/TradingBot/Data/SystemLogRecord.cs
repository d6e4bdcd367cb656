namespace TradingBot.Data;

/// <summary>Persisted system log entry.</summary>
public sealed record SystemLogRecord(
    long Id,
    DateTimeOffset CreatedAt,
    string Level,
    string Source,
    string Message,
    string Details);
