/*
 * Holds at most one pending entry order per bot in a concurrent map keyed by bot id, and setting
 * another entry for the same bot replaces the first.
 */
using System.Collections.Concurrent;

namespace TradingBot.Trading;

public sealed record PendingEntry(
    long BotId,
    string Symbol,
    string Side,
    string DesiredPosition,
    string OrderId,
    double LimitPrice,
    double Notional,
    double SizePct,
    string ApiKeyFingerprint,
    double Atr
);

public sealed class PendingEntryStore
{
    private readonly ConcurrentDictionary<long, PendingEntry> byBot = new();

    public void Set(PendingEntry entry)
    {
        byBot[entry.BotId] = entry;
    }

    public bool TryGet(long botId, out PendingEntry? entry)
    {
        return byBot.TryGetValue(botId, out entry);
    }

    public bool TryRemove(long botId, out PendingEntry? entry)
    {
        // Returns the removed entry, so a caller can claim and clear it in one atomic step.
        return byBot.TryRemove(botId, out entry);
    }

    public void Clear(long botId)
    {
        byBot.TryRemove(botId, out _);
    }
}
