namespace TradingBot.Data;

/// <summary>
/// Snapshot of a bot with its owner's email joined in.
/// </summary>
public sealed record AdminBotRow(
    long Id,
    string Name,
    string Symbol,
    string? Timeframe,
    bool Enabled,
    bool LiveTrading,
    bool Sandbox,
    int Leverage,
    string? MarginMode,
    double? StopLossPct,
    double? TakeProfitPct,
    string StrategyName,
    long UserId,
    string UserEmail,
    string? LastSignal,
    DateTimeOffset UpdatedAt);
