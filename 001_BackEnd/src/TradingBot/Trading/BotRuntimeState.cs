/*
 * Keeps an in-memory runtime view of every bot. Each bot id maps to one mutable snapshot in a
 * concurrent dictionary, and each update method creates a bare snapshot when the id is unknown.
 * One lock guards the global cancellation source, the capped trade history and the read done by
 * Snapshot. The "unprotected" health mark is sticky: evaluation and mark-price updates leave it in
 * place. ClearUnprotected, a symbol or timeframe change, or ClearTrades reset it, and SetError
 * replaces it with "error".
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using TradingBot.Models;

namespace TradingBot.Trading;

/// <summary>
/// Per-bot view model; every timestamp is a UTC round-trip ("O") string, and the runtime fields
/// start at their "WAITING", "ok" and "rest" defaults.
/// </summary>
public sealed class BotRuntimeSnapshot
{
    public long BotId { get; set; }
    public string Name { get; set; } = "";
    public string Symbol { get; set; } = "";
    public string Timeframe { get; set; } = "";
    public bool Enabled { get; set; }
    public bool LiveTrading { get; set; }
    public bool Sandbox { get; set; }
    public long StrategyId { get; set; }
    public string? StrategyName { get; set; }
    public string Mode => LiveTrading ? "LIVE" : "PAPER";
    public double? Price { get; set; }
    public double? MarkPrice { get; set; }
    public string Signal { get; set; } = "WAITING";
    /// <summary>
    /// UpdateEvaluation assigns these three dictionaries straight from the SignalResult, so they
    /// are the same instances the signal holds.
    /// </summary>
    public Dictionary<string, double> Indicators { get; set; } = new();
    public Dictionary<string, bool> Bullish { get; set; } = new();
    public Dictionary<string, bool> Bearish { get; set; } = new();
    public double? AvailableBalance { get; set; }
    public string? Warning { get; set; }
    public string? Error { get; set; }
    public string? LastUpdate { get; set; }
    public string? LastSuccessAt { get; set; }
    public string? LastErrorAt { get; set; }
    public string? LastClosedAt { get; set; }
    public string? NextEvalHint { get; set; }
    public bool RateLimited { get; set; }
    public string HealthStatus { get; set; } = "ok";
    public string DataSource { get; set; } = "rest";
}

public sealed class BotRuntimeState
{
    /// <summary>
    /// Guards cancellation and trades; the bots dictionary relies on its own concurrency instead.
    /// </summary>
    private readonly object gate = new();
    private readonly ConcurrentDictionary<long, BotRuntimeSnapshot> bots = new();
    private readonly List<object> trades = [];
    /// <summary>
    /// A non-null source is what Running and Snapshot report as running.
    /// </summary>
    private CancellationTokenSource? cancellation;

    public bool Running
    {
        get { lock (gate) return cancellation != null; }
    }

    public CancellationToken? Token
    {
        get { lock (gate) return cancellation?.Token; }
    }

    public bool GlobalRateLimited { get; set; }

    public void Start()
    {
        lock (gate)
        {
            // The ??= makes repeated Start calls keep the current token rather than replace it.
            cancellation ??= new CancellationTokenSource();
        }
    }

    /// <summary>Cancela o loop global. NÃO toca nas sessões per-bot.</summary>
    public void Stop()
    {
        lock (gate)
        {
            // Cancelling and then clearing lets the next Start create a fresh source, since a
            // cancelled one cannot be reused.
            cancellation?.Cancel();
            cancellation = null;
        }
    }

    public void UpsertBotShell(BotRecord bot)
    {
        // A new bot is built from its record; an existing one keeps price, signal and health and
        // only has its configuration fields overwritten.
        bots.AddOrUpdate(bot.Id, _ => FromBot(bot), (_, existing) =>
        {
            // The comparison ignores case, so "btcusdt" replacing "BTCUSDT" does not count as a
            // change.
            bool symbolChanged = !string.Equals(existing.Symbol, bot.Symbol, StringComparison.OrdinalIgnoreCase);
            bool timeframeChanged = !string.Equals(existing.Timeframe, bot.Timeframe, StringComparison.OrdinalIgnoreCase);

            existing.Name = bot.Name;
            existing.Symbol = bot.Symbol;
            existing.Timeframe = bot.Timeframe;
            existing.Enabled = bot.Enabled;
            existing.LiveTrading = bot.LiveTrading;
            existing.Sandbox = bot.Sandbox;
            existing.StrategyId = bot.StrategyId;
            existing.StrategyName = bot.StrategyName;

            // A new market invalidates the unprotected mark, which belonged to the previous symbol
            // or timeframe.
            if (symbolChanged || timeframeChanged)
            {
                ClearUnprotectedState(existing);
            }

            return existing;
        });
    }

    public void ClearUnprotected(long botId)
    {
        // For an unknown id this adds an empty snapshot carrying only BotId.
        bots.AddOrUpdate(botId, _ => new BotRuntimeSnapshot { BotId = botId },
            (_, existing) =>
            {
                ClearUnprotectedState(existing);
                return existing;
            });
    }

    private static void ClearUnprotectedState(BotRuntimeSnapshot existing)
    {
        // Only "unprotected" is reset; "error" and "degraded" stay as they are.
        if (existing.HealthStatus == "unprotected")
        {
            existing.HealthStatus = "ok";
        }
        // Drops only warnings that start with "UNPROTECTED" in any case; any other warning is
        // kept.
        if (existing.Warning != null && existing.Warning.StartsWith("UNPROTECTED", StringComparison.OrdinalIgnoreCase))
        {
            existing.Warning = null;
        }
    }

    public void RemoveBot(long botId)
    {
        bots.TryRemove(botId, out _);
    }

    public void UpdateEvaluation(long botId, double price, double? markPrice, SignalResult signal,
        string dataSource = "rest", DateTimeOffset? lastClosedOpenTime = null, string? nextEvalHint = null,
        bool degraded = false)
    {
        // One timestamp is shared by LastUpdate and LastSuccessAt so the two always match.
        var now = DateTime.UtcNow.ToString("O");
        bots.AddOrUpdate(botId, _ => new BotRuntimeSnapshot
        {
            BotId = botId,
            Price = price,
            MarkPrice = markPrice,
            Signal = signal.Signal,
            Indicators = signal.Values,
            Bullish = signal.BullishFlags,
            Bearish = signal.BearishFlags,
            Warning = signal.Warning,
            Error = null,
            LastUpdate = now,
            LastSuccessAt = now,
            HealthStatus = degraded ? "degraded" : "ok",
            DataSource = dataSource,
            LastClosedAt = lastClosedOpenTime?.ToString("O"),
            NextEvalHint = nextEvalHint,
            RateLimited = GlobalRateLimited
        }, (_, existing) =>
        {
            existing.Price = price;
            existing.MarkPrice = markPrice;
            existing.Signal = signal.Signal;
            existing.Indicators = signal.Values;
            existing.Bullish = signal.BullishFlags;
            existing.Bearish = signal.BearishFlags;
            // Não sobrescreve a marca de segurança — só sinaliza situação nova.
            if (existing.HealthStatus != "unprotected")
            {
                existing.Warning = signal.Warning;
            }
            // A successful evaluation clears Error, and the health line below moves "error" back
            // to "ok" or "degraded".
            existing.Error = null;
            existing.LastUpdate = now;
            existing.LastSuccessAt = now;
            if (existing.HealthStatus != "unprotected")
            {
                existing.HealthStatus = degraded ? "degraded" : "ok";
            }
            existing.DataSource = dataSource;
            // A null close time keeps the previous value, whereas a null NextEvalHint overwrites
            // the old hint.
            existing.LastClosedAt = lastClosedOpenTime?.ToString("O") ?? existing.LastClosedAt;
            existing.NextEvalHint = nextEvalHint;
            // Copies the global flag at write time; Snapshot refreshes it again before reading.
            existing.RateLimited = GlobalRateLimited;
            return existing;
        });
    }

    public void UpdateAvailableBalance(long botId, double availableBalance)
    {
        bots.AddOrUpdate(botId, _ => new BotRuntimeSnapshot
        {
            BotId = botId,
            AvailableBalance = availableBalance,
            LastUpdate = DateTime.UtcNow.ToString("O")
        }, (_, existing) =>
        {
            // The update path leaves LastUpdate unchanged, unlike the create path.
            existing.AvailableBalance = availableBalance;
            return existing;
        });
    }

    public void UpdateMarkPrice(long botId, double markPrice, string? dataSource = null)
    {
        bots.AddOrUpdate(botId, _ => new BotRuntimeSnapshot
        {
            BotId = botId,
            MarkPrice = markPrice,
            DataSource = dataSource ?? "ws",
            HealthStatus = dataSource == "ws" ? "ok" : "degraded",
            LastUpdate = DateTime.UtcNow.ToString("O")
        }, (_, existing) =>
        {
            existing.MarkPrice = markPrice;
            // A null or empty source leaves DataSource as it was.
            if (!string.IsNullOrEmpty(dataSource))
            {
                existing.DataSource = PreferSource(existing.DataSource, dataSource);
            }
            // A "ws" tick promotes "degraded" to "ok"; "error" and "unprotected" are left alone.
            if (dataSource == "ws" && existing.HealthStatus is "degraded" or "ok")
            {
                existing.HealthStatus = "ok";
            }
            else if (dataSource == "rest" && existing.HealthStatus == "ok" && existing.DataSource != "ws")
            {
                existing.HealthStatus = "degraded";
            }
            existing.LastUpdate = DateTime.UtcNow.ToString("O");
            return existing;
        });
    }

    /// <summary>
    /// Worked cases: current "rest", incoming "ws" gives "ws"; current "ws", incoming "rest" gives
    /// "ws"; current "", incoming "rest" gives "rest".
    /// </summary>
    private static string PreferSource(string? current, string incoming)
    {
        if (incoming == "ws")
        {
            return "ws";
        }
        if (string.IsNullOrEmpty(current))
        {
            return incoming;
        }
        return current;
    }

    public void SetError(long botId, string message)
    {
        // The existing Warning is kept; only Error, health and the timestamps change.
        var now = DateTime.UtcNow.ToString("O");
        bots.AddOrUpdate(botId, _ => new BotRuntimeSnapshot
        {
            BotId = botId,
            Error = message,
            HealthStatus = "error",
            LastErrorAt = now,
            LastUpdate = now
        }, (_, existing) =>
        {
            existing.Error = message;
            existing.HealthStatus = "error";
            existing.LastErrorAt = now;
            existing.LastUpdate = now;
            return existing;
        });
    }

    /// <summary>Sinaliza um estado sem cobertura de safety para o bot.
    /// Fica visível por bot no snapshot.</summary>
    public void SetUnprotected(long botId, string warning)
    {
        // LastErrorAt and Error are not touched, so an earlier error message survives the
        // unprotected mark.
        bots.AddOrUpdate(botId, _ => new BotRuntimeSnapshot
        {
            BotId = botId,
            Warning = warning,
            HealthStatus = "unprotected",
            LastUpdate = DateTime.UtcNow.ToString("O")
        }, (_, existing) =>
        {
            existing.Warning = warning;
            existing.HealthStatus = "unprotected";
            existing.LastUpdate = DateTime.UtcNow.ToString("O");
            return existing;
        });
    }

    public void AddTrade(object trade)
    {
        lock (gate)
        {
            trades.Add(trade);
            // Caps the history at 100 entries, dropping the oldest first.
            while (trades.Count > 100)
            {
                trades.RemoveAt(0);
            }
        }
    }

    /// <summary>Zera o histórico de trades: só do conjunto de bots informado
    /// ou, sem argumento, de todos.</summary>
    public void ClearTrades(IEnumerable<long>? botIds = null)
    {
        // With no ids, every trade is cleared and the unprotected mark of every known bot is
        // lifted.
        if (botIds == null)
        {
            lock (gate)
            {
                trades.Clear();
            }

            // Runs outside the lock; ClearUnprotected works only on the concurrent dictionary.
            foreach (var botId in bots.Keys)
            {
                ClearUnprotected(botId);
            }

            return;
        }

        // A caller's HashSet is reused as is; any other sequence is copied, which collapses
        // duplicates.
        var idSet = botIds is HashSet<long> set ? set : new HashSet<long>(botIds);
        lock (gate)
        {
            // Entradas de trade são objetos com `bot_id`, então inspeciona por reflexão.
            trades.RemoveAll(t =>
            {
                // Matches only entries with a public bot_id property whose value is a boxed long;
                // an entry with an int bot_id, or none, is kept.
                var prop = t.GetType().GetProperty("bot_id");
                return prop != null && prop.GetValue(t) is long id && idSet.Contains(id);
            });
        }

        // Ids with no snapshot get a bare one created by ClearUnprotected.
        foreach (var botId in idSet)
        {
            ClearUnprotected(botId);
        }
    }

    public (bool running, List<BotRuntimeSnapshot> bots, List<object> trades) Snapshot()
    {
        lock (gate)
        {
            // Pushes the current global rate-limit flag onto every bot so the returned view is
            // consistent.
            foreach (var bot in bots.Values)
            {
                bot.RateLimited = GlobalRateLimited;
            }

            // The lists are new copies ordered by BotId, with at most the last 50 of up to 100
            // trades, but their elements are the live objects.
            return (cancellation != null,
                bots.Values.OrderBy(b => b.BotId).ToList(),
                trades.TakeLast(50).ToList());
        }
    }

    /// <summary>
    /// Fills only configuration fields; runtime fields keep their class defaults until the first
    /// update.
    /// </summary>
    private static BotRuntimeSnapshot FromBot(BotRecord bot)
        => new()
        {
            BotId = bot.Id,
            Name = bot.Name,
            Symbol = bot.Symbol,
            Timeframe = bot.Timeframe,
            Enabled = bot.Enabled,
            LiveTrading = bot.LiveTrading,
            Sandbox = bot.Sandbox,
            StrategyId = bot.StrategyId,
            StrategyName = bot.StrategyName
        };
}
