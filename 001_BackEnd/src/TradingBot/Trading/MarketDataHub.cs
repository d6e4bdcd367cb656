/*
 * Caches closed candles and mark prices in memory. Entries are keyed by sandbox/live flag, symbol
 * and interval, fed by WebSocket or REST upserts, and read back as Heikin-Ashi snapshots. Every
 * access to the entry map and its Entry objects goes under one lock, while the per-bot consumption
 * map and the WS timestamps are concurrent dictionaries used outside it. A mark price is written
 * to every interval entry of a symbol and to a "_mark" pseudo-interval that readers fall back to.
 * Bots call TryConsumeNewClose to act once per new closed candle and RestoreConsumedClose to undo
 * that step.
 */
namespace TradingBot.Trading;

using System.Collections.Concurrent;
using TradingBot.Exchange;
using TradingBot.Indicators;

/// <summary>
/// Snapshot të pajtuar të kandelave të mbyllura dhe mark-it nga WS ose REST.
/// </summary>
public sealed record MarketSnapshot(
    IReadOnlyList<double> Closes,
    DateTimeOffset? LastClosedOpenTime,
    double? MarkPrice,
    string Source,
    DateTimeOffset UpdatedAt
);

public sealed class MarketDataHub
{
    /// <summary>
    /// Mutable state for one key, read and written only while holding gate.
    /// </summary>
    private sealed class Entry
    {
        public List<OhlcBar> RawBars { get; set; } = [];
        public DateTimeOffset? LastClosedOpenTime { get; set; }
        public double? MarkPrice { get; set; }
        public string Source { get; set; } = "rest";
        public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
    }

    /// <summary>
    /// Guards the entries map and the fields of every Entry; the two concurrent dictionaries below
    /// are not covered by it.
    /// </summary>
    private readonly object gate = new();
    private readonly Dictionary<string, Entry> entries = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Kandela e fundit e mbyllur që secili bot e ka konsumuar.</summary>
    private readonly ConcurrentDictionary<string, DateTimeOffset> consumedByBot = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Koha e fundit kur WS (bar ose mark) u përditësua për këtë simbol.</summary>
    private readonly ConcurrentDictionary<string, DateTimeOffset> lastWsBySymbol = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Example: sandbox true, "btcusdt", "1H" gives "s:BTCUSDT:1h", so symbol and interval casing
    /// never splits an entry.
    /// </summary>
    private static string Key(bool sandbox, string symbol, string interval)
    {
        return $"{(sandbox ? "s" : "l")}:{symbol.ToUpperInvariant()}:{interval.ToLowerInvariant()}";
    }

    /// <summary>
    /// Has no interval part, so WS liveness is shared by all intervals of a symbol.
    /// </summary>
    private static string SymbolKey(bool sandbox, string symbol)
        => (sandbox ? "s" : "l") + ":" + symbol.ToUpperInvariant();

    /// <summary>
    /// Example: live, "BTCUSDT", "1h", bot 42 gives "l:BTCUSDT:1h:42", so each bot tracks each
    /// series on its own.
    /// </summary>
    private static string ConsumeKey(bool sandbox, string symbol, string interval, long botId)
    {
        return $"{Key(sandbox, symbol, interval)}:{botId}";
    }

    public void UpsertClosedBars(
        bool sandbox,
        string symbol,
        string interval,
        IReadOnlyList<OhlcBar> rawBars,
        string source
    )
    {
        // An empty list is ignored, so a failed or empty fetch never wipes bars already cached.
        if (rawBars.Count == 0)
            return;

        var k = Key(sandbox, symbol, interval);
        lock (gate)
        {
            if (!entries.TryGetValue(k, out var e))
            {
                e = new Entry();
                entries[k] = e;
            }

            // Replaces the whole series rather than merging, with a copy so later changes to the
            // caller's list do not reach the cache. The last element is treated as the newest, so
            // bars must arrive oldest-first.
            e.RawBars = rawBars.ToList();
            // rawBars gjithmonë janë të mbyllura (pa kandelën aktuale)
            e.LastClosedOpenTime = rawBars[^1].OpenTime;
            // WS prevalon; përndryshe ruhet burimi ekzistues
            e.Source = PreferSource(e.Source, source);
            // Only bar upserts refresh UpdatedAt on interval entries, so IsStale measures bar
            // freshness, not mark freshness.
            e.UpdatedAt = DateTimeOffset.UtcNow;
        }

        if (source == "ws")
            TouchWs(sandbox, symbol);
    }

