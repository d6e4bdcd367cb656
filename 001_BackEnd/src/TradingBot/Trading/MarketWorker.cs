/*
 * Runs a background polling loop that visits every enabled bot in a rotating order, refreshes its
 * mark price and balance, and runs pending live-order maintenance. On a per-bot schedule it also
 * evaluates the strategy's indicator signal over closed candles, taken from the market data hub or
 * fetched by REST. A signal is acted on only once per newly closed candle, which is claimed
 * through the hub; live-enabled bots trade through the live executor, and all others are simulated
 * as paper trades written to the database and the runtime state. Strategies whose exit mode is
 * fixed candles follow a separate entry, hold and exit lifecycle. The per-bot dictionaries are in
 * memory only, so the last signal of each bot is reloaded from the database the first time the bot
 * is seen.
 */
using System.Text.Json;
using TradingBot.Billing;
using TradingBot.Data;
using TradingBot.Exchange;
using TradingBot.Indicators;
using TradingBot.Models;
using TradingBot.Security;

namespace TradingBot.Trading;

public sealed class MarketWorker(
    BotRuntimeState state,
    TradingDatabase database,
    BinanceFuturesClient exchange,
    MarketDataHub hub,
    BinanceTimeSync timeSync,
    LiveTradeExecutor liveExecutor,
    SecretProtector protector,
    EntitlementService entitlements) : BackgroundService
{
    /// <summary>
    /// Earliest time of the next full evaluation per bot. It is set before evaluating, so a slow or
    /// failing run still waits before the next try; errors replace it with 30 s, or 120 s for auth
    /// errors.
    /// </summary>
    private readonly Dictionary<long, DateTimeOffset> nextDue = [];
    /// <summary>
    /// Last signal acted on per bot, compared with the new signal to detect a change; a missing
    /// entry is read as "HOLD".
    /// </summary>
    private readonly Dictionary<long, string> lastSignal = [];
    /// <summary>
    /// Bots whose stored signal was already loaded; HashSet.Add returning false makes the load run
    /// once per bot until a symbol change removes the bot.
    /// </summary>
    private readonly HashSet<long> hydrated = [];
    /// <summary>
    /// Symbol seen on the previous pass per bot, so a changed symbol can reset signal memory and
    /// the live session.
    /// </summary>
    private readonly Dictionary<long, string> lastSymbol = [];
    /// <summary>
    /// Keyed by "s:" or "l:" plus the symbol, case-insensitively, so bots sharing a market and
    /// sandbox flag share one REST mark-price throttle.
    /// </summary>
    private readonly Dictionary<string, DateTimeOffset> nextMarkFetch = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Per-bot time before which the live USDT balance is not fetched again (5 s spacing).
    /// </summary>
    private readonly Dictionary<long, DateTimeOffset> nextBalanceFetch = [];
    /// <summary>
    /// MinValue makes the first pass sync exchange time immediately.
    /// </summary>
    private DateTimeOffset nextTimeSync = DateTimeOffset.MinValue;
    /// <summary>
    /// Start index of the rotation, advanced by one each pass, so a pass cut short by throttling
    /// does not always skip the same bots.
    /// </summary>
    private int botCursor;

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // The runtime state's nullable token gates all work; while it is null the loop idles
            // in 500 ms steps, and its value is later passed to strategy evaluation instead of
            // stoppingToken.
            var token = state.Token;
            if (token is null)
            {
                await Task.Delay(500, stoppingToken);
                continue;
            }

            // The throttle flag is published to the runtime state on each pass; while throttled
            // the loop waits and then restarts the pass without touching any bot.
            state.GlobalRateLimited = exchange.RateLimiter.ShouldThrottle;
            if (exchange.RateLimiter.ShouldThrottle)
            {
                await exchange.RateLimiter.WaitIfNeededAsync(stoppingToken);
                continue;
            }

            // Exchange clock offsets are refreshed at most every 30 s; a failed refresh keeps the
            // previous offsets and still pushes the next attempt 30 s out.
            if (DateTimeOffset.UtcNow >= nextTimeSync)
            {
                try
                {
                    await timeSync.RefreshAllAsync(exchange, stoppingToken);
                }
                catch
                {
                    // keep offset from previous sync
                }

                nextTimeSync = DateTimeOffset.UtcNow.AddSeconds(30);
            }

            List<BotRecord> bots;
            try
            {
                // The list is reloaded on every pass, so enabling, disabling or editing a bot
                // takes effect on the next pass.
                bots = database.ListBots().Where(b => b.Enabled).ToList();
            }
            catch (Exception error)
            {
                // A listing failure is logged as CRITICAL and the whole pass is retried after 2 s.
                database.InsertSystemLog("CRITICAL", "MarketWorker", "Worker list bots failed: " + error.Message, error.ToString());
                await Task.Delay(2000, stoppingToken);
                Console.WriteLine($"Worker list bots failed: {error.Message}");
                continue;
            }

            if (bots.Count == 0)
            {
                await Task.Delay(1000, stoppingToken);
                continue;
            }

            // The cursor is reduced modulo the current count because the list can shrink between
            // passes.
            botCursor = bots.Count == 0 ? 0 : botCursor % bots.Count;
            // Rotation example: with bots A, B, C and a cursor of 1, the order is B, C, A and the
            // cursor becomes 2 for the next pass.
            var processOrder = bots.Skip(botCursor).Concat(bots.Take(botCursor)).ToList();
            botCursor = (botCursor + 1) % Math.Max(bots.Count, 1);

            foreach (var bot in processOrder)
            {
                if (stoppingToken.IsCancellationRequested)
                {
                    break;
                }

                // If throttling starts mid-pass, the loop waits and then drops the rest of this
                // pass; the rotated cursor makes the next pass start at a different bot.
                if (exchange.RateLimiter.ShouldThrottle)
                {
                    await exchange.RateLimiter.WaitIfNeededAsync(stoppingToken);
                    break;
                }

                state.UpsertBotShell(bot);

                // The first time a bot is seen its symbol is only recorded. A later symbol change
                // clears the cached signal and hydration flag, resets the live session and stores
                // "HOLD", so the rehydration just below loads "HOLD" rather than the old symbol's
                // signal.
                if (!lastSymbol.TryGetValue(bot.Id, out var previousSymbol))
                {
                    lastSymbol[bot.Id] = bot.Symbol;
                }
                else if (!string.Equals(previousSymbol, bot.Symbol, StringComparison.OrdinalIgnoreCase))
                {
                    lastSymbol[bot.Id] = bot.Symbol;
                    lastSignal.Remove(bot.Id);
                    hydrated.Remove(bot.Id);
                    liveExecutor.ResetSession(bot.Id);
                    database.SetBotLastSignal(bot.Id, "HOLD");
                }

                HydrateSignal(bot.Id);

                // The REST mark price is fetched at most once a second per market key. The due
                // time is set before the call, so a failed request also waits. On failure, or when
                // the fetch is not due, the hub's cached mark and its source label are used if
                // present.
                var markKey = (bot.Sandbox ? "s" : "l") + ":" + bot.Symbol;
                if (!nextMarkFetch.TryGetValue(markKey, out var nextMark) || DateTimeOffset.UtcNow >= nextMark)
                {
                    nextMarkFetch[markKey] = DateTimeOffset.UtcNow.AddSeconds(1);
                    try
                    {
                        var mark = await exchange.GetMarkPriceAsync(bot.Symbol, bot.Sandbox, stoppingToken);
                        hub.UpsertMark(bot.Sandbox, bot.Symbol, mark, "rest");
                        state.UpdateMarkPrice(bot.Id, mark, "rest");
                    }
                    catch
                    {
                        if (hub.TryGetMark(bot.Sandbox, bot.Symbol, out var cached, out var src))
                        {
                            state.UpdateMarkPrice(bot.Id, cached, src);
                        }
                    }
                }
                else if (hub.TryGetMark(bot.Sandbox, bot.Symbol, out var cachedMark, out var cachedSrc))
                {
                    state.UpdateMarkPrice(bot.Id, cachedMark, cachedSrc);
                }

                // Runs on every pass, independent of the evaluation schedule; it has its own 5 s
                // throttle for live bots.
                await RefreshBalanceAsync(bot, stoppingToken);

                // Pending orders and orphan reconciliation run on every pass for live bots, while
                // ladder advancement and SL3 trailing are skipped for fixed-candle exits. Errors
                // are only written to the console, so the evaluation below still runs.
                if (AllowsLive(bot))
                {
                    try
                    {
                        var strategyForJobs = database.GetStrategyById(bot.StrategyId);
                        if (strategyForJobs is not null)
                        {
                            var isFixedCandles = BacktestEngine.NormalizeExitMode(strategyForJobs.ExitMode) == "fixed_candles";
                            await liveExecutor.TryCompletePendingAsync(bot, strategyForJobs, stoppingToken);
                            if (!isFixedCandles)
                            {
                                await liveExecutor.TryAdvanceLadderAsync(bot, strategyForJobs, stoppingToken);
                                await liveExecutor.TryTrailSl3Async(bot, strategyForJobs, stoppingToken);
                            }
                            await liveExecutor.TryReconcileOrphansAsync(bot, strategyForJobs, stoppingToken);
                        }
                    }
                    catch (Exception jobError)
                    {
                        Console.WriteLine($"Pending/ladder bot {bot.Id}: {jobError.Message}");
                    }
                }

                var tfSec = TimeframeHelper.ToSeconds(bot.Timeframe);
                // The evaluation interval is the timeframe clamped to 5–15 s: a 1-minute timeframe
                // (60 s) gives 15 s, and a 3-second timeframe gives 5 s.
                var dueSec = Math.Max(5, Math.Min(15, tfSec));
                if (nextDue.TryGetValue(bot.Id, out var due) && DateTimeOffset.UtcNow < due)
                {
                    continue;
                }

                // Scheduled before evaluating so that the catch below can override it with a
                // longer retry delay.
                nextDue[bot.Id] = DateTimeOffset.UtcNow.AddSeconds(dueSec);
                try
                {
                    await EvaluateBotAsync(bot, token.Value);
                }
                catch (Exception error)
                {
                    state.SetError(bot.Id, error.Message);
                    database.InsertSystemLog("ERROR", "MarketWorker", $"Bot #{bot.Id} ({bot.Symbol}) error: {error.Message}", error.ToString());
                    // An auth-class error disables the bot through the system path and pushes the
                    // updated record into the runtime state. The retry delay becomes 120 s instead
                    // of 30 s.
                    var kind = ExchangeErrorClassifier.Classify(error);
                    if (kind == ExchangeErrorKind.Auth)
                    {
                        var disabled = database.SetBotEnabledSystem(bot.Id, false);
                        if (disabled is not null)
                        {
                            state.UpsertBotShell(disabled);
                        }

                        Console.WriteLine($"Auth error — disabled bot {bot.Id}: {error.Message}");
                    }

                    nextDue[bot.Id] = DateTimeOffset.UtcNow.AddSeconds(kind == ExchangeErrorKind.Auth ? 120 : 30);
                }

                // Spacing of 200 ms between bots and 400 ms between passes keeps the request rate
                // down.
                await Task.Delay(200, stoppingToken);
            }

            await Task.Delay(400, stoppingToken);
        }
    }

    /// <summary>
    /// Loads the stored signal once per bot; a blank stored value leaves no entry, which later
    /// reads as "HOLD".
    /// </summary>
    private void HydrateSignal(long botId)
    {
        if (!hydrated.Add(botId))
        {
            return;
        }

        var stored = database.GetBotLastSignal(botId);
        if (!string.IsNullOrWhiteSpace(stored))
        {
            lastSignal[botId] = stored;
        }
    }

    /// <summary>
    /// Non-live bots get the fixed 10,000 paper balance on every pass. For live bots the next fetch
    /// time is set before the key check, so a bot without keys is rechecked every 5 s without
    /// calling the exchange. A failed fetch is logged and the previous balance stays in the state.
    /// </summary>
    private async Task RefreshBalanceAsync(BotRecord bot, CancellationToken ct)
    {
        if (!AllowsLive(bot))
        {
            state.UpdateAvailableBalance(bot.Id, 10_000);
            return;
        }

        if (nextBalanceFetch.TryGetValue(bot.Id, out var nextBalance) && DateTimeOffset.UtcNow < nextBalance)
        {
            return;
        }

        nextBalanceFetch[bot.Id] = DateTimeOffset.UtcNow.AddSeconds(5);
        if (string.IsNullOrWhiteSpace(bot.ApiKeyEncrypted) || string.IsNullOrWhiteSpace(bot.ApiSecretEncrypted))
        {
            return;
        }

        try
        {
            var apiKey = protector.Unprotect(bot.ApiKeyEncrypted);
            var apiSecret = protector.Unprotect(bot.ApiSecretEncrypted);
            var available = await exchange.GetUsdtAvailableBalanceAsync(apiKey, apiSecret, bot.Sandbox, ct);
            state.UpdateAvailableBalance(bot.Id, available);
        }
        catch (Exception error)
        {
            Console.WriteLine($"Balance refresh failed for bot {bot.Id}: {error.Message}");
        }
    }

    /// <summary>
    /// Makes sure enough fresh closed candles are present, publishes the current signal, and then
    /// acts only if a new closed candle has not yet been consumed by this bot. A thrown exception
    /// reaches the caller's error handler.
    /// </summary>
    private async Task EvaluateBotAsync(BotRecord bot, CancellationToken ct)
    {
        var strategy = database.GetStrategyById(bot.StrategyId)
            ?? throw new InvalidOperationException("Strategy not found.");

        // Warm-up length for the RSI family: RSI 14 with an RSI-SMA of 9 gives 14 + 9 + 100 = 123;
        // when both are off it is just RsiPeriod.
        var indicatorSpan = strategy.RsiEnabled || strategy.RsiSmaEnabled
            ? strategy.RsiPeriod + (strategy.RsiSmaEnabled ? strategy.RsiSmaPeriod : 0) + 100
            : strategy.RsiPeriod;
        // Example: SmaSlow 50, AlmaLength 9 and a span of 123 give 128, which is raised to 205 and
        // then kept within 500, so the request size ends up between 205 and 500 bars.
        var fetchCount = Math.Max(Math.Max(strategy.SmaSlow, strategy.AlmaLength), indicatorSpan) + 5;
        fetchCount = Math.Max(fetchCount, 205);
        fetchCount = Math.Clamp(fetchCount, 50, 500);

        var tfSec = TimeframeHelper.ToSeconds(bot.Timeframe);
        // Staleness limit is twice the timeframe plus 30 s, at least 90 s: 150 s for 1-minute
        // candles and 7,230 s for 1-hour candles.
        var klineStale = TimeSpan.FromSeconds(Math.Max(90, tfSec * 2 + 30));
        var minBars = Math.Min(fetchCount, 50);
        // A REST reload happens when the hub has no snapshot, has too few closes, lags behind a
        // candle that should already be closed, or has not been updated within the staleness
        // limit.
        var needRest = !hub.TryGetSnapshot(bot.Sandbox, bot.Symbol, bot.Timeframe, out var cachedSnap)
            || cachedSnap.Closes.Count < minBars
            || hub.IsBehindClosedCandle(bot.Sandbox, bot.Symbol, bot.Timeframe, tfSec)
            || hub.IsStale(bot.Sandbox, bot.Symbol, bot.Timeframe, klineStale);

        if (needRest)
        {
            // Fewer than 5 closed bars fail the evaluation. After a successful fetch the mark
            // refresh is best effort only.
            var closedBars = await exchange.GetClosedOhlcAsync(bot.Symbol, bot.Timeframe, fetchCount, bot.Sandbox, ct);
            if (closedBars.Count < 5)
            {
                throw new InvalidOperationException("Not enough kline data.");
            }

            hub.UpsertClosedBars(bot.Sandbox, bot.Symbol, bot.Timeframe, closedBars, "rest");

            try
            {
                var mark = await exchange.GetMarkPriceAsync(bot.Symbol, bot.Sandbox, ct);
                hub.UpsertMark(bot.Sandbox, bot.Symbol, mark, "rest");
            }
            catch
            {
                // optional
            }
        }

        // The snapshot is read again so that bars just stored by the REST path are used; the price
        // is the last close, and the displayed mark falls back to it.
        if (!hub.TryGetSnapshot(bot.Sandbox, bot.Symbol, bot.Timeframe, out var snap) || snap.Closes.Count < 5)
        {
            throw new InvalidOperationException("Not enough kline data.");
        }

        var closes = snap.Closes;
        var price = closes[^1];
        var displayMark = snap.MarkPrice ?? price;

        // The signal is computed and published to the state on every evaluation, even when no new
        // candle allows an action.
        var signal = IndicatorEngine.Evaluate(snap.Closes, strategy.ToParams());

        // The WebSocket feed counts as live if updated within 45 s; otherwise the source is
        // reported as "rest" with a stream warning. The next-evaluation hint uses the timeframe
        // clamped to 5–300 s.
        var wsLive = hub.IsWsLive(bot.Sandbox, bot.Symbol, TimeSpan.FromSeconds(45));
        var marketSource = wsLive ? "ws" : "rest";
        var streamWarning = !wsLive;
        var nextIn = DateTimeOffset.UtcNow.AddSeconds(Math.Max(5, Math.Min(tfSec, 300))).ToString("O");

        state.UpdateEvaluation(
            bot.Id,
            price,
            displayMark,
            signal,
            marketSource,
            snap.LastClosedOpenTime,
            nextIn,
            streamWarning);

        // Claims the newest closed candle for this bot once. previousConsumed is kept so that a
        // failed live order can hand the candle back for a retry on a later pass.
        if (!hub.TryConsumeNewClose(bot.Sandbox, bot.Symbol, bot.Timeframe, bot.Id, out var closedOpenTime, out var previousConsumed))
        {
            return;
        }

        var isFixedCandles = BacktestEngine.NormalizeExitMode(strategy.ExitMode) == "fixed_candles";
        if (isFixedCandles)
        {
            await EvaluateFixedCandlesAsync(
                bot,
                strategy,
                signal,
                price,
                snap.Closes,
                closedOpenTime,
                previousConsumed,
                tfSec,
                ct);
            return;
        }

        // A repeated signal acts only for a live bot with keys and a BUY or SELL signal, and only
        // when the exchange position is not already on that side. For example, a repeated BUY
        // while flat or short re-enters, while a repeated BUY while long does nothing.
        var prev = lastSignal.GetValueOrDefault(bot.Id, "HOLD");
        if (signal.Signal == prev)
        {
            var entryFresh = AllowsLive(bot)
                && signal.Signal is "BUY" or "SELL"
                && !string.IsNullOrWhiteSpace(bot.ApiKeyEncrypted)
                && !string.IsNullOrWhiteSpace(bot.ApiSecretEncrypted);

            if (!entryFresh)
            {
                return;
            }

            var apiKey = protector.Unprotect(bot.ApiKeyEncrypted!);
            var apiSecret = protector.Unprotect(bot.ApiSecretEncrypted!);
            var positionSide = await exchange.GetPositionSideAsync(apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);
            var wanted = signal.Signal == "BUY" ? "LONG" : "SHORT";
            if (positionSide == wanted)
            {
                return;
            }
        }
        else if (signal.Signal is not ("BUY" or "SELL"))
        {
            lastSignal[bot.Id] = signal.Signal;
            database.SetBotLastSignal(bot.Id, signal.Signal);
            return;
        }

        // The signal is stored only after the live order succeeds. On failure the candle claim is
        // restored and the error is rethrown, so the caller logs it and retries after 30 s (120 s
        // for auth errors).
        if (AllowsLive(bot))
        {
            try
            {
                await liveExecutor.ExecuteAsync(bot, strategy, signal.Signal, price, closes, ct);
                lastSignal[bot.Id] = signal.Signal;
                database.SetBotLastSignal(bot.Id, signal.Signal);
            }
            catch
            {
                hub.RestoreConsumedClose(bot.Sandbox, bot.Symbol, bot.Timeframe, bot.Id, previousConsumed);
                throw;
            }
        }
        else
        {
            ExecutePaper(bot, strategy, signal.Signal, price, snap.Closes);
            lastSignal[bot.Id] = signal.Signal;
            database.SetBotLastSignal(bot.Id, signal.Signal);
        }
    }

    /// <summary>
    /// Decides entry, flip or timed exit once per closed candle for fixed-candle strategies. The
    /// exit price is the latest raw bar's close, or the evaluated price when there are no raw bars.
    /// </summary>
    private async Task EvaluateFixedCandlesAsync(
        BotRecord bot,
        StrategyRecord strategy,
        SignalResult signal,
        double price,
        IReadOnlyList<double> closes,
        DateTimeOffset closedOpenTime,
        DateTimeOffset? previousConsumed,
        int tfSec,
        CancellationToken ct)
    {
        hub.TryGetRawBars(bot.Sandbox, bot.Symbol, bot.Timeframe, out var rawBars);
        var marketPrice = rawBars.Count > 0 ? rawBars[^1].Close : price;

        // The exchange position decides the live path. An opposite signal flips the position
        // through the executor, stamped with this candle. An open position with no stored entry
        // time gets this candle recorded as its entry. Otherwise the position is closed once the
        // closed candles held reach ExitCandles.
        if (AllowsLive(bot))
        {
            try
            {
                if (string.IsNullOrWhiteSpace(bot.ApiKeyEncrypted) || string.IsNullOrWhiteSpace(bot.ApiSecretEncrypted))
                {
                    throw new InvalidOperationException("Live trading requires API keys on this bot.");
                }

                var apiKey = protector.Unprotect(bot.ApiKeyEncrypted);
                var apiSecret = protector.Unprotect(bot.ApiSecretEncrypted);
                var positionSide = await exchange.GetPositionSideAsync(apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);

                if (positionSide is "LONG" or "SHORT")
                {
                    var flipClose =
                        (signal.Signal == "BUY" && positionSide == "SHORT")
                        || (signal.Signal == "SELL" && positionSide == "LONG");

                    if (flipClose)
                    {
                        await liveExecutor.ExecuteAsync(bot, strategy, signal.Signal, price, closes, ct, closedOpenTime);
                        lastSignal[bot.Id] = signal.Signal;
                        database.SetBotLastSignal(bot.Id, signal.Signal);
                        return;
                    }

                    if (bot.EntryCandleOpenTime is null)
                    {
                        database.SetBotFixedEntry(bot.Id, closedOpenTime, positionSide, null, null);
                        return;
                    }

                    var entryAt = bot.EntryCandleOpenTime.Value;
                    var heldClosed = BacktestEngine.CountClosedCandlesSince(rawBars, entryAt, closedOpenTime, tfSec);
                    if (heldClosed >= strategy.ExitCandles)
                    {
                        await liveExecutor.CloseFixedCandlePositionAsync(bot, strategy, positionSide, marketPrice, heldClosed, ct);
                        lastSignal[bot.Id] = "HOLD";
                    }

                    return;
                }

                // Flat on the exchange but an entry still stored means the position ended
                // elsewhere, so the entry is cleared and the signal reset to "HOLD" before any new
                // entry is considered.
                if (bot.EntryCandleOpenTime is not null || !string.IsNullOrWhiteSpace(bot.EntrySide))
                {
                    database.ClearBotFixedEntry(bot.Id);
                    lastSignal[bot.Id] = "HOLD";
                    database.SetBotLastSignal(bot.Id, "HOLD");
                }

                if (signal.Signal is "BUY" or "SELL")
                {
                    await liveExecutor.ExecuteAsync(bot, strategy, signal.Signal, price, closes, ct, closedOpenTime);
                    lastSignal[bot.Id] = signal.Signal;
                    database.SetBotLastSignal(bot.Id, signal.Signal);
                }
                else
                {
                    lastSignal[bot.Id] = signal.Signal;
                    database.SetBotLastSignal(bot.Id, signal.Signal);
                }
            }
            catch
            {
                // Any failure in the live path hands the candle back and rethrows.
                hub.RestoreConsumedClose(bot.Sandbox, bot.Symbol, bot.Timeframe, bot.Id, previousConsumed);
                throw;
            }

            return;
        }

        // Paper fixed-candle lifecycle
        if (bot.EntrySide is "LONG" or "SHORT")
        {
            if (bot.EntryCandleOpenTime is not null)
            {
                var entryAt = bot.EntryCandleOpenTime.Value;
                var flipClose =
                    (signal.Signal == "BUY" && bot.EntrySide == "SHORT")
                    || (signal.Signal == "SELL" && bot.EntrySide == "LONG");

                if (flipClose)
                {
                    ClosePaperFixedPosition(bot, strategy, marketPrice, "close", signal.Signal, $"Opposite {signal.Signal} flip");
                }
                else
                {
                    var heldClosed = BacktestEngine.CountClosedCandlesSince(rawBars, entryAt, closedOpenTime, tfSec);
                    if (heldClosed >= strategy.ExitCandles)
                    {
                        ClosePaperFixedPosition(
                            bot,
                            strategy,
                            marketPrice,
                            "candle_exit",
                            "EXIT",
                            $"Fixed-candle exit after {heldClosed} candle(s) (no TP/SL)");
                        lastSignal[bot.Id] = "HOLD";
                        database.SetBotLastSignal(bot.Id, "HOLD");
                    }

                    return;
                }
            }
        }

        if (signal.Signal is "BUY" or "SELL")
        {
            ExecutePaper(bot, strategy, signal.Signal, price, closes, closedOpenTime);
            lastSignal[bot.Id] = signal.Signal;
            database.SetBotLastSignal(bot.Id, signal.Signal);
        }
        else
        {
            lastSignal[bot.Id] = signal.Signal;
            database.SetBotLastSignal(bot.Id, signal.Signal);
        }
    }

    /// <summary>
    /// PnL uses the stored entry, falling back to the exit price for the entry (about zero PnL), to
    /// OrderQuoteAmount for the notional and to LONG for the side. It is rounded to 4 decimals, so
    /// a result of 1.5 is shown as "+1.5000" and -2 as "-2.0000". The stored entry is cleared
    /// before the event is recorded.
    /// </summary>
    private void ClosePaperFixedPosition(
        BotRecord bot,
        StrategyRecord strategy,
        double exitPrice,
        string status,
        string side,
        string reason)
    {
        var positionSide = bot.EntrySide ?? "LONG";
        var entry = bot.EntryPrice ?? exitPrice;
        var notional = bot.EntryNotional ?? bot.OrderQuoteAmount;
        var pnl = Math.Round(
            BacktestEngine.ClosePnl(positionSide, entry, exitPrice, notional, bot.Leverage),
            4);

        database.ClearBotFixedEntry(bot.Id);
        var pnlSign = pnl >= 0 ? "+" : string.Empty;
        var message = $"Paper {reason} @ {exitPrice:F2} (entry {entry:F2}) — PnL {pnlSign}{pnl:F4} USDT.";
        RecordPaperEvent(
            bot,
            strategy,
            side,
            positionSide,
            notional,
            status,
            pnl,
            exitPrice,
            message);
    }

    /// <summary>
    /// Sizes a simulated order against a fixed 10,000 USDT balance. BUY maps to LONG and anything
    /// else to SHORT.
    /// </summary>
    private void ExecutePaper(BotRecord bot, StrategyRecord strategy, string signal, double price, IReadOnlyList<double> closes, DateTimeOffset? closedOpenTime = null)
    {
        const double paperBalance = 10_000d;
        state.UpdateAvailableBalance(bot.Id, paperBalance);
        var sizing = PositionSizer.Compute(signal, closes, paperBalance, bot.Leverage);
        var positionSide = signal == "BUY" ? "LONG" : "SHORT";

        var isFixedCandles = BacktestEngine.NormalizeExitMode(strategy.ExitMode) == "fixed_candles";
        var atrNote = "";
        double? previewClose = null;
        if (hub.TryGetRawBars(bot.Sandbox, bot.Symbol, bot.Timeframe, out var raw) && raw.Count > 0)
        {
            previewClose = raw[^1].Close;
        }

        // Fixed-candle mode stores the entry from the latest raw close (or price), the candle open
        // time (or now) and the notional; the timed exit later reads these.
        if (isFixedCandles)
        {
            var entryRef = previewClose ?? price;
            database.SetBotFixedEntry(
                bot.Id,
                closedOpenTime ?? DateTimeOffset.UtcNow,
                positionSide,
                entryRef,
                sizing.NotionalUsdt);
            atrNote = $" Fixed-candle exit after {strategy.ExitCandles} candle(s) (no TP/SL).";
        }
        else
        {
            // Otherwise the remark shows an ATR preview: a 14-period Wilder ATR over Heikin-Ashi
            // bars, which needs at least 20 raw bars, with the first TP and SL levels. Any failure
            // just leaves the note empty.
            try
            {
                if (raw.Count >= 20)
                {
                    var ha = HeikinAshiConverter.ToHaOhlc(raw);
                    var entryAtr = AtrCalculator.WilderAtr(ha, 14);
                    var tpPreview = AtrLadder.TpPrice(positionSide, price, entryAtr, 1);
                    var slPreview = AtrLadder.SlPrice(positionSide, price, entryAtr, 1, 0);
                    atrNote = $" ATR={entryAtr:F2} SL1={slPreview:0.00} TP1={tpPreview:0.00} (30% remaining). Ladder;";
                }
            }
            catch
            {
                // optional
            }
        }

        // The remark describes the price against the latest raw close and states that no exchange
        // order was placed.
        var markLabel = SignalCandleLog.Describe(price, previewClose);
        var remark =
            $"Paper MARKET @ {markLabel} — margin {sizing.MarginUsdt:N0} USDT ({sizing.SizePct:P0} of {paperBalance:N0}) @ {bot.Leverage}x, notional {sizing.NotionalUsdt:N0} USDT (SMA200={sizing.Sma200:0.00}).{atrNote} No exchange order.";
        RecordPaperEvent(
            bot,
            strategy,
            signal,
            positionSide,
            sizing.NotionalUsdt,
            "paper",
            pnl: null,
            price,
            remark,
            sizing.SizePct,
            sizing.Sma200,
            paperBalance);
    }

    /// <summary>
    /// Writes the paper event to the database as a PAPER-mode trade event and also appends it to
    /// the in-memory trade log with a UTC ISO-8601 timestamp. Size, SMA200 and balance go only to
    /// the in-memory log.
    /// </summary>
    private void RecordPaperEvent(
        BotRecord bot,
        StrategyRecord strategy,
        string side,
        string positionSide,
        double amount,
        string status,
        double? pnl,
        double price,
        string remark,
        double? sizePct = null,
        double? sma200 = null,
        double? availableBalance = null)
    {
        var logEntry = new TradeEventRecord
        {
            BotId = bot.Id,
            StrategyId = strategy.Id,
            Symbol = bot.Symbol,
            Side = side,
            Amount = amount,
            Mode = "PAPER",
            Status = status,
            PositionSide = positionSide,
            Pnl = pnl,
            Remark = remark,
        };
        database.InsertTradeEvent(logEntry);

        state.AddTrade(new TradeLogSnapshot(
            DateTime.UtcNow.ToString("O"),
            bot.Id,
            bot.Name,
            side,
            bot.Symbol,
            amount,
            sizePct,
            sma200,
            availableBalance,
            "PAPER",
            status,
            positionSide,
            pnl,
            remark,
            price));
    }

    /// <summary>
    /// Live trading needs both the bot's live flag and the owner's entitlement. Any entitlement
    /// lookup failure is treated as not allowed, so the bot runs on paper. It is evaluated again at
    /// each call, so the entitlement can change within a pass.
    /// </summary>
    private bool AllowsLive(BotRecord bot)
    {
        if (!bot.LiveTrading)
        {
            return false;
        }

        try
        {
            return entitlements.ForUser(bot.UserId, null).LiveTradingAllowed;
        }
        catch
        {
            return false;
        }
    }

}
