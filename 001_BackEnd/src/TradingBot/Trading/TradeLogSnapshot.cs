namespace TradingBot.Trading;

/// <summary>
/// Paper trade entry kept in the runtime trade list; BotRuntimeState.ClearTrades finds entries by
/// their bot_id property, so the members keep the snake_case names of the serialized list.
/// </summary>
public sealed record TradeLogSnapshot(
    string timestamp,
    long bot_id,
    string bot_name,
    string side,
    string symbol,
    double amount,
    double? size_pct,
    double? sma200,
    double? available_balance,
    string mode,
    string status,
    string position_side,
    double? pnl,
    string remark,
    double price);
