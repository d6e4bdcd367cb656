/*
 * Keeps one user-data websocket per API key for enabled live-trading bots whose owners are
 * entitled to trade live, and forwards order updates as fill events. A background loop polls the
 * bot list every five seconds. It starts a session for each new or finished key fingerprint and
 * cancels sessions whose key is no longer wanted. Each session obtains a listen key, connects,
 * refreshes the key every 30 minutes and reconnects with backoff after errors. Bots that share an
 * API key share one session, because sessions are keyed by fingerprint.
 */
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using TradingBot.Data;
using TradingBot.Exchange;
using TradingBot.Security;

namespace TradingBot.Trading;

public sealed class UserDataStreamManager : BackgroundService
{
    private readonly TradingDatabase database;
    private readonly BinanceFuturesClient exchange;
    private readonly SecretProtector protector;
    private readonly FillEventBus fills;
    private readonly TradingBot.Billing.EntitlementService entitlements;
    /// <summary>
    /// Holds the time each fingerprint's listen key was last created or refreshed, and the session
    /// loop reads it to decide when to refresh.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTimeOffset> lastKeepAlive = new();

    public UserDataStreamManager(
        TradingDatabase database,
        BinanceFuturesClient exchange,
        SecretProtector protector,
        FillEventBus fills,
        TradingBot.Billing.EntitlementService entitlements)
    {
        this.database = database;
        this.exchange = exchange;
        this.protector = protector;
        this.fills = fills;
        this.entitlements = entitlements;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Keyed by fingerprint; only this loop touches these dictionaries, so they need no locking.
        var sessions = new Dictionary<string, Task>(StringComparer.Ordinal);
        var sessionStops = new Dictionary<string, CancellationTokenSource>(StringComparer.Ordinal);

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                var desired = database.ListBots()
                    .Where(b => b.Enabled && b.LiveTrading && b.HasApiKeys)
                    .Where(b => { try { return entitlements.ForUser(b.UserId, null).LiveTradingAllowed; } catch { return false; } })
                    .ToList();

                var active = new HashSet<string>(StringComparer.Ordinal);

                foreach (var bot in desired)
                {
                    if (string.IsNullOrWhiteSpace(bot.ApiKeyEncrypted) || string.IsNullOrWhiteSpace(bot.ApiSecretEncrypted))
                    {
                        continue;
                    }

                    var apiKey = protector.Unprotect(bot.ApiKeyEncrypted);
                    var apiSecret = protector.Unprotect(bot.ApiSecretEncrypted);
                    var fingerprint = LiveTradeExecutor.Fingerprint(apiKey);
                    // The key is marked active before the start check, so a running session for it
                    // survives the cleanup pass below.
                    active.Add(fingerprint);

                    // A session is started when none exists or the previous task has finished for
                    // any reason.
                    if (!sessions.ContainsKey(fingerprint) || sessions[fingerprint].IsCompleted)
                    {
                        // When several bots share a key, the sandbox flag of the bot that triggers
                        // the start is used.
                        var sandbox = bot.Sandbox;
                        // The old stop source is disposed only here, after its session task has
                        // completed.
                        sessionStops.Remove(fingerprint, out var oldStop);
                        oldStop?.Dispose();
                        // Linking to stoppingToken lets host shutdown stop every session, while
                        // cancelling this source stops only one key.
                        var stop = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
                        sessionStops[fingerprint] = stop;
                        sessions[fingerprint] = Task.Run(
                            () => RunUserStreamAsync(fingerprint, apiKey, apiSecret, sandbox, stop.Token),
                            stop.Token);
                    }
                }

                foreach (var key in sessions.Keys.ToList())
                {
                    // Sessions for keys no longer wanted are cancelled and forgotten once
                    // finished.
                    if (!active.Contains(key))
                    {
                        // Cancel may repeat over several polls until the task completes, and only
                        // then are both entries removed and the source disposed.
                        sessionStops[key].Cancel();
                        if (sessions[key].IsCompleted)
                        {
                            sessions.Remove(key);
                            sessionStops.Remove(key, out var doneStop);
                            doneStop?.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error in a poll is logged, and the loop tries again after the delay.
                Console.WriteLine("User data manager: " + ex.Message);
            }

            // On shutdown this delay throws, which ends ExecuteAsync.
            await Task.Delay(5000, stoppingToken);
        }
    }

    private async Task RunUserStreamAsync(string fingerprint, string apiKey, string apiSecret, bool sandbox, CancellationToken ct)
    {
        // Reconnect backoff runs 1, 2, 4, 8, 16, then 30 seconds, and it resets to 1 after a
        // connection ends without error.
        var delay = TimeSpan.FromSeconds(1);

        while (!ct.IsCancellationRequested)
        {
            try
            {
                var listenKey = await exchange.CreateListenKeyAsync(apiKey, apiSecret, sandbox, ct);
                // Creating the key counts as a refresh, so the first keep-alive comes about 30
                // minutes later.
                lastKeepAlive[fingerprint] = DateTimeOffset.UtcNow;

                var url = BinanceFuturesClient.WsHost(sandbox) + "/ws/" + listenKey;
                using var ws = new ClientWebSocket();
                await ws.ConnectAsync(new Uri(url), ct);

                var buffer = new byte[65536];
                Task<WebSocketReceiveResult>? pending = null;

                while (ws.State == WebSocketState.Open && !ct.IsCancellationRequested)
                {
                    // A missing entry yields DateTimeOffset.MinValue, which forces an immediate
                    // refresh.
                    if (DateTimeOffset.UtcNow - lastKeepAlive.GetValueOrDefault(fingerprint) > TimeSpan.FromMinutes(30))
                    {
                        await exchange.KeepAliveListenKeyAsync(apiKey, apiSecret, sandbox, listenKey, ct);
                        lastKeepAlive[fingerprint] = DateTimeOffset.UtcNow;
                    }

                    // Receive is awaited for at most one minute at a time so the keep-alive check
                    // above still runs on a quiet stream; a pending receive carries over.
                    pending ??= ws.ReceiveAsync(new ArraySegment<byte>(buffer), ct);
                    if (await Task.WhenAny(pending, Task.Delay(TimeSpan.FromMinutes(1), ct)) != pending)
                    {
                        continue;
                    }

                    var result = await pending;
                    pending = null;
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        // A server close ends the inner loop, and the outer loop then requests a
                        // fresh listen key and reconnects.
                        break;
                    }

                    var json = Encoding.UTF8.GetString(buffer, 0, result.Count);
                    HandleUserEvent(fingerprint, json);
                }

                delay = TimeSpan.FromSeconds(1);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                break;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"User data stream {fingerprint}: {ex.Message}");
                // If cancellation arrives during this wait, the throw leaves the task, and the
                // manager then sees it as completed.
                await Task.Delay(delay, ct);
                delay = TimeSpan.FromSeconds(Math.Min(30, delay.TotalSeconds * 2));
            }
        }
    }

    private void HandleUserEvent(string fingerprint, string json)
    {
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            var eventType = root.TryGetProperty("e", out var e) ? e.GetString() : null;
            if (eventType != "ORDER_TRADE_UPDATE")
            {
                return;
            }

            // Order fields come from the nested "o" object when it is present, otherwise from the
            // root.
            var order = root.TryGetProperty("o", out var o) ? o : root;
            var symbol = order.TryGetProperty("s", out var s) ? s.GetString() ?? "" : "";
            var status = order.TryGetProperty("X", out var x) ? x.GetString() ?? "" : "";
            // ToString keeps the id's JSON text whether it is a number or a string.
            var orderId = order.TryGetProperty("i", out var i) ? i.ToString() : null;

            // Every order status is published, not only fills, and a missing symbol or status
            // becomes an empty string.
            fills.PublishFill(fingerprint, symbol, orderId, status);
        }
        catch
        {
            // Ignore malformed events.
        }
    }
}
