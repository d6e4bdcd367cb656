/*
 * One trade event row, with Mode defaulting to PAPER; bot, strategy, position side, profit and
 * remark may each be null.
 */
namespace TradingBot.Models;

public sealed class TradeEventRecord
{
    public long Id { get; set; }
    public DateTimeOffset EventTime { get; set; }
    public long? BotId { get; set; }
    public long? StrategyId { get; set; }
    public string Symbol { get; set; } = "";
    public string Side { get; set; } = "";
    public double Amount { get; set; }
    public string Mode { get; set; } = "PAPER";
    public string Status { get; set; } = "";
    public string? PositionSide { get; set; }
    public double? Pnl { get; set; }
    public string? Remark { get; set; }
}
