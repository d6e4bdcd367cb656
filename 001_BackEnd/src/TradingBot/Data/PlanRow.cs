/*
 * Plan limits and prices; omitted prices default to 39 monthly and 390 yearly.
 */
namespace TradingBot.Data;

public sealed record PlanRow(
    long Id,
    string Code,
    int MaxBots,
    bool LiveTradingAllowed,
    decimal PriceMonth = 39m,
    decimal PriceYear = 390m
);