    public void UpsertMark(bool sandbox, string symbol, double mark, string source)
    {
        // The trailing colon stops a symbol such as "BTC" from matching entries for "BTCUSDT".
        var symPart = (sandbox ? "s" : "l") + ":" + symbol.ToUpperInvariant() + ":";

        lock (gate)
        {
            // Mark-u zbatohet te çdo interval i këtij simboli.
            foreach (var (key, e) in entries)
            {
                // This also matches the "_mark" entry itself, which the loop below writes again.
                if (key.StartsWith(symPart, StringComparison.OrdinalIgnoreCase))
                {
                    e.MarkPrice = mark;
                    e.Source = PreferSource(e.Source, source);
                }
            }

            // Creates the pseudo entry even when no interval entry exists yet, so TryGetMark can
            // return a mark before any bars arrive.
            foreach (var iv in new[] { "_mark" })
            {
                var mk = Key(sandbox, symbol, iv);
                if (!entries.TryGetValue(mk, out var me))
                {
                    me = new Entry();
                    entries[mk] = me;
                }

                me.MarkPrice = mark;
                // "_mark" është pseudo-interval: mban vetëm mark-un, pa kandela.
                me.Source = PreferSource(me.Source, source);
                me.UpdatedAt = DateTimeOffset.UtcNow;
            }
        }

        if (source == "ws")
            TouchWs(sandbox, symbol);
    }

    private void TouchWs(bool sandbox, string symbol)
    {
        lastWsBySymbol[SymbolKey(sandbox, symbol)] = DateTimeOffset.UtcNow;
    }

    /// <summary>True nëse WS ka dorëzuar diçka për këtë simbol në <paramref name="maxSilence"/>.</summary>
    public bool IsWsLive(bool sandbox, string symbol, TimeSpan maxSilence)
    {
        // If no WS update was ever recorded for the symbol, it is not live. With maxSilence 45s,
        // an update 30s ago counts as live.
        if (!lastWsBySymbol.TryGetValue(SymbolKey(sandbox, symbol), out var last))
            return false;
        return DateTimeOffset.UtcNow - last <= maxSilence;
    }

    public bool TryGetSnapshot(bool sandbox, string symbol, string interval, out MarketSnapshot? snap)
    {
        var k = Key(sandbox, symbol, interval);
        lock (gate)
        {
            // Requires bars, so the bar-less "_mark" entry never yields a snapshot.
            if (
                !entries.TryGetValue(k, out var e)
                || e.RawBars.Count == 0
            )
            {
                snap = null;
                return false;
            }

            var mark = e.MarkPrice;
            // Nëse intervali nuk ka mark, merret nga pseudo-intervali "_mark"
            if (!mark.HasValue && entries.TryGetValue(Key(sandbox, symbol, "_mark"), out var mk))
                mark = mk.MarkPrice;

            // Reports "ws" whenever WS delivered anything for the symbol in the last 45 seconds,
            // even if this entry's stored source is older; otherwise the stored source is used.
            var src = IsWsLive(sandbox, symbol, TimeSpan.FromSeconds(45)) ? "ws" : e.Source;
            // Heikin-Ashi closes are computed from the raw bars on every call; only raw bars are
            // stored.
            snap = new MarketSnapshot(
                HeikinAshiConverter.ToHaCloses(e.RawBars),
                e.LastClosedOpenTime,
                mark,
                src,
                e.UpdatedAt
            );
            return true;
        }
    }

    public bool TryGetMark(bool sandbox, string symbol, out double mark, out string source)
    {
        lock (gate)
        {
            // The "_mark" entry is tried first. Failing that, the first interval entry holding a
            // mark wins, in dictionary enumeration order.
            var mk = Key(sandbox, symbol, "_mark");
            if (entries.TryGetValue(mk, out var me) && me.MarkPrice is { } m)
            {
                mark = m;
                source = IsWsLive(sandbox, symbol, TimeSpan.FromSeconds(45)) ? "ws" : me.Source;
                return true;
            }

            var symPart =
                (sandbox ? "s" : "l") + ":" + symbol.ToUpperInvariant() + ":";
            foreach (var (key, e) in entries)
            {
                if (
                    key.StartsWith(symPart, StringComparison.OrdinalIgnoreCase)
                    && e.MarkPrice is { } v
                )
                {
                    mark = v;
                    source = IsWsLive(sandbox, symbol, TimeSpan.FromSeconds(45)) ? "ws" : e.Source;
                    return true;
                }
            }
        }

        mark = 0;
        source = "";
        return false;
    }

    /// <summary>Kandelat e papërpunuara në RAM (pa DB), nëse ekzistojnë.</summary>
    public bool TryGetRawBars(
        bool sandbox,
        string symbol,
        string interval,
        out IReadOnlyList<OhlcBar> bars
    )
    {
        var k = Key(sandbox, symbol, interval);
        lock (gate)
        {
            if (
                !entries.TryGetValue(k, out var e)
                || e.RawBars.Count == 0
            )
            {
                bars = Array.Empty<OhlcBar>();
                return false;
            }

            // Hands out the stored list itself. Upserts assign a new list instead of mutating it,
            // so an earlier reference keeps its contents.
            bars = e.RawBars;
            return true;
        }
    }

