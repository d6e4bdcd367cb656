/*
 * Runs live futures trading for one bot at a time against the exchange client and records every
 * outcome. A BUY or SELL signal leads to one flow. It cancels any ladder or pending limit,
 * flattens an opposite position and sizes the new one from the available balance. It then places a
 * market order, waits for the fill, and either records a fixed-candle entry or places ATR ladder
 * step 1 (a take-profit and a stop-loss algo order). The polling methods re-read the exchange to
 * finish pending limits, move the ladder to its next step, trail the step-3 stop and rebuild a
 * lost ladder after a restart. Per-bot state is keyed by bot id and lives in the pending-entry
 * store, the ladder store, the runtime state and two in-memory collections. Log writes each event
 * both to the database and to the runtime trade feed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using TradingBot.Data;
using TradingBot.Exchange;
using TradingBot.Indicators;
using TradingBot.Models;
using TradingBot.Security;

namespace TradingBot.Trading
{
    /// <summary>
    /// All per-bot data is keyed by bot id, either in the injected stores or in the two collections
    /// below, so one instance serves many bots.
    /// </summary>
    public sealed class LiveTradeExecutor
    {
        private readonly BinanceFuturesClient exchangeClient;
        private readonly SecretProtector secretProtector;
        private readonly TradingDatabase database;
        private readonly BotRuntimeState runtimeState;
        private readonly PendingEntryStore pendingEntries;
        private readonly LadderStateStore ladderStates;
        private readonly MarketDataHub marketData;
        /// <summary>
        /// Earliest time at which TryReconcileOrphansAsync may query the exchange again for a bot.
        /// It is set to now plus 15 seconds before each reconcile pass and removed on session
        /// reset.
        /// </summary>
        private readonly Dictionary<long, System.DateTimeOffset> nextOrphanReconcile = new();
        /// <summary>
        /// Bots whose ladder TryReconcileOrphansAsync has already rebuilt for the current open
        /// position. While a bot is in this set, reconcile does not build another ladder. The bot
        /// leaves the set when the position is seen flat or the session is reset.
        /// </summary>
        private readonly HashSet<long> ladderRecovered = new();

        public LiveTradeExecutor(
            BinanceFuturesClient exchange,
            SecretProtector protector,
            TradingDatabase database,
            BotRuntimeState state,
            PendingEntryStore pending,
            LadderStateStore ladder,
            MarketDataHub hub)
        {
            this.exchangeClient = exchange;
            this.secretProtector = protector;
            this.database = database;
            runtimeState = state;
            pendingEntries = pending;
            ladderStates = ladder;
            marketData = hub;
        }

        /// <summary>
        /// Resets local bookkeeping only and makes no exchange calls. ResetBotAsync calls this
        /// first so local state is cleared even when exchange cleanup is skipped or fails.
        /// </summary>
        public void ResetSession(long botId)
        {
            pendingEntries.Clear(botId);
            ladderStates.Clear(botId);
            ladderRecovered.Remove(botId);
            nextOrphanReconcile.Remove(botId);
            // Dropping the unprotected flag means a new session does not start with the previous
            // session's warning.
            runtimeState.ClearUnprotected(botId);
            // The stored fixed-candle entry is cleared too, so a later fixed-candle exit check
            // finds no entry from the old session.
            database.ClearBotFixedEntry(botId);
        }

        /// <summary>Clears session state and closes any open position + pending work on exchange.</summary>
        public async Task ResetBotAsync(BotRecord bot, CancellationToken ct = default)
        {
            // Local state is reset and the last signal becomes HOLD before any check. A bot
            // without live trading or keys still gets a clean local state.
            ResetSession(bot.Id);
            database.SetBotLastSignal(bot.Id, "HOLD");

            // Bots that are not live or lack either encrypted key stop here, after the local
            // reset. They have nothing to clean on the exchange.
            if (!bot.LiveTrading || string.IsNullOrWhiteSpace(bot.ApiKeyEncrypted) ||
                string.IsNullOrWhiteSpace(bot.ApiSecretEncrypted))
            {
                return;
            }

            try
            {
                var apiKey = secretProtector.Unprotect(bot.ApiKeyEncrypted!);
                var apiSecret = secretProtector.Unprotect(bot.ApiSecretEncrypted!);
                var strategy = database.GetStrategyById(bot.StrategyId);
                // The strategy record is needed by every logging call in the cleanup helpers, so
                // exchange cleanup is skipped without it.
                if (strategy is null)
                {
                    return;
                }

                // The mark price is used only as the price written into the cleanup log entries.
                var price = await exchangeClient.GetMarkPriceAsync(bot.Symbol, bot.Sandbox, ct);
                // Order matters here. Ladder legs go first, then the pending limit, then every
                // other algo and open order. Only after that is the position closed, so no resting
                // order can reopen a position after the close.
                await CancelLadderIfAnyAsync(bot, strategy, apiKey, apiSecret, price, ct);
                await CancelPendingIfAnyAsync(bot, strategy, apiKey, apiSecret, price, ct);
                await CleanupOrphanExchangeOrdersAsync(bot, strategy, apiKey, apiSecret, price, null, cancelOpenLimits: true, ct, "reset");

                // The close is a single ClosePositionAsync attempt without waiting for FLAT,
                // unlike the retrying flatten used before an entry.
                var side = await exchangeClient.GetPositionSideAsync(apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);
                if (side != "FLAT")
                {
                    await exchangeClient.ClosePositionAsync(apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);
                }
            }
            catch (Exception ex)
            {
                // Exchange failures are printed and swallowed, so a reset never fails because of
                // the exchange part.
                Console.WriteLine($"Reset bot {bot.Id}: {ex.Message}");
            }
        }

        /// <summary>
        /// Produces a short identifier from an API key without returning the key itself. SHA-256 of
        /// the UTF-8 bytes gives 64 hex characters. The first 16 of them (8 bytes) are kept and
        /// lower-cased. The same key always gives the same result.
        /// </summary>
        public static string Fingerprint(string apiKey)
        {
            var hash = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(apiKey));
            return Convert.ToHexString(hash)[..16].ToLowerInvariant();
        }

        /// <summary>
        /// Overload without a signal-candle open time. A fixed-candle entry placed through it is
        /// stamped with the current UTC time instead.
        /// </summary>
        public Task ExecuteAsync(
            BotRecord bot,
            StrategyRecord strategy,
            string signal,
            double price,
            IReadOnlyList<double> closes,
            CancellationToken ct)
        {
            return ExecuteAsync(bot, strategy, signal, price, closes, ct, null);
        }

        /// <summary>
        /// Opens the position a signal asks for. Missing keys, a failed flatten, a missing order id
        /// or any exchange error are logged as "error" and rethrown to the caller. A zero filled
        /// quantity is logged but not thrown.
        /// </summary>
        public async Task ExecuteAsync(
            BotRecord bot,
            StrategyRecord strategy,
            string signal,
            double price,
            IReadOnlyList<double> closes,
            CancellationToken ct,
            DateTimeOffset? signalCandleOpenTime)
        {
            // Every signal other than "BUY", including "SELL", maps to SHORT.
            var desired = signal == "BUY" ? "LONG" : "SHORT";
            // Fixed-candle strategies skip the ATR work and the ladder. They record the entry so
            // CloseFixedCandlePositionAsync can exit by candle count.
            var isFixedCandles = BacktestEngine.NormalizeExitMode(strategy.ExitMode) == "fixed_candles";
            // These are declared outside the try so the catch block can log whatever sizing data
            // was known when the failure happened. Values not yet computed stay 0 or null.
            double notional = 0;
            double? sizePct = null;
            double? sma200 = null;
            double? available = null;

            try
            {
                if (string.IsNullOrWhiteSpace(bot.ApiKeyEncrypted) || string.IsNullOrWhiteSpace(bot.ApiSecretEncrypted))
                {
                    throw new InvalidOperationException("Live trading requires API keys on this bot.");
                }

                var apiKey = secretProtector.Unprotect(bot.ApiKeyEncrypted!);
                var apiSecret = secretProtector.Unprotect(bot.ApiSecretEncrypted!);

                var current = await exchangeClient.GetPositionSideAsync(apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);
                // Already on the desired side: nothing is cancelled or placed, so an existing
                // ladder keeps protecting the position.
                if (current == desired)
                {
                    Log(bot, strategy, signal,
                        desired,
                        0,
                        "LIVE",
                        "skipped",
                        $"Signal {signal} but already {desired} — no new order. {SignalCandleLog.Describe(price, LastRawClose(bot))}.",
                        price);
                    return;
                }

                // The bot's own ladder legs and pending limit are removed before the position
                // changes. Otherwise a leftover TP, SL or limit could act on the new position.
                await CancelLadderIfAnyAsync(bot, strategy, apiKey, apiSecret, price, ct);
                await CancelPendingIfAnyAsync(bot, strategy, apiKey, apiSecret, price, ct);

                // An opposite position must be fully closed first. FlattenWithRetryAsync throws if
                // it is still open after two attempts, so the new side is never opened on top of
                // the old one.
                if (current != "FLAT")
                {
                    await FlattenWithRetryAsync(apiKey, apiSecret, bot,
                        "Could not flatten before flip entry — new side was not opened.", ct);

                    // The stored fixed entry is cleared only after the flatten has confirmed FLAT.
                    database.ClearBotFixedEntry(bot.Id);
                    // Open limits are cancelled as well. The two cleanup calls differ only in the
                    // reason written to the log.
                    await CleanupOrphanExchangeOrdersAsync(bot, strategy, apiKey, apiSecret, price, null, cancelOpenLimits: true, ct, "flatten_before_entry");
                }
                else
                {
                    await CleanupOrphanExchangeOrdersAsync(bot, strategy, apiKey, apiSecret, price, null, cancelOpenLimits: true, ct, "flat_before_entry");
                }

                // Leverage and margin mode are set before each entry so sizing and the order use
                // the bot's current settings.
                await exchangeClient.EnsureSetupAsync(
                    apiKey, apiSecret, bot.Symbol, bot.Leverage, bot.MarginMode, bot.Sandbox, ct);

                // The available USDT balance is published to the runtime state and fed to the
                // position sizer. A SHORT signal uses the same balance as a LONG.
                var availableUsdt = await exchangeClient.GetUsdtAvailableBalanceAsync(apiKey, apiSecret, bot.Sandbox, ct);
                available = availableUsdt;
                runtimeState.UpdateAvailableBalance(bot.Id, availableUsdt);

                // The sizer turns the signal, recent closes, balance and leverage into an order
                // notional. The size percent and SMA200 it also returns are used only for logging.
                var sizing = PositionSizer.Compute(signal, closes, availableUsdt, bot.Leverage);
                notional = sizing.NotionalUsdt;
                sizePct = sizing.SizePct;
                sma200 = sizing.Sma200;

                // ATR is taken before the order so it reflects the candles at signal time.
                // Fixed-candle entries use 0 because no ladder is placed.
                var signalAtr = isFixedCandles ? 0 : await ComputeSignalAtrAsync(bot, ct);

                var orderSide = desired == "LONG" ? "BUY" : "SELL";
                // The call returns the raw order response and a quantity. The quantity is logged
                // only if the position turns out to be zero.
                var (orderJson, qty) = await exchangeClient.PlaceMarketOrderAsync(
                    apiKey, apiSecret, bot.Symbol, orderSide, notional, bot.Sandbox, ct);

                string? orderId = null;
                // The using block disposes the response document as soon as the order id has been
                // read from it.
                using (orderJson)
                {
                    if (orderJson.RootElement.TryGetProperty("orderId", out var oidEl))
                    {
                        // JsonElement.ToString returns the raw text for a number, so a numeric id
                        // such as 12345 becomes "12345".
                        orderId = oidEl.ToString();
                    }
                }

                // Without an order id the fill cannot be polled. Throwing sends the failure to the
                // catch block, which logs it and rethrows.
                if (string.IsNullOrWhiteSpace(orderId))
                {
                    throw new InvalidOperationException("Market order response missing orderId.");
                }

                var orderInfo = await WaitForMarketFillAsync(
                    apiKey, apiSecret, bot.Symbol, orderId!, bot.Sandbox, ct);

                // Entry price falls back in steps. A fill with AvgPrice 0 uses the signal price.
                // If the position then reports an entry price above 0, that value replaces it.
                var entryPrice = orderInfo is { AvgPrice: > 0 } ? orderInfo.AvgPrice : price;

                try
                {
                    // The position's own entry price is preferred when available. A failed lookup
                    // keeps the fill or signal price rather than aborting an entry that has
                    // already filled.
                    var posEntry = await exchangeClient.GetPositionEntryPriceAsync(
                        apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);
                    if (posEntry > 0)
                    {
                        entryPrice = posEntry;
                    }
                }
                catch
                {
                    /* keep fill/mark */
                }

                // Short positions report a negative amount, so the absolute value is taken. For
                // example, -0.015 becomes a quantity of 0.015 for the ladder.
                var filledQty = Math.Abs(await exchangeClient.GetPositionAmountAsync(
                    apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct));

                // A placed order with no open position is logged and the method returns without
                // protection. No exception is raised for this case.
                if (filledQty <= 0)
                {
                    Log(bot, strategy, signal, desired, notional, "LIVE", "error",
                        $"Market {orderId} placed but position qty is 0.",
                        entryPrice,
                        sizePct: sizePct, sma200: sma200, available: available, qty: qty, orderId: orderId);
                    return;
                }

                if (isFixedCandles)
                {
                    // The entry is stamped with the signal candle's open time when one was given,
                    // otherwise with the current UTC time. The side, entry price and notional are
                    // stored with it for the later candle-count exit.
                    var openTime = signalCandleOpenTime ?? DateTimeOffset.UtcNow;
                    database.SetBotFixedEntry(
                        bot.Id,
                        openTime,
                        desired,
                        entryPrice,
                        notional);

                    var fixedClose = SignalCandleLog.Describe(price, LastRawClose(bot));
                    Log(bot, strategy, signal,
                        desired, notional, "LIVE", "filled",
                        $"Market filled (order {orderId}). {fixedClose}. Fixed-candle exit after {strategy.ExitCandles} candle(s) (no TP/SL).",
                        entryPrice,
                        sizePct: sizePct, sma200: sma200, available: available, qty: filledQty, orderId: orderId);
                    return;
                }

                // Non-fixed strategies get ladder step 1. It uses the actual filled quantity and
                // entry price, not the requested notional.
                await ProtectFilledAsync(
                    bot, strategy, apiKey, apiSecret, desired, signal,
                    entryPrice, filledQty, signalAtr, notional, sizePct, orderId!, price, LastRawClose(bot), ct);
            }
            catch (Exception ex)
            {
                // The error is logged at the signal price with whatever sizing values were
                // reached, then rethrown so the caller sees the failure.
                Log(bot, strategy, signal, desired, notional, "LIVE", "error",
                    Truncate(ex.Message),
                    price,
                    sizePct: sizePct, sma200: sma200, available: available);
                throw;
            }
        }

        /// <summary>
        /// Closes a fixed-candle position once it has been held long enough. Unlike the Try*
        /// polling methods, it throws when the keys are missing.
        /// </summary>
        public async Task CloseFixedCandlePositionAsync(
            BotRecord bot,
            StrategyRecord strategy,
            string currentSide,
            double referencePrice,
            int candlesHeld,
            CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(bot.ApiKeyEncrypted) || string.IsNullOrWhiteSpace(bot.ApiSecretEncrypted))
            {
                throw new InvalidOperationException("Live trading requires API keys on this bot.");
            }

            var apiKey = secretProtector.Unprotect(bot.ApiKeyEncrypted!);
            var apiSecret = secretProtector.Unprotect(bot.ApiSecretEncrypted!);

            var liveSide = await exchangeClient.GetPositionSideAsync(apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);
            // If the exchange already shows FLAT, only the local fixed entry and last signal are
            // reset. No order is sent.
            if (liveSide == "FLAT")
            {
                database.ClearBotFixedEntry(bot.Id);
                database.SetBotLastSignal(bot.Id, "HOLD");
                // The logged signal is the closing side: a LONG entry logs SELL and a SHORT logs
                // BUY.
                Log(bot, strategy, currentSide == "LONG" ? "SELL" : "BUY",
                    currentSide, 0, "LIVE", "position_flat",
                    "Fixed-candle exit skipped: position already flat on exchange.",
                    referencePrice);
                return;
            }

            // Resting algo and limit orders are cancelled before the close so none can reopen a
            // position afterwards.
            await CleanupOrphanExchangeOrdersAsync(bot, strategy, apiKey, apiSecret, referencePrice, null, cancelOpenLimits: true, ct, "fixed_candle_exit");
            // If this throws, the lines below do not run, so the stored fixed entry remains in
            // place.
            await FlattenWithRetryAsync(apiKey, apiSecret, bot,
                "Could not flatten position on fixed-candle exit.", ct);

            database.ClearBotFixedEntry(bot.Id);
            database.SetBotLastSignal(bot.Id, "HOLD");

            var orderSide = liveSide == "LONG"
                ? "SELL"
                : "BUY";

            Log(bot, strategy, orderSide,
                liveSide, bot.EntryNotional ?? 0, "LIVE", "candle_exit",
                $"Closed {liveSide} after {candlesHeld} candle(s) (fixed-candle exit, no TP/SL).",
                referencePrice);
        }

        /// <summary>
        /// Polls the bot's pending limit entry and turns a fill into a protected position. Missing
        /// pending data, missing keys or a failed status lookup make it return quietly, so the next
        /// call tries again.
        /// </summary>
        public async Task TryCompletePendingAsync(BotRecord bot, StrategyRecord strategy, CancellationToken ct)
        {
            if (!pendingEntries.TryGet(bot.Id, out var entry))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(bot.ApiKeyEncrypted) || string.IsNullOrWhiteSpace(bot.ApiSecretEncrypted))
            {
                return;
            }

            var apiKey = secretProtector.Unprotect(bot.ApiKeyEncrypted!);
            var apiSecret = secretProtector.Unprotect(bot.ApiSecretEncrypted!);

            string status;
            BinanceFuturesClient.OrderInfo? orderInfo;
            try
            {
                // A failed status lookup is printed and the pending entry is kept for the next
                // poll.
                orderInfo = await exchangeClient.GetOrderAsync(
                    apiKey, apiSecret, entry.Symbol, entry.OrderId, bot.Sandbox, ct);
                status = orderInfo.Status;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Pending order status bot {bot.Id}: {ex.Message}");
                return;
            }

            // Both spellings of cancelled are accepted. Any of these terminal statuses drops the
            // pending entry without touching the position.
            if (status.Equals("CANCELED", StringComparison.OrdinalIgnoreCase) ||
                status.Equals("CANCELLED", StringComparison.OrdinalIgnoreCase) ||
                status.Equals("EXPIRED", StringComparison.OrdinalIgnoreCase) ||
                status.Equals("REJECTED", StringComparison.OrdinalIgnoreCase))
            {
                pendingEntries.Clear(bot.Id);
                Log(bot, strategy, entry.Side, entry.DesiredPosition,
                    entry.Notional, "LIVE", "cancelled",
                    $"Pending limit {entry.OrderId} ended with status {status}.",
                    entry.LimitPrice,
                    sizePct: entry.SizePct, orderId: entry.OrderId);
                return;
            }

            var sideNow = await exchangeClient.GetPositionSideAsync(
                apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);

            // The order counts as filled if its status is FILLED or the position already sits on
            // the desired side. For example, status NEW with a LONG position for a LONG entry is
            // treated as filled.
            var filled = status.Equals("FILLED", StringComparison.OrdinalIgnoreCase) ||
                         sideNow == entry.DesiredPosition;

            if (!filled)
            {
                return;
            }

            // The pending entry is removed before protection is placed. Later polls therefore do
            // not repeat the protection, even when ladder placement fails.
            pendingEntries.TryRemove(bot.Id, out _);

            // Entry price priority: the order's average fill price, then the position's entry
            // price, then the limit price.
            var entryPrice = entry.LimitPrice;
            if (orderInfo is { AvgPrice: > 0 })
            {
                entryPrice = orderInfo.AvgPrice;
            }
            else
            {
                try
                {
                    var posEntry = await exchangeClient.GetPositionEntryPriceAsync(
                        apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);
                    if (posEntry > 0)
                    {
                        entryPrice = posEntry;
                    }
                }
                catch
                {
                    /* keep limit price */
                }
            }

            var filledQty = Math.Abs(await exchangeClient.GetPositionAmountAsync(
                apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct));

            // The pending entry is already gone at this point, so a zero position is logged once
            // and not retried.
            if (filledQty <= 0)
            {
                Log(bot, strategy, entry.Side, entry.DesiredPosition, entry.Notional, "LIVE", "error",
                    $"Limit {entry.OrderId} marked filled but position qty is 0.",
                    entryPrice,
                    sizePct: entry.SizePct, orderId: entry.OrderId);
                return;
            }

            // The ATR stored with the pending entry is reused. Only a value of 0 or less is
            // recomputed from Heikin-Ashi bars with a 14-period Wilder ATR.
            var signalAtr = entry.Atr;
            if (signalAtr <= 0)
            {
                IReadOnlyList<OhlcBar> bars;
                // Cached bars are used only if there are at least 20. Otherwise 80 closed bars are
                // fetched from the exchange.
                if (!marketData.TryGetRawBars(bot.Sandbox, bot.Symbol, bot.Timeframe, out bars) ||
                    bars.Count < 20)
                {
                    bars = await exchangeClient.GetClosedOhlcAsync(
                        bot.Symbol, bot.Timeframe, 80, bot.Sandbox, ct);
                }

                signalAtr = AtrCalculator.WilderAtr(HeikinAshiConverter.ToHaOhlc(bars), 14);
            }

            // The limit price goes into the signal-close slot that ProtectFilledAsync writes into
            // its log note.
            await ProtectFilledAsync(
                bot, strategy, apiKey, apiSecret, entry.DesiredPosition, entry.Side,
                entryPrice, filledQty, signalAtr, entry.Notional, entry.SizePct, entry.OrderId, entry.LimitPrice, LastRawClose(bot), ct);
        }

        /// <summary>
        /// Moves the ATR ladder forward after a leg has filled. When TP of step N fills, step N+1
        /// is placed for the remaining quantity. After TP3 only an SL3 runner remains. An SL fill
        /// or a flat position ends the ladder.
        /// </summary>
        public async Task TryAdvanceLadderAsync(BotRecord bot, StrategyRecord strategy, CancellationToken ct)
        {
            if (!ladderStates.TryGet(bot.Id, out var stateLadder))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(bot.ApiKeyEncrypted) || string.IsNullOrWhiteSpace(bot.ApiSecretEncrypted))
            {
                return;
            }

            var apiKey = secretProtector.Unprotect(bot.ApiKeyEncrypted!);
            var apiSecret = secretProtector.Unprotect(bot.ApiSecretEncrypted!);

            // The position is read before any leg status, so a position closed by other means ends
            // the ladder without leg lookups.
            var posAmt = await exchangeClient.GetPositionAmountAsync(apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);
            var posQty = Math.Abs(posAmt);

            // When flat, the known legs and any other algo orders are cancelled, open limits are
            // kept, and the ladder is dropped.
            if (posQty <= 0)
            {
                await CleanupLadderAndOrphansAsync(
                    bot, strategy, apiKey, apiSecret, stateLadder, stateLadder.Entry, ct, "position_flat");

                ladderStates.Clear(bot.Id);
                database.SetBotLastSignal(bot.Id, "HOLD");
                return;
            }

            // Algo orders other than the current TP and SL ids are cancelled first, so only this
            // step's legs can act on the position.
            await PruneExtraAlgoOrdersAsync(bot, strategy, apiKey, apiSecret, stateLadder, ct);

            var tpFilled = false;
            var slFilled = false;

            // A failed status lookup leaves the flag false. An unreadable leg is treated as not
            // filled and checked again on the next poll.
            if (!string.IsNullOrWhiteSpace(stateLadder.TpAlgoId))
            {
                try
                {
                    var tpStatus = await exchangeClient.GetAlgoOrderStatusAsync(
                        apiKey, apiSecret, stateLadder.TpAlgoId!, bot.Sandbox, ct);
                    tpFilled = BinanceFuturesClient.IsAlgoTerminalFilled(tpStatus);
                }
                catch
                {
                    /* ignore */
                }
            }

            if (!string.IsNullOrWhiteSpace(stateLadder.SlAlgoId))
            {
                try
                {
                    var slStatus = await exchangeClient.GetAlgoOrderStatusAsync(
                        apiKey, apiSecret, stateLadder.SlAlgoId!, bot.Sandbox, ct);
                    slFilled = BinanceFuturesClient.IsAlgoTerminalFilled(slStatus);
                }
                catch
                {
                    /* ignore */
                }
            }

            // The SL is checked first. If both legs report filled, the ladder ends as stopped, the
            // TP leg is cancelled and open limits are kept.
            if (slFilled)
            {
                await CancelAlgoLegsAsync(exchangeClient, apiKey, apiSecret, bot.Sandbox, ct, stateLadder.TpAlgoId);

                await CleanupOrphanExchangeOrdersAsync(
                    bot, strategy, apiKey, apiSecret, stateLadder.Entry, null, cancelOpenLimits: false, ct, "sl_filled");
                ladderStates.Clear(bot.Id);
                database.SetBotLastSignal(bot.Id, "HOLD");
                Log(bot, strategy,
                    stateLadder.Side == "LONG" ? "SELL" : "BUY",
                    stateLadder.Side,
                    0,
                    "LIVE",
                    "stopped",
                    $"ATR ladder SL filled at step {stateLadder.Step} (ATR={stateLadder.Atr:F2}).",
                    stateLadder.Entry,
                    orderId: stateLadder.SlAlgoId,
                    qty: posQty);
                return;
            }

            // Neither leg has filled, so the ladder state stays as it is.
            if (!tpFilled)
            {
                return;
            }

            // The current step's SL is cancelled before the next step is placed, because the next
            // step places its own SL for the remaining quantity.
            if (!string.IsNullOrWhiteSpace(stateLadder.SlAlgoId))
            {
                await CancelAlgoLegsAsync(exchangeClient, apiKey, apiSecret, bot.Sandbox, ct, stateLadder.SlAlgoId);
            }

            // The position is re-read after the TP fill. If that TP took the whole remainder, the
            // ladder is complete and nothing new is placed.
            posAmt = await exchangeClient.GetPositionAmountAsync(apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);
            posQty = Math.Abs(posAmt);
            if (posQty <= 0)
            {
                await CleanupOrphanExchangeOrdersAsync(
                    bot, strategy, apiKey, apiSecret, stateLadder.Entry, null, cancelOpenLimits: false, ct, "ladder_complete");

                ladderStates.Clear(bot.Id);
                database.SetBotLastSignal(bot.Id, "HOLD");
                Log(bot, strategy,
                    stateLadder.Side == "LONG" ? "SELL" : "BUY",
                    stateLadder.Side,
                    0,
                    "LIVE",
                    "ladder_done",
                    $"ATR ladder complete after TP step {stateLadder.Step} — flat.",
                    stateLadder.Entry,
                    orderId: stateLadder.TpAlgoId);
                return;
            }

            // TP3 filled — runner with SL only (no 4th limit), SL on exchange after fill step (retry if API hiccups)
            if (stateLadder.Step >= 3)
            {
                // The runner SL is placed for the whole remaining quantity with the current trail
                // steps, so an SL3 that has already trailed keeps its level. Throwing inside the
                // delegate makes a non-Ok result count as a failed attempt for the retry helper.
                BinanceFuturesClient.LadderPlaceResult? runner = null;
                try
                {
                    var runnerOk = await ProtectiveOrderHelper.TryPlaceWithRetriesAsync(
                        async ct2 =>
                        {
                            runner = await exchangeClient.PlaceSlOnlyAsync(
                                apiKey, apiSecret, bot.Symbol, stateLadder.Side, stateLadder.Entry,
                                stateLadder.Atr, 3, posQty, bot.Sandbox, ct2, stateLadder.TrailSteps);
                            if (runner is null || !runner.Ok)
                            {
                                throw new InvalidOperationException(runner?.Error ?? "SL3 runner failed.");
                            }
                        },
                        maxAttempts: 3,
                        ct);

                    // After three failed attempts the ladder is dropped and the bot is flagged
                    // unprotected. The open position is left without any exchange stop.
                    if (!runnerOk || runner is null || !runner.Ok)
                    {
                        ladderStates.Clear(bot.Id);
                        runtimeState.SetUnprotected(bot.Id, "UNPROTECTED: TP3 filled but SL3 runner failed.");
                        Log(bot, strategy,
                            stateLadder.Side == "LONG" ? "SELL" : "BUY",
                            stateLadder.Side, 0, "LIVE", "filled_unprotected",
                            "TP3 filled but could not place SL3 on remainder. " + Truncate(runner?.Error ?? ""),
                            stateLadder.Entry,
                            orderId: stateLadder.TpAlgoId,
                            qty: posQty);
                        return;
                    }

                    // With TpAlgoId null, later polls skip the TP check, so only the SL3 fill or
                    // flatness can end the ladder. TrailArmed is carried over unchanged.
                    ladderStates.Set(stateLadder with
                    {
                        Step = 3,
                        TpAlgoId = null,
                        SlAlgoId = runner.SlAlgoId
                    });

                    Log(bot, strategy,
                        stateLadder.Side == "LONG" ? "SELL" : "BUY",
                        stateLadder.Side, 0, "LIVE", "ladder_step",
                        $"TP3 filled — runner with SL3 only @ {runner.SlPrice:F2} (no further TP). Remain qty {posQty:F6}. Exit: flip / manual / SL3.",
                        stateLadder.Entry,
                        orderId: runner.SlAlgoId,
                        qty: posQty);
                }
                catch (Exception ex)
                {
                    ladderStates.Clear(bot.Id);
                    runtimeState.SetUnprotected(bot.Id, "UNPROTECTED: TP3 filled but SL3 runner failed.");
                    Log(bot, strategy,
                        stateLadder.Side == "LONG" ? "SELL" : "BUY",
                        stateLadder.Side, 0, "LIVE", "filled_unprotected",
                        "TP3 filled but SL3 runner failed. " + Truncate(ex.Message),
                        stateLadder.Entry,
                        orderId: stateLadder.TpAlgoId,
                        qty: posQty);
                }

                return;
            }

            // Example: the TP of step 1 has filled, so step 2 is placed. A step-2 TP fill leads to
            // step 3.
            var nextStep = stateLadder.Step + 1;
            BinanceFuturesClient.LadderPlaceResult? placed = null;
            try
            {
                var advanced = await ProtectiveOrderHelper.TryPlaceWithRetriesAsync(
                    async ct2 =>
                    {
                        // Each attempt places both legs of the next step for the quantity still
                        // open, using the entry price and ATR fixed when the ladder started.
                        placed = await exchangeClient.PlaceLadderStepAsync(
                            apiKey, apiSecret, bot.Symbol, stateLadder.Side, stateLadder.Entry, stateLadder.Atr,
                            nextStep, posQty, bot.Sandbox, ct2);
                        if (placed is null || !placed.Ok)
                        {
                            throw new InvalidOperationException(placed?.Error ?? "Ladder advance failed.");
                        }
                    },
                    maxAttempts: 3,
                    ct);

                // Failure to place the next step drops the ladder and flags the bot unprotected.
                // The previous SL was already cancelled above.
                if (!advanced || placed is null || !placed.Ok)
                {
                    ladderStates.Clear(bot.Id);
                    runtimeState.SetUnprotected(bot.Id, $"UNPROTECTED: ATR ladder step {nextStep} failed.");
                    Log(bot, strategy,
                        stateLadder.Side == "LONG" ? "SELL" : "BUY",
                        stateLadder.Side, 0, "LIVE", "filled_unprotected",
                        $"TP step {stateLadder.Step} filled but could not place step {nextStep}. {Truncate(placed?.Error ?? "")}",
                        stateLadder.Entry,
                        orderId: stateLadder.TpAlgoId,
                        qty: posQty);
                    return;
                }

                // When the new step is 3, SeedTrailIfNeeded arms trailing and records the latest
                // Heikin-Ashi bar as the starting point.
                ladderStates.Set(SeedTrailIfNeeded(bot, stateLadder with
                {
                    Step = nextStep,
                    TpAlgoId = placed.TpAlgoId,
                    SlAlgoId = placed.SlAlgoId
                }));

                // When TpSkipped is true only an SL leg was placed for this step, and the log text
                // says so.
                var tpDesc = placed.TpSkipped
                    ? $"TP{nextStep} skipped (min size); SL only @ {placed.SlPrice:F2}"
                    : $"TP{nextStep} @ {placed.TpPrice:F2} qty {placed.TpQty:F6}; SL{nextStep} @ {placed.SlPrice:F2}";

                Log(bot, strategy,
                    stateLadder.Side == "LONG" ? "SELL" : "BUY",
                    stateLadder.Side, 0, "LIVE", "ladder_step",
                    $"ATR ladder advanced to step {nextStep}. {tpDesc}. Remain qty {posQty:F6}.",
                    stateLadder.Entry,
                    orderId: placed.TpAlgoId,
                    qty: posQty);
            }
            catch (Exception ex)
            {
                // An exception during the advance is handled like a failed placement: the ladder
                // is dropped and the bot is flagged unprotected.
                ladderStates.Clear(bot.Id);
                runtimeState.SetUnprotected(bot.Id, $"UNPROTECTED: ATR ladder step {nextStep} failed.");
                Log(bot, strategy,
                    stateLadder.Side == "LONG" ? "SELL" : "BUY",
                    stateLadder.Side, 0, "LIVE", "filled_unprotected",
                    $"TP step {stateLadder.Step} filled but ladder advance failed. {Truncate(ex.Message)}",
                    stateLadder.Entry,
                    orderId: stateLadder.TpAlgoId,
                    qty: posQty);
            }
        }

        /// <summary>
        /// Tightens the step-3 stop as new Heikin-Ashi bars close. It runs only while trailing is
        /// armed and uses cached bars only, never fetching from the exchange. It replaces the
        /// exchange SL only when the trail moved and the new price is tighter than the old one.
        /// </summary>
        public async Task TryTrailSl3Async(BotRecord bot, StrategyRecord strategy, CancellationToken ct)
        {
            if (!ladderStates.TryGet(bot.Id, out var stateLadder) || !stateLadder.TrailArmed)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(bot.ApiKeyEncrypted) || string.IsNullOrWhiteSpace(bot.ApiSecretEncrypted))
            {
                return;
            }

            IReadOnlyList<OhlcBar> bars;
            // Fewer than two cached bars means there is nothing to evaluate yet.
            if (!marketData.TryGetRawBars(bot.Sandbox, bot.Symbol, bot.Timeframe, out bars) || bars.Count < 2)
            {
                return;
            }

            var ha = HeikinAshiConverter.ToHaOhlc(bars);
            if (ha.Count == 0)
            {
                return;
            }

            // With no baseline bar yet, the latest bar becomes the baseline and nothing trails on
            // this call. This covers arming at a time when no cached bars were available.
            if (stateLadder.LastTrailBarOpen is null)
            {
                var last = ha[^1];
                ladderStates.Set(stateLadder with
                {
                    QualifyingHigh = last.High,
                    QualifyingLow = last.Low,
                    LastTrailBarOpen = last.OpenTime
                });
                return;
            }

            // Apply every closed HA bar since last evaluated open (not just ha[^1]) so trail steps are not skipped
            var trailSteps = stateLadder.TrailSteps;
            var qh = stateLadder.QualifyingHigh;
            var ql = stateLadder.QualifyingLow;
            var lastOpen = stateLadder.LastTrailBarOpen;
            var anyMove = false;
            // Every bar newer than the last one evaluated is applied in order. For example, if
            // bars 41 and 42 closed since bar 40 was evaluated, both are applied, so the trail
            // keeps up with each bar.
            foreach (var bar in ha)
            {
                if (lastOpen is not null && bar.OpenTime <= lastOpen.Value)
                {
                    continue;
                }

                // Each bar updates the trail step count and the qualifying high and low that the
                // next bar is compared against. Moved records whether this bar advanced the trail.
                var step = AtrLadder.EvaluateClosedHa(stateLadder.Side, bar, trailSteps, qh, ql);
                trailSteps = step.TrailSteps;
                qh = step.QualifyingHigh;
                ql = step.QualifyingLow;
                if (step.Moved)
                {
                    anyMove = true;
                }

                lastOpen = bar.OpenTime;
            }

            // No new bar was seen and nothing moved, so there is nothing to store.
            if (lastOpen == stateLadder.LastTrailBarOpen && !anyMove)
            {
                return;
            }

            // Both stop prices come from the same entry and ATR at step 3, differing only in trail
            // steps. The trail is applied only if the new price is tighter for the position's
            // side.
            var oldPrice = AtrLadder.SlPrice(
                stateLadder.Side, stateLadder.Entry, stateLadder.Atr, 3, stateLadder.TrailSteps);
            var newPrice = AtrLadder.SlPrice(
                stateLadder.Side, stateLadder.Entry, stateLadder.Atr, 3, trailSteps);
            var qualified = anyMove &&
                            AtrLadder.IsTighterStop(stateLadder.Side, oldPrice, newPrice);

            // If the trail did not qualify, the evaluated bars and counters are still saved
            // without any exchange call, so those bars are not evaluated again.
            if (!qualified)
            {
                ladderStates.Set(stateLadder with
                {
                    TrailSteps = trailSteps,
                    QualifyingHigh = qh,
                    QualifyingLow = ql,
                    LastTrailBarOpen = lastOpen
                });
                return;
            }

            var apiKey = secretProtector.Unprotect(bot.ApiKeyEncrypted);
            var apiSecret = secretProtector.Unprotect(bot.ApiSecretEncrypted);

            var posAmt = await exchangeClient.GetPositionAmountAsync(
                apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);
            var posQty = Math.Abs(posAmt);
            // With no position the method returns without saving. The next call evaluates the same
            // bars again.
            if (posQty <= 0)
            {
                return;
            }

            // The old SL is cancelled before the new one is placed. If the placement then fails,
            // the position has no SL3, which is why the failure paths flag the bot unprotected.
            var oldSlId = stateLadder.SlAlgoId;
            await CancelAlgoLegsAsync(exchangeClient, apiKey, apiSecret, bot.Sandbox, ct, oldSlId);

            BinanceFuturesClient.LadderPlaceResult? placed = null;
            try
            {
                var trailOk = await ProtectiveOrderHelper.TryPlaceWithRetriesAsync(
                    async ct2 =>
                    {
                        placed = await exchangeClient.PlaceSlOnlyAsync(
                            apiKey, apiSecret, bot.Symbol, stateLadder.Side, stateLadder.Entry, stateLadder.Atr,
                            3, posQty, bot.Sandbox, ct2, trailSteps);
                        if (placed is null || !placed.Ok)
                        {
                            throw new InvalidOperationException(placed?.Error ?? "SL3 trail replace failed.");
                        }
                    },
                    maxAttempts: 3,
                    ct);

                if (!trailOk || placed is null || !placed.Ok)
                {
                    // On failure the ladder state is left as it was, and the bot is flagged and
                    // logged as unprotected.
                    runtimeState.SetUnprotected(bot.Id, "UNPROTECTED: SL3 trail replace failed.");
                    Log(bot, strategy,
                        stateLadder.Side == "LONG" ? "SELL" : "BUY",
                        stateLadder.Side, 0, "LIVE", "filled_unprotected",
                        "SL3 trail tighten failed after cancel. " + Truncate(placed?.Error ?? ""),
                        stateLadder.Entry,
                        orderId: oldSlId,
                        qty: posQty);
                    return;
                }

                // On success the new SL id and the trail progress are stored together.
                ladderStates.Set(stateLadder with
                {
                    SlAlgoId = placed.SlAlgoId,
                    TrailSteps = trailSteps,
                    QualifyingHigh = qh,
                    QualifyingLow = ql,
                    LastTrailBarOpen = lastOpen
                });

                Log(bot, strategy,
                    stateLadder.Side == "LONG" ? "SELL" : "BUY",
                    stateLadder.Side, 0, "LIVE", "ladder_step",
                    $"SL3 trailed to {placed.SlPrice:F2} (trail step {trailSteps}, ATR={stateLadder.Atr:F2}).",
                    stateLadder.Entry,
                    orderId: placed.SlAlgoId,
                    qty: posQty);
            }
            catch (Exception ex)
            {
                runtimeState.SetUnprotected(bot.Id, "UNPROTECTED: SL3 trail replace failed.");
                Log(bot, strategy,
                    stateLadder.Side == "LONG" ? "SELL" : "BUY",
                    stateLadder.Side, 0, "LIVE", "filled_unprotected",
                    "SL3 trail replace failed. " + Truncate(ex.Message),
                    stateLadder.Entry,
                    orderId: oldSlId,
                    qty: posQty);
            }
        }

        /// <summary>
        /// Repairs exchange state for a bot that has no pending entry and no local ladder. It runs
        /// at most once per 15 seconds per bot. When the position is flat, stray orders are
        /// cancelled. For a fixed-candle bot, stray algo orders are cancelled. Otherwise a ladder
        /// is rebuilt once for an open position, for example after a restart.
        /// </summary>
        public async Task TryReconcileOrphansAsync(BotRecord bot, StrategyRecord strategy, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(bot.ApiKeyEncrypted) || string.IsNullOrWhiteSpace(bot.ApiSecretEncrypted))
            {
                return;
            }

            if (pendingEntries.TryGet(bot.Id, out _))
            {
                return;
            }

            if (ladderStates.TryGet(bot.Id, out _))
            {
                return;
            }

            if (nextOrphanReconcile.TryGetValue(bot.Id, out var nextAt) && DateTimeOffset.UtcNow < nextAt)
            {
                return;
            }

            // The next allowed time is set before any exchange call, so a pass that fails also
            // waits 15 seconds. For example, passes at 0 s and 10 s give one run, and the next run
            // happens at 15 s or later.
            nextOrphanReconcile[bot.Id] = DateTimeOffset.UtcNow.AddSeconds(15);

            var apiKey = secretProtector.Unprotect(bot.ApiKeyEncrypted);
            var apiSecret = secretProtector.Unprotect(bot.ApiSecretEncrypted);

            var isFixedCandles = BacktestEngine.NormalizeExitMode(strategy.ExitMode) == "fixed_candles";

            var positionSide = await exchangeClient.GetPositionSideAsync(
                apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);

            // The mark price is only for the cleanup log, and 0 is logged if it cannot be read.
            if (positionSide == "FLAT")
            {
                double markForReset;
                try
                {
                    markForReset = await exchangeClient.GetMarkPriceAsync(bot.Symbol, bot.Sandbox, ct);
                }
                catch
                {
                    markForReset = 0;
                }

                // Open limits are cancelled as well, because no pending entry exists for this bot
                // at this point.
                await CleanupOrphanExchangeOrdersAsync(
                    bot, strategy, apiKey, apiSecret, markForReset, null, cancelOpenLimits: true, ct, "reconcile_flat");

                // Both branches clear the recovery mark so the next open position can be
                // recovered. Fixed-candle bots with a stored entry also have that entry cleared.
                if (isFixedCandles && (bot.EntryCandleOpenTime is not null ||
                                       !string.IsNullOrWhiteSpace(bot.EntrySide)))
                {
                    database.ClearBotFixedEntry(bot.Id);
                    ladderRecovered.Remove(bot.Id);
                }
                else
                {
                    ladderRecovered.Remove(bot.Id);
                }

                return;
            }

            // The fixed-candle path returns before the ladder recovery below, so no ladder is
            // placed for these bots.
            if (isFixedCandles)
            {
                // Fixed-candle bots use plain market orders plus local exit logic.
                // Cancel any stray algo/protective orders (e.g. left over from a previous TP/SL run) but
                // never place a ladder.
                await exchangeClient.CancelAllOpenAlgoOrdersAsync(
                    apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);
                return;
            }

            // A ladder was already rebuilt for this position. If that ladder later ended without
            // the position going flat, no new one is built until the position is seen flat.
            if (ladderRecovered.Contains(bot.Id))
            {
                return;
            }

            var posAmt = await exchangeClient.GetPositionAmountAsync(
                apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);
            var posQty = Math.Abs(posAmt);
            if (posQty <= 0)
            {
                return;
            }

            // All existing algo orders are cancelled so the rebuilt step 1 is the only protection
            // on the position.
            await exchangeClient.CancelAllOpenAlgoOrdersAsync(
                apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);

            double entryPrice;
            try
            {
                // Falls back to the mark price when no entry price is reported. Any error aborts
                // the pass, and the throttle allows another attempt after 15 seconds.
                entryPrice = await exchangeClient.GetPositionEntryPriceAsync(
                    apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);
                if (entryPrice <= 0)
                {
                    entryPrice = await exchangeClient.GetMarkPriceAsync(bot.Symbol, bot.Sandbox, ct);
                }
            }
            catch
            {
                return;
            }

            IReadOnlyList<OhlcBar> bars;
            if (!marketData.TryGetRawBars(bot.Sandbox, bot.Symbol, bot.Timeframe, out bars) || bars.Count < 20)
            {
                try
                {
                    bars = await exchangeClient.GetClosedOhlcAsync(
                        bot.Symbol, bot.Timeframe, 80, bot.Sandbox, ct);
                }
                catch
                {
                    return;
                }
            }

            // ATR comes from the bars available now, not from the original signal candle.
            var atr = AtrCalculator.WilderAtr(HeikinAshiConverter.ToHaOhlc(bars), 14);

            BinanceFuturesClient.LadderPlaceResult? placed = null;
            try
            {
                // Recovery always starts at step 1 for the whole open quantity, whatever step the
                // lost ladder had reached.
                placed = await exchangeClient.PlaceLadderStepAsync(
                    apiKey, apiSecret, bot.Symbol, positionSide, entryPrice, atr, 1, posQty, bot.Sandbox, ct);
                // A non-Ok result returns without marking the bot recovered, so the next pass
                // after the throttle tries again.
                if (placed is null || !placed.Ok)
                {
                    return;
                }

                ladderStates.Set(new LadderState(
                    bot.Id,
                    bot.Symbol,
                    positionSide,
                    entryPrice,
                    atr,
                    1,
                    placed.TpAlgoId,
                    placed.SlAlgoId,
                    TrailArmed: false,
                    TrailSteps: 0,
                    QualifyingHigh: 0,
                    QualifyingLow: 0,
                    LastTrailBarOpen: null));

                // Marking the bot recovered stops later passes from rebuilding while this position
                // stays open.
                ladderRecovered.Add(bot.Id);
                Log(bot, strategy,
                    positionSide == "LONG" ? "BUY" : "SELL",
                    positionSide, 0, "LIVE", "ladder_step",
                    $"Recovered ATR ladder after restart (qty {posQty:F6}). SL1 @ {placed.SlPrice:F2}; TP1 @ {placed.TpPrice:F2}.",
                    entryPrice,
                    orderId: placed.TpAlgoId,
                    qty: posQty);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Ladder recovery bot {bot.Id}: {ex.Message}");
            }
        }

        /// <summary>
        /// Removes the local ladder first, then cancels its legs and any other algo orders while
        /// leaving open limits in place. It logs nothing when no ladder is stored.
        /// </summary>
        private async Task CancelLadderIfAnyAsync(
            BotRecord bot,
            StrategyRecord strategy,
            string apiKey,
            string apiSecret,
            double price,
            CancellationToken ct)
        {
            if (!ladderStates.TryRemove(bot.Id, out var stateLadder))
            {
                return;
            }

            await CleanupLadderAndOrphansAsync(bot, strategy, apiKey, apiSecret, stateLadder, price, ct, "flip");

            Log(bot, strategy, stateLadder.Side == "LONG" ? "SELL" : "BUY",
                stateLadder.Side, 0, "LIVE", "cancelled",
                $"Cancelled ATR ladder at step {stateLadder.Step} before flip.",
                price,
                orderId: stateLadder.TpAlgoId);
        }

        /// <summary>
        /// Cancels the bot's pending limit entry, if any, and always drops the local record at the
        /// end.
        /// </summary>
        private async Task CancelPendingIfAnyAsync(
            BotRecord bot,
            StrategyRecord strategy,
            string apiKey,
            string apiSecret,
            double price,
            CancellationToken ct)
        {
            if (!pendingEntries.TryGet(bot.Id, out var entry))
            {
                return;
            }

            // A pending entry for a different symbol than the bot's current one is dropped locally
            // without any exchange call.
            if (!string.Equals(entry.Symbol, bot.Symbol, StringComparison.OrdinalIgnoreCase))
            {
                pendingEntries.Clear(bot.Id);
                return;
            }

            try
            {
                // A failed cancel is still logged with status "cancelled", with the error text in
                // the remark. The record is cleared either way below.
                await exchangeClient.CancelOrderAsync(
                    apiKey, apiSecret, entry.Symbol, entry.OrderId, bot.Sandbox, ct);

                Log(bot, strategy, entry.Side, entry.DesiredPosition,
                    entry.Notional, "LIVE", "cancelled",
                    $"Cancelled pending limit {entry.OrderId} @ {entry.LimitPrice}.",
                    price,
                    sizePct: entry.SizePct, orderId: entry.OrderId);
            }
            catch (Exception ex)
            {
                Log(bot, strategy, entry.Side, entry.DesiredPosition,
                    entry.Notional, "LIVE", "cancelled",
                    $"Pending clear ({entry.OrderId}): {Truncate(ex.Message)}",
                    price,
                    sizePct: entry.SizePct, orderId: entry.OrderId);
            }

            pendingEntries.Clear(bot.Id);
        }

        /// <summary>
        /// Writes each event to two places. The database row holds the core fields only. The
        /// runtime trade feed also carries price, quantity, order id, size percent, SMA200 and
        /// available balance, for live display.
        /// </summary>
        private void Log(
            BotRecord bot,
            StrategyRecord strategy,
            string signal,
            string positionSide,
            double amount,
            string mode,
            string status,
            string remark,
            double price,
            double? sizePct = null,
            double? sma200 = null,
            double? available = null,
            double? qty = null,
            string? orderId = null)
        {
            database.InsertTradeEvent(new TradeEventRecord
            {
                BotId = bot.Id,
                StrategyId = strategy.Id,
                Symbol = bot.Symbol,
                Side = signal,
                Amount = amount,
                Mode = mode,
                Status = status,
                PositionSide = positionSide,
                Remark = remark
            });

            runtimeState.AddTrade(new
            {
                Timestamp = DateTime.UtcNow.ToString("O"),
                bot_id = bot.Id,
                BotName = bot.Name,
                Side = signal,
                Symbol = bot.Symbol,
                Amount = amount,
                SizePct = sizePct,
                Sma200 = sma200,
                AvailableBalance = available,
                Quantity = qty,
                OrderId = orderId,
                Mode = mode,
                Status = status,
                PositionSide = positionSide,
                Remark = remark,
                Price = price
            });
        }

        /// <summary>
        /// Messages longer than 500 characters are cut to their first 500 characters before
        /// logging.
        /// </summary>
        private static string Truncate(string message)
        {
            return message.Length <= 500 ? message : message[..500];
        }

        /// <summary>
        /// Collects the current step's TP and SL ids, skipping blank ones. The result holds 0 to 2
        /// ids, for example only the SL id once the TP3 runner is in place.
        /// </summary>
        private static IReadOnlyList<string> KeepLadderAlgoIds(LadderState stateLadder)
        {
            var keep = new List<string>(2);
            if (!string.IsNullOrWhiteSpace(stateLadder.TpAlgoId))
            {
                keep.Add(stateLadder.TpAlgoId!);
            }

            if (!string.IsNullOrWhiteSpace(stateLadder.SlAlgoId))
            {
                keep.Add(stateLadder.SlAlgoId!);
            }

            return keep;
        }

        /// <summary>Cancel the known ladder legs, then any other open algo orders — leaves open limit orders alone.</summary>
        private async Task CleanupLadderAndOrphansAsync(
            BotRecord bot,
            StrategyRecord strategy,
            string apiKey,
            string apiSecret,
            LadderState stateLadder,
            double price,
            CancellationToken ct,
            string reason)
        {
            // The known legs are cancelled by id first. The orphan pass then cancels other algo
            // orders with no keep list and leaves open limits in place.
            await CancelAlgoLegsAsync(
                exchangeClient, apiKey, apiSecret, bot.Sandbox, ct,
                stateLadder.TpAlgoId,
                stateLadder.SlAlgoId);

            await CleanupOrphanExchangeOrdersAsync(
                bot, strategy, apiKey, apiSecret,
                price, null, cancelOpenLimits: false, ct, reason);
        }

        /// <summary>
        /// Cancels every open algo order except the current ladder legs and logs the count. Errors
        /// are printed and swallowed so a failed prune never blocks the ladder poll.
        /// </summary>
        private async Task PruneExtraAlgoOrdersAsync(
            BotRecord bot,
            StrategyRecord strategy,
            string apiKey,
            string apiSecret,
            LadderState stateLadder,
            CancellationToken ct)
        {
            try
            {
                var canceled = await exchangeClient.CancelOpenAlgoOrdersExceptAsync(
                    apiKey, apiSecret, bot.Symbol, bot.Sandbox,
                    KeepLadderAlgoIds(stateLadder), ct);

                if (canceled > 0)
                {
                    Log(bot, strategy,
                        stateLadder.Side == "LONG" ? "SELL" : "BUY",
                        stateLadder.Side, 0, "LIVE", "cancelled",
                        $"Pruned {canceled} stale algo order(s) not in current ladder step {stateLadder.Step}.",
                        stateLadder.Entry,
                        orderId: stateLadder.TpAlgoId);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Prune algos bot {bot.Id}: {ex.Message}");
            }
        }

        /// <summary>Cancel algo orders other than the keep list. When cancelOpenLimits, also cancel all open orders.</summary>
        private async Task CleanupOrphanExchangeOrdersAsync(
            BotRecord bot,
            StrategyRecord strategy,
            string apiKey,
            string apiSecret,
            double price,
            IReadOnlyCollection<string>? keepAlgoIds,
            bool cancelOpenLimits,
            CancellationToken ct,
            string reason)
        {
            try
            {
                // Every call in this class passes null for keepAlgoIds.
                var algos = await exchangeClient.CancelOpenAlgoOrdersExceptAsync(
                    apiKey, apiSecret, bot.Symbol, bot.Sandbox, keepAlgoIds, ct);

                var limits = 0;
                if (cancelOpenLimits)
                {
                    limits = await exchangeClient.CancelAllOpenOrdersAsync(
                        apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);
                }

                // A log entry is written only when something was actually cancelled. It is
                // recorded with signal "—" and side FLAT.
                if (algos > 0 || limits > 0)
                {
                    Log(bot, strategy, "—", "FLAT", 0, "LIVE", "cancelled",
                        $"Cleanup ({reason}): cancelled {algos} algo + {limits} limit order(s) on {bot.Symbol}.",
                        price);
                }
            }
            catch (Exception ex)
            {
                // Failures are printed with the reason and not thrown, so cleanup never aborts the
                // caller's flow.
                Console.WriteLine($"Cleanup orders bot {bot.Id} ({reason}): {ex.Message}");
            }
        }

        /// <summary>
        /// Cancels each given algo id on its own and skips null or blank ids. A failed cancel is
        /// ignored and the loop moves on to the next id.
        /// </summary>
        private static async Task CancelAlgoLegsAsync(
            BinanceFuturesClient exchangeClient,
            string apiKey,
            string apiSecret,
            bool sandbox,
            CancellationToken ct,
            params string?[] algoIds)
        {
            foreach (var id in algoIds)
            {
                if (string.IsNullOrWhiteSpace(id))
                {
                    continue;
                }

                try
                {
                    await exchangeClient.CancelAlgoOrderAsync(apiKey, apiSecret, id!, sandbox, ct);
                }
                catch
                {
                    /* ignore */
                }
            }
        }

        /// <summary>
        /// Closes the position, waits up to 8 seconds for FLAT, then closes again and waits up to 5
        /// seconds more. If the position is still open, it throws with the failure prefix and the
        /// side that remains, for example "... Remaining: LONG.".
        /// </summary>
        private async Task FlattenWithRetryAsync(
            string apiKey,
            string apiSecret,
            BotRecord bot,
            string failurePrefix,
            CancellationToken ct)
        {
            await exchangeClient.ClosePositionAsync(apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);

            if (await WaitUntilFlatAsync(apiKey, apiSecret, bot, TimeSpan.FromSeconds(8), ct))
            {
                return;
            }

            await exchangeClient.ClosePositionAsync(apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);

            if (await WaitUntilFlatAsync(apiKey, apiSecret, bot, TimeSpan.FromSeconds(5), ct))
            {
                return;
            }

            var side = await exchangeClient.GetPositionSideAsync(
                apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);

            throw new InvalidOperationException(
                $"{failurePrefix} Remaining: {side}.");
        }

        /// <summary>
        /// Polls the position side every 200 ms until FLAT or the deadline, so an 8-second timeout
        /// gives about 40 checks. It returns false on timeout, and cancelling the token ends the
        /// wait with an exception.
        /// </summary>
        private async Task<bool> WaitUntilFlatAsync(
            string apiKey,
            string apiSecret,
            BotRecord bot,
            TimeSpan timeout,
            CancellationToken ct)
        {
            var deadline = DateTimeOffset.UtcNow + timeout;
            while (DateTimeOffset.UtcNow < deadline)
            {
                var side = await exchangeClient.GetPositionSideAsync(
                    apiKey, apiSecret, bot.Symbol, bot.Sandbox, ct);
                if (side == "FLAT")
                {
                    return true;
                }

                await Task.Delay(200, ct);
            }

            return false;
        }

        /// <summary>
        /// Polls the order up to 10 times, 200 ms apart, so the wait is about 2 seconds. It returns
        /// as soon as the status is FILLED or any quantity has executed. Otherwise it returns the
        /// last status read, which may show no fill.
        /// </summary>
        private async Task<BinanceFuturesClient.OrderInfo?> WaitForMarketFillAsync(
            string apiKey,
            string apiSecret,
            string symbol,
            string orderId,
            bool sandbox,
            CancellationToken ct)
        {
            BinanceFuturesClient.OrderInfo? last = null;
            for (var attempt = 0; attempt < 10; attempt++)
            {
                last = await exchangeClient.GetOrderAsync(
                    apiKey, apiSecret, symbol, orderId, sandbox, ct);

                if (last.Status.Equals("FILLED", StringComparison.OrdinalIgnoreCase) ||
                    last.ExecutedQty > 0)
                {
                    return last;
                }

                await Task.Delay(200, ct);
            }

            return last ?? new BinanceFuturesClient.OrderInfo("", 0, 0);
        }

        /// <summary>
        /// Places ladder step 1 for a filled entry, retrying up to three attempts. On success it
        /// stores a new ladder at step 1 with trailing off. On failure it flags the bot unprotected
        /// and logs the fill as unprotected. The open position is never closed or undone here.
        /// </summary>
        private async Task ProtectFilledAsync(
            BotRecord bot,
            StrategyRecord strategy,
            string apiKey,
            string apiSecret,
            string desiredPosition,
            string signalSide,
            double entryPrice,
            double filledQty,
            double atr,
            double notional,
            double? sizePct,
            string orderId,
            double signalHaClose,
            double? signalRawClose,
            CancellationToken ct)
        {
            var closeNote = SignalCandleLog.Describe(signalHaClose, signalRawClose);

            BinanceFuturesClient.LadderPlaceResult? placed = null;
            try
            {
                var ladderOk = await ProtectiveOrderHelper.TryPlaceWithRetriesAsync(
                    async ct2 =>
                    {
                        placed = await exchangeClient.PlaceLadderStepAsync(
                            apiKey, apiSecret, bot.Symbol, desiredPosition, entryPrice, atr, 1, filledQty,
                            bot.Sandbox, ct2);
                        if (placed is null || !placed.Ok)
                        {
                            throw new InvalidOperationException(placed?.Error ?? "Ladder step 1 failed.");
                        }
                    },
                    maxAttempts: 3,
                    ct);

                if (ladderOk && placed is not null && placed.Ok)
                {
                    ladderStates.Set(new LadderState(
                        bot.Id,
                        bot.Symbol,
                        desiredPosition,
                        entryPrice,
                        atr,
                        1,
                        placed.TpAlgoId,
                        placed.SlAlgoId,
                        TrailArmed: false,
                        TrailSteps: 0,
                        QualifyingHigh: 0,
                        QualifyingLow: 0,
                        LastTrailBarOpen: null));

                    var tpPart = placed.TpSkipped
                        ? $"TP1 skipped (min size); SL only"
                        : $"TP1 @ {placed.TpPrice:F2} qty {placed.TpQty:F6}";

                    Log(bot, strategy, signalSide, desiredPosition, notional, "LIVE", "filled",
                        $"Market filled (order {orderId}). {closeNote}. ATR ladder step 1: signal ATR={atr:F2}; SL1 @ {placed.SlPrice:F2}; {tpPart}.",
                        entryPrice,
                        sizePct: sizePct, orderId: orderId, qty: filledQty);
                    return;
                }

                runtimeState.SetUnprotected(bot.Id, $"UNPROTECTED: ATR ladder step 1 failed.");
                Log(bot, strategy, signalSide, desiredPosition, notional, "LIVE", "filled_unprotected",
                    $"Market filled (order {orderId}) but ladder failed. {closeNote}. {Truncate(placed?.Error ?? "")}",
                    entryPrice,
                    sizePct: sizePct, orderId: orderId, qty: filledQty);
            }
            catch (Exception ex)
            {
                runtimeState.SetUnprotected(bot.Id, $"UNPROTECTED: ATR ladder step 1 failed.");
                Log(bot, strategy, signalSide, desiredPosition, notional, "LIVE", "filled_unprotected",
                    $"Market filled (order {orderId}) but ladder failed. {closeNote}. {Truncate(ex.Message)}",
                    entryPrice,
                    sizePct: sizePct, orderId: orderId, qty: filledQty);
            }
        }
        /// <summary>
        /// Arms SL3 trailing once a ladder reaches step 3 and returns lower steps unchanged. The
        /// last Heikin-Ashi bar becomes the trailing baseline. Without bars it arms with zero trail
        /// steps and keeps the existing LastTrailBarOpen, which lets TryTrailSl3Async set the
        /// baseline itself if that value is null.
        /// </summary>
        private LadderState SeedTrailIfNeeded(BotRecord bot, LadderState stateLadder)
        {
            if (stateLadder.Step < 3)
            {
                return stateLadder;
            }

            if (!marketData.TryGetRawBars(bot.Sandbox, bot.Symbol, bot.Timeframe, out var bars) || bars.Count < 1)
            {
                return stateLadder with { TrailArmed = true, TrailSteps = 0 };
            }

            var ha = HeikinAshiConverter.ToHaOhlc(bars);
            if (ha.Count == 0)
            {
                return stateLadder with { TrailArmed = true, TrailSteps = 0 };
            }

            var last = ha[^1];
            return stateLadder with
            {
                TrailArmed = true,
                TrailSteps = 0,
                QualifyingHigh = last.High,
                QualifyingLow = last.Low,
                LastTrailBarOpen = last.OpenTime
            };
        }

        /// <summary>
        /// Returns the close of the newest cached raw bar, or null when the cache has no bars. It
        /// is used only in log notes.
        /// </summary>
        private double? LastRawClose(BotRecord bot)
        {
            if (marketData.TryGetRawBars(bot.Sandbox, bot.Symbol, bot.Timeframe, out var bars) && bars.Count > 0)
            {
                return bars[^1].Close;
            }

            return null;
        }

        /// <summary>
        /// Computes the signal ATR as a 14-period Wilder ATR over Heikin-Ashi bars. Cached bars are
        /// used only when there are at least 20, otherwise 80 closed bars are fetched. A fetch
        /// error propagates to ExecuteAsync before any order is placed.
        /// </summary>
        private async Task<double> ComputeSignalAtrAsync(BotRecord bot, CancellationToken ct)
        {
            IReadOnlyList<OhlcBar> bars;
            if (!marketData.TryGetRawBars(bot.Sandbox, bot.Symbol, bot.Timeframe, out bars) || bars.Count < 20)
            {
                bars = await exchangeClient.GetClosedOhlcAsync(
                    bot.Symbol, bot.Timeframe, 80, bot.Sandbox, ct);
            }

            var ha = HeikinAshiConverter.ToHaOhlc(bars);
            return AtrCalculator.WilderAtr(ha, 14);
        }
    }
}
