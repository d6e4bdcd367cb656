using System.Collections.Concurrent;

namespace TradingBot.Trading;

/// <summary>
/// Estado da ladder TP/SL ativa de um bot — o registro canônico de “já tem
/// proteção”. Vive SÓ em memória.
/// </summary>
public sealed record LadderState(
    long BotId,
    string Symbol,
    string Side,
    double Entry,
    double Atr,
    int Step,
    string? TpAlgoId,
    string SlAlgoId,
    bool TrailArmed = false,
    int TrailSteps = 0,
    double QualifyingHigh = 0,
    double QualifyingLow = 0,
    DateTimeOffset? LastTrailBarOpen = null);

/// <summary>
/// Store thread-safe de ladders ativas, indexado pelo bot.
/// </summary>
public sealed class LadderStateStore
{
    /// <summary>
    /// A bot has at most one active ladder. Set replaces any existing entry for the same BotId.
    /// </summary>
    private readonly ConcurrentDictionary<long, LadderState> byBot = new();

    public void Set(LadderState state) => byBot[state.BotId] = state;

    public bool TryGet(long botId, out LadderState? state) => byBot.TryGetValue(botId, out state);

    public bool TryRemove(long botId, out LadderState? state) => byBot.TryRemove(botId, out state);

    /// <summary>
    /// Unlike TryRemove, this does not report whether a ladder existed.
    /// </summary>
    public void Clear(long botId) => byBot.TryRemove(botId, out _);
}