    /// <summary>
    /// Për çdo bot: kthen true vetëm kur ka kandelë të re (ndryshe nga <c>LastClosedOpenTime</c> e konsumuar më parë) dhe e shënon si të konsumuar.
    /// Herën e parë vetëm regjistron kandelën aktuale dhe kthen false.
    /// </summary>
    public bool TryConsumeNewClose(
        bool sandbox,
        string symbol,
        string interval,
        long botId,
        out DateTimeOffset closedOpenTime
    ) => TryConsumeNewClose(sandbox, symbol, interval, botId, out closedOpenTime, out _);

    public bool TryConsumeNewClose(
        bool sandbox,
        string symbol,
        string interval,
        long botId,
        out DateTimeOffset closedOpenTime,
        out DateTimeOffset? previousConsumed
    )
    {
        closedOpenTime = default;
        previousConsumed = default;
        var k = Key(sandbox, symbol, interval);
        DateTimeOffset? last;
        string ckey;
        lock (gate)
        {
            // Nothing is consumed while the series has no closed candle yet.
            if (!entries.TryGetValue(k, out var ek) || ek.LastClosedOpenTime is not { } l)
                return false;

            last = l;
            // Çelësi varet nga BotId, që bota të mos tregtojë dy herë në të njëjtën kandelë të fundit.
            ckey = ConsumeKey(sandbox, symbol, interval, botId);
        }

        // On the first call the current candle is only recorded as consumed, so a candle already
        // closed when the bot starts never triggers it.
        if (!consumedByBot.TryGetValue(ckey, out var prev))
        {
            consumedByBot[ckey] = last.Value;
            return false;
        }

        // Example: consumed 10:00 and latest 10:00 returns false. If the latest is 11:00, it
        // returns true with closedOpenTime 11:00 and previousConsumed 10:00.
        if (prev == last)
            return false;

        previousConsumed = prev;
        consumedByBot[ckey] = last.Value;
        closedOpenTime = last.Value;
        return true;
    }

    /// <summary>
    /// Rolls the marker back to the value TryConsumeNewClose reported, so the same candle can be
    /// consumed again.
    /// </summary>
    public void RestoreConsumedClose(
        bool sandbox,
        string symbol,
        string interval,
        long botId,
        DateTimeOffset? previousConsumed
    )
    {
        var ck = ConsumeKey(sandbox, symbol, interval, botId);
        // Null removes the marker, so the next consume call seeds again and returns false.
        if (previousConsumed is null)
        {
            consumedByBot.TryRemove(ck, out _);
            return;
        }

        consumedByBot[ck] = previousConsumed.Value;
    }

    /// <summary>True nëse nuk ka snapshot ose UpdatedAt është më i vjetër se kufiri.</summary>
    public bool IsStale(
        bool sandbox,
        string symbol,
        string interval,
        TimeSpan maxAge
    )
    {
        // A missing snapshot counts as stale.
        if (!TryGetSnapshot(sandbox, symbol, interval, out var s) || s is null)
            return true;

        return DateTimeOffset.UtcNow - s.UpdatedAt > maxAge;
    }

    /// <summary>True nëse nuk ka snapshot ose kandela e fundit e mbyllur është më e vjetër se ajo e pritshme.</summary>
    public bool IsBehindClosedCandle(
        bool sandbox,
        string symbol,
        string interval,
        int timeframeSeconds
    )
    {
        // A non-positive timeframe counts as behind, which also keeps ExpectedLastClosedOpen from
        // taking a modulo by zero.
        if (timeframeSeconds <= 0)
            return true;

        if (!TryGetSnapshot(sandbox, symbol, interval, out var s))
            return true;
        if (
            s is null
            || s.LastClosedOpenTime is null
        )
            return true;

        // The newest closed bar must open at or after the expected time; an earlier open means a
        // close was missed.
        var expected = ExpectedLastClosedOpen(timeframeSeconds);
        return s.LastClosedOpenTime < expected;
    }

    /// <summary>
    /// Example: t=1000 and dur=300 give a current open of 900, so the last fully closed candle
    /// opened at 600.
    /// </summary>
    public static DateTimeOffset ExpectedLastClosedOpen(
        int timeframeSeconds,
        DateTimeOffset? now = null
    )
    {
        var t = (now ?? DateTimeOffset.UtcNow).ToUnixTimeSeconds();
        var dur = timeframeSeconds;
        var curOpen = t - t % dur;
        return DateTimeOffset.FromUnixTimeSeconds(curOpen - dur);
    }

    /// <summary>
    /// Once an entry is "ws" it stays "ws". A non-ws source only fills an empty value, and since
    /// Entry starts as "rest", other non-ws sources never replace it.
    /// </summary>
    private static string PreferSource(string current, string incoming)
    {
        if (incoming == "ws")
            return "ws";
        return string.IsNullOrEmpty(current) ? incoming : current;
    }
}
