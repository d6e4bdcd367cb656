// Stand-in for the Binance USD-M futures REST API and its user-data WebSocket, serving the calls
// that the trading bot service makes (001_BackEnd/src/TradingBot/Exchange/BinanceFuturesClient.cs,
// Trading/UserDataStreamManager.cs). Prices come from its own deterministic series (a function of
// time), market orders fill at that mark and change its one account's position and balance,
// conditional (algo) orders trigger when the mark crosses them, and every fill is sent as an
// ORDER_TRADE_UPDATE to the account's user-data sockets. Signed calls are checked against the key
// pair it is started with (HMAC-SHA256 of the query, timestamp within recvWindow).
// Start: dotnet run --project stubs/BinanceFutures -- --urls http://127.0.0.1:5110 --ApiKey K --ApiSecret S
using System.Globalization;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace Stubs.BinanceFutures;

public sealed class BinanceFuturesStub : IAsyncDisposable
{
    private sealed class Position { public double Amount, Entry; public int Leverage = 20; public string MarginType = "CROSSED"; }
    private sealed record Algo(long AlgoId, string Symbol, string Side, string Type, double Trigger, bool ClosePosition, double Quantity)
    {
        public string Status { get; set; } = "NEW";
    }

    private readonly object gate = new();
    private readonly WebApplication app;
    private readonly string apiKey, apiSecret;
    private readonly Dictionary<string, Position> positions = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<long, Dictionary<string, object>> orders = [];
    private readonly List<Algo> algos = [];
    private readonly HashSet<string> listenKeys = [];
    private readonly List<WebSocket> sockets = [];
    private double wallet;
    private long nextId = 1000;

    public static async Task Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var c = builder.Configuration;
        await using var stub = new BinanceFuturesStub(builder, c["ApiKey"] ?? "stub-key", c["ApiSecret"] ?? "stub-secret",
            double.Parse(c["Balance"] ?? "10000", CultureInfo.InvariantCulture));
        await stub.app.StartAsync();
        Console.WriteLine($"Binance futures stand-in on {stub.Url} (WebSocket {stub.WsUrl})");
        await stub.app.WaitForShutdownAsync();
    }

    /// <summary>Starts the stand-in on a free loopback port.</summary>
    public static async Task<BinanceFuturesStub> StartAsync(string apiKey, string apiSecret, double balance = 10_000)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var stub = new BinanceFuturesStub(builder, apiKey, apiSecret, balance);
        await stub.app.StartAsync();
        return stub;
    }

    private BinanceFuturesStub(WebApplicationBuilder builder, string apiKey, string apiSecret, double balance)
    {
        this.apiKey = apiKey;
        this.apiSecret = apiSecret;
        wallet = balance;
        builder.Logging.ClearProviders();
        app = builder.Build();
        app.UseWebSockets();
        Map();
    }

    public string Url => app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
    public string WsUrl => "ws" + Url[4..];
    public int OpenStreams { get { lock (gate) return sockets.Count(s => s.State == WebSocketState.Open); } }
    public double PositionAmount(string symbol) { lock (gate) return positions.TryGetValue(symbol, out var p) ? p.Amount : 0; }
    public int FilledOrders { get { lock (gate) return orders.Count; } }

    public async ValueTask DisposeAsync() => await app.DisposeAsync();

    /// <summary>
    /// The series: a base price per symbol with a slow (83 min) and a fast (22 min) swing, so
    /// moving averages cross a few times an hour.
    /// </summary>
    public static double Price(string symbol, long unixMs)
    {
        var basePrice = symbol.StartsWith("BTC", StringComparison.OrdinalIgnoreCase) ? 50_000 : symbol.StartsWith("ETH", StringComparison.OrdinalIgnoreCase) ? 3_000 : 100;
        var t = unixMs / 1000.0;
        return Math.Round(basePrice * (1 + 0.01 * Math.Sin(2 * Math.PI * t / 5000) + 0.004 * Math.Sin(2 * Math.PI * t / 1300)), 2);
    }

    private static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    private static string S(double v) => v.ToString("0.########", CultureInfo.InvariantCulture);
    private static IResult Error(int status, int code, string msg) => Results.Json(new { code, msg }, statusCode: status);

    private static long IntervalMs(string? interval) => (interval ?? "1m") switch
    {
        "1m" => 60_000, "3m" => 180_000, "5m" => 300_000, "15m" => 900_000, "30m" => 1_800_000,
        "1h" => 3_600_000, "2h" => 7_200_000, "4h" => 14_400_000, "1d" => 86_400_000,
        _ => throw new ArgumentException("Invalid interval."),
    };

    private static object[] Kline(string symbol, long open, long step)
    {
        var close = Math.Min(open + step, Now);
        var samples = Enumerable.Range(0, 11).Select(i => Price(symbol, open + (close - open) * i / 10)).ToList();
        return [open, S(samples[0]), S(samples.Max()), S(samples.Min()), S(samples[^1]), "100", open + step - 1, "0", 100, "50", "0", "0"];
    }

    private void Map()
    {
        app.MapGet("/fapi/v1/time", () => Results.Ok(new { serverTime = Now }));

        app.MapGet("/fapi/v1/klines", (string symbol, string interval, long? startTime, long? endTime, int? limit) =>
        {
            var step = IntervalMs(interval);
            var count = Math.Clamp(limit ?? 500, 1, 1500);
            var last = Math.Min(endTime ?? Now, Now) / step * step;
            var first = startTime is { } s ? (s + step - 1) / step * step : last - (count - 1) * step;
            var bars = new List<object[]>();
            for (var open = first; open <= last && bars.Count < count; open += step)
                bars.Add(Kline(symbol, open, step));
            return Results.Ok(bars);
        });

        // Only one symbol is listed, with the same filters for any symbol. Binance lists all its
        // symbols, each with its own tick and lot sizes.
        app.MapGet("/fapi/v1/exchangeInfo", (string? symbol) => Results.Ok(new
        {
            serverTime = Now,
            symbols = new[] { symbol ?? "BTCUSDT" }.Select(s => new
            {
                symbol = s.ToUpperInvariant(), status = "TRADING",
                filters = new object[]
                {
                    new { filterType = "PRICE_FILTER", tickSize = "0.10" },
                    new { filterType = "LOT_SIZE", stepSize = "0.001", minQty = "0.001" },
                    new { filterType = "MIN_NOTIONAL", notional = "5" },
                },
            }),
        }));

        app.MapGet("/fapi/v1/premiumIndex", (string symbol) =>
            Results.Ok(new { symbol, markPrice = S(Price(symbol, Now)), time = Now }));

        app.MapPost("/fapi/v1/listenKey", (HttpRequest request) =>
        {
            if (request.Headers["X-MBX-APIKEY"] != apiKey) return Error(401, -2015, "Invalid API-key, IP, or permissions for action.");
            var key = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            lock (gate) listenKeys.Add(key);
            return Results.Ok(new { listenKey = key });
        });
        // Any listen key is extended here, while Binance rejects one that does not exist.
        app.MapPut("/fapi/v1/listenKey", (HttpRequest request) =>
            request.Headers["X-MBX-APIKEY"] == apiKey ? Results.Ok(new { }) : Error(401, -2015, "Invalid API-key, IP, or permissions for action."));

        app.Map("/ws/{listenKey}", async (string listenKey, HttpContext context) =>
        {
            bool known;
            lock (gate) known = listenKeys.Contains(listenKey);
            if (!context.WebSockets.IsWebSocketRequest || !known) return Results.BadRequest();
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            lock (gate) sockets.Add(socket);
            var buffer = new byte[1024];
            try
            {
                while (socket.State == WebSocketState.Open && (await socket.ReceiveAsync(buffer, context.RequestAborted)).MessageType != WebSocketMessageType.Close) { }
            }
            catch (Exception) { }
            lock (gate) sockets.Remove(socket);
            return Results.Empty;
        });

        Signed("GET", "/fapi/v2/balance", q =>
        {
            var (balance, available) = Balances();
            return Results.Ok(new[] { new { accountAlias = "stub", asset = "USDT", balance = S(balance), crossWalletBalance = S(balance), availableBalance = S(available), maxWithdrawAmount = S(available) } });
        });

        Signed("GET", "/fapi/v2/account", q =>
        {
            var (balance, available) = Balances();
            return Results.Ok(new { canTrade = true, canWithdraw = false, canDeposit = true, totalWalletBalance = S(wallet), totalMarginBalance = S(balance), availableBalance = S(available) });
        });

        Signed("GET", "/fapi/v2/positionRisk", q =>
        {
            var symbols = q.TryGetValue("symbol", out var s) ? [s] : positions.Keys.ToList();
            return Results.Ok(symbols.Select(sym =>
            {
                var p = Pos(sym);
                var mark = Price(sym, Now);
                return new { symbol = sym, positionAmt = S(p.Amount), entryPrice = S(p.Entry), markPrice = S(mark), unRealizedProfit = S(p.Amount * (mark - p.Entry)), leverage = p.Leverage.ToString(CultureInfo.InvariantCulture), marginType = p.MarginType.ToLowerInvariant(), positionSide = "BOTH" };
            }));
        });

        Signed("POST", "/fapi/v1/leverage", q =>
        {
            var p = Pos(q["symbol"]);
            // Any leverage is stored here, while Binance rejects values outside the symbol's
            // allowed range.
            p.Leverage = int.Parse(q["leverage"], CultureInfo.InvariantCulture);
            return Results.Ok(new { symbol = q["symbol"], leverage = p.Leverage, maxNotionalValue = "1000000" });
        });

        Signed("POST", "/fapi/v1/marginType", q =>
        {
            var p = Pos(q["symbol"]);
            if (string.Equals(p.MarginType, q["marginType"], StringComparison.OrdinalIgnoreCase)) return Error(400, -4046, "No need to change margin type.");
            if (p.Amount != 0) return Error(400, -4048, "Margin type cannot be changed if there exists position.");
            p.MarginType = q["marginType"].ToUpperInvariant();
            return Results.Ok(new { code = 200, msg = "success" });
        });

        Signed("POST", "/fapi/v1/order", q =>
        {
            // Only market orders are taken here; Binance also accepts limit and other order types.
            if (q.GetValueOrDefault("type") != "MARKET") return Error(400, -1116, "Invalid orderType.");
            var qty = double.Parse(q["quantity"], CultureInfo.InvariantCulture);
            var order = Fill(q["symbol"], q["side"], qty, q.GetValueOrDefault("reduceOnly") == "true", "MARKET");
            return order is null ? Error(400, -2022, "ReduceOnly Order is rejected.") : Results.Ok(order);
        });

        Signed("GET", "/fapi/v1/order", q =>
            orders.TryGetValue(long.Parse(q["orderId"], CultureInfo.InvariantCulture), out var o) ? Results.Ok(o) : Error(400, -2013, "Order does not exist."));

        // Market orders fill at once, so none is ever left open to list or cancel.
        Signed("GET", "/fapi/v1/openOrders", q => Results.Ok(Array.Empty<object>()));
        Signed("DELETE", "/fapi/v1/order", q => Error(400, -2011, "Unknown order sent."));

        Signed("POST", "/fapi/v1/algoOrder", q =>
        {
            var type = q.GetValueOrDefault("type") ?? "";
            if (type is not ("STOP_MARKET" or "TAKE_PROFIT_MARKET")) return Error(400, -1116, "Invalid orderType.");
            var closePosition = q.GetValueOrDefault("closePosition") == "true";
            var algo = new Algo(nextId++, q["symbol"].ToUpperInvariant(), q["side"], type,
                double.Parse(q["triggerPrice"], CultureInfo.InvariantCulture), closePosition,
                closePosition ? 0 : double.Parse(q["quantity"], CultureInfo.InvariantCulture));
            algos.Add(algo);
            return Results.Ok(AlgoJson(algo));
        });

        Signed("GET", "/fapi/v1/algoOrder", q =>
            algos.FirstOrDefault(a => a.AlgoId.ToString(CultureInfo.InvariantCulture) == q["algoId"]) is { } a ? Results.Ok(AlgoJson(a)) : Error(400, -2013, "Order does not exist."));

        Signed("DELETE", "/fapi/v1/algoOrder", q =>
        {
            var algo = algos.FirstOrDefault(a => a.AlgoId.ToString(CultureInfo.InvariantCulture) == q["algoId"] && a.Status == "NEW");
            if (algo is null) return Error(400, -2011, "Unknown order sent.");
            algo.Status = "CANCELED";
            return Results.Ok(AlgoJson(algo));
        });

        Signed("GET", "/fapi/v1/openAlgoOrders", q =>
            Results.Ok(algos.Where(a => a.Status == "NEW" && (!q.TryGetValue("symbol", out var s) || a.Symbol == s.ToUpperInvariant())).Select(AlgoJson)));
    }

    private static object AlgoJson(Algo a) => new
    {
        algoId = a.AlgoId, algoType = "CONDITIONAL", symbol = a.Symbol, side = a.Side, orderType = a.Type,
        triggerPrice = S(a.Trigger), quantity = S(a.Quantity), closePosition = a.ClosePosition, algoStatus = a.Status,
    };

    /// <summary>
    /// Maps a signed endpoint: the key header, the signature over the query and the timestamp are
    /// checked, due conditional orders are triggered, then the handler runs under the lock.
    /// </summary>
    private void Signed(string method, string path, Func<Dictionary<string, string>, IResult> handler)
    {
        app.MapMethods(path, [method], (HttpRequest request) =>
        {
            if (request.Headers["X-MBX-APIKEY"] != apiKey) return Error(401, -2015, "Invalid API-key, IP, or permissions for action.");
            // Only the query string is read, and the signature must be its last parameter. Binance
            // also takes parameters in a POST body.
            var query = request.QueryString.Value?.TrimStart('?') ?? "";
            var at = query.LastIndexOf("&signature=", StringComparison.Ordinal);
            if (at < 0) return Error(400, -1102, "Mandatory parameter 'signature' was not sent.");
            var expected = Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(apiSecret), Encoding.UTF8.GetBytes(query[..at]))).ToLowerInvariant();
            if (!string.Equals(expected, query[(at + 11)..], StringComparison.OrdinalIgnoreCase)) return Error(400, -1022, "Signature for this request is not valid.");
            var q = request.Query.ToDictionary(kv => kv.Key, kv => kv.Value.ToString());
            var window = long.TryParse(q.GetValueOrDefault("recvWindow"), out var w) ? w : 5000;
            // Any recvWindow is accepted here, and a timestamp may run ahead by a whole window.
            // Binance caps the window and allows only a small lead.
            if (!long.TryParse(q.GetValueOrDefault("timestamp"), out var ts) || Math.Abs(Now - ts) > window)
                return Error(400, -1021, "Timestamp for this request is outside of the recvWindow.");
            lock (gate)
            {
                // Conditional orders are checked only when a signed request arrives, against the
                // mark at that moment. Binance watches the price continuously, so a swing past the
                // trigger between two requests goes unseen here.
                TriggerAlgos();
                return handler(q);
            }
        });
    }

    private Position Pos(string symbol)
    {
        if (!positions.TryGetValue(symbol, out var p)) positions[symbol.ToUpperInvariant()] = p = new Position();
        return p;
    }

    private (double Balance, double Available) Balances()
    {
        double unrealized = 0, margin = 0;
        foreach (var (symbol, p) in positions)
        {
            unrealized += p.Amount * (Price(symbol, Now) - p.Entry);
            margin += Math.Abs(p.Amount) * p.Entry / p.Leverage;
        }
        return (wallet + unrealized, wallet + unrealized - margin);
    }

    private void TriggerAlgos()
    {
        foreach (var a in algos.Where(a => a.Status == "NEW").ToList())
        {
            var mark = Price(a.Symbol, Now);
            var due = (a.Type, a.Side) switch
            {
                ("STOP_MARKET", "SELL") or ("TAKE_PROFIT_MARKET", "BUY") => mark <= a.Trigger,
                _ => mark >= a.Trigger,
            };
            if (!due) continue;
            var qty = a.ClosePosition ? Math.Abs(Pos(a.Symbol).Amount) : a.Quantity;
            a.Status = qty > 0 && Fill(a.Symbol, a.Side, qty, true, a.Type) is not null ? "FINISHED" : "CANCELED";
        }
    }

    /// <summary>
    /// Fills at the mark: the closing part realises its profit into the wallet, the rest opens or
    /// adds at the mark (entry averaged). A reduce-only order never grows or flips a position.
    /// </summary>
    private Dictionary<string, object>? Fill(string symbol, string side, double qty, bool reduceOnly, string type)
    {
        // There is no margin or balance check, so every order fills here; Binance rejects an order
        // the account cannot cover.
        var p = Pos(symbol);
        var price = Price(symbol, Now);
        var signed = side == "BUY" ? qty : -qty;
        if (reduceOnly)
        {
            if (p.Amount == 0 || Math.Sign(signed) == Math.Sign(p.Amount)) return null;
            signed = Math.Sign(signed) * Math.Min(qty, Math.Abs(p.Amount));
        }

        double realized = 0;
        if (p.Amount != 0 && Math.Sign(signed) != Math.Sign(p.Amount))
        {
            var closing = Math.Min(Math.Abs(signed), Math.Abs(p.Amount));
            realized = closing * (price - p.Entry) * Math.Sign(p.Amount);
            wallet += realized;
        }

        var next = Math.Round(p.Amount + signed, 8);
        p.Entry = next == 0 ? 0
            : Math.Sign(next) != Math.Sign(p.Amount) ? price
            : Math.Abs(next) > Math.Abs(p.Amount) ? (p.Amount * p.Entry + signed * price) / next
            : p.Entry;
        p.Amount = next;

        var id = nextId++;
        var order = new Dictionary<string, object>
        {
            ["orderId"] = id, ["symbol"] = symbol, ["status"] = "FILLED", ["side"] = side, ["type"] = type,
            ["origQty"] = S(Math.Abs(signed)), ["executedQty"] = S(Math.Abs(signed)), ["avgPrice"] = S(price), ["price"] = "0",
            ["reduceOnly"] = reduceOnly, ["updateTime"] = Now,
        };
        orders[id] = order;
        var update = JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object>
        {
            ["e"] = "ORDER_TRADE_UPDATE", ["E"] = Now, ["T"] = Now, ["o"] = new Dictionary<string, object>
            {
                ["s"] = symbol, ["i"] = id, ["X"] = "FILLED", ["x"] = "TRADE",
                ["S"] = side, ["o"] = type, ["q"] = S(Math.Abs(signed)), ["ap"] = S(price), ["rp"] = S(realized),
            },
        });
        foreach (var socket in sockets.Where(s => s.State == WebSocketState.Open))
        {
            // A client that has just dropped its socket misses the update, as on the real stream.
            try { socket.SendAsync(update, WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult(); }
            catch (Exception) { }
        }
        return order;
    }
}
