/*
 * Talks to the Binance USD-M futures REST API for market data, symbol trading rules, account
 * setup, plain and conditional orders, position and balance queries, listen keys and a
 * key-permission check. Unsigned reads go through GetPublicJsonAsync. Keyed calls go through
 * SignedRequestAsync, which signs with HMAC and a timestamp from timeSync, or through
 * ApiKeyRequestAsync, which sends the key header only. All three send through SendWithRetryAsync,
 * which shares one RateLimiter and backs off on timeouts and throttling. Order helpers fetch the
 * symbol filters first, because quantities and prices are floored or rounded to their step and
 * tick before formatting, and filter and setup results are cached in concurrent dictionaries.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Net.Http;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using TradingBot.Indicators;

namespace TradingBot.Exchange;

/// <summary>
/// Caches, limiter and HttpClient all live in the instance, so a new instance starts with empty
/// caches and a fresh limiter.
/// </summary>
public sealed class BinanceFuturesClient
{
    /// <summary>
    /// One shared HttpClient with a 30-second timeout; a timed-out send surfaces as
    /// TaskCanceledException, which SendWithRetryAsync retries when the caller's token is not
    /// cancelled.
    /// </summary>
    private readonly HttpClient http = new() { Timeout = TimeSpan.FromSeconds(30) };
    /// <summary>
    /// Supplies the millisecond timestamp for every signed request and is asked to refresh when a
    /// reply contains -1021.
    /// </summary>
    private readonly BinanceTimeSync timeSync;
    /// <summary>
    /// Symbol filters keyed by "sandbox:symbol" with the time they were fetched;
    /// GetSymbolFiltersAsync reuses an entry for six hours.
    /// </summary>
    private readonly ConcurrentDictionary<string, (SymbolFilters Filters, DateTimeOffset At)> filterCache = new();
    /// <summary>
    /// Leverage and margin mode last applied per sandbox flag, API key and symbol; EnsureSetupAsync
    /// skips both POSTs when a matching entry is under an hour old.
    /// </summary>
    private readonly ConcurrentDictionary<string, (int Leverage, string MarginMode, DateTimeOffset At)> setupCache = new();
    /// <summary>
    /// Shared by every request, public and signed: SendWithRetryAsync waits on it before each send
    /// and reports used-weight headers and throttling bans to it.
    /// </summary>
    public FuturesRateLimiter RateLimiter { get; } = new(2400, 1800);

    /// <summary>
    /// timeSync gets this client back as an argument in RefreshAsync, so the two objects work as a
    /// pair.
    /// </summary>
    public BinanceFuturesClient(BinanceTimeSync timeSync) => this.timeSync = timeSync;

    // BINANCE_FUTURES_REST_URL / BINANCE_FUTURES_WS_URL, when set, replace both the testnet and
    // the live address (e.g. to point the service at a stand-in).
    private static string Host(bool sandbox) =>
        EnvFile.FirstNonEmpty(Environment.GetEnvironmentVariable("BINANCE_FUTURES_REST_URL"))?.TrimEnd('/')
        ?? (sandbox ? "https://testnet.binancefuture.com" : "https://fapi.binance.com");

    /// <summary>
    /// Same override rule as Host but read from BINANCE_FUTURES_WS_URL; a trailing slash is trimmed
    /// so callers can append paths that start with '/'.
    /// </summary>
    public static string WsHost(bool sandbox) =>
        EnvFile.FirstNonEmpty(Environment.GetEnvironmentVariable("BINANCE_FUTURES_WS_URL"))?.TrimEnd('/')
        ?? (sandbox ? "wss://stream.binancefuture.com" : "wss://fstream.binancefuture.com");

    /// <summary>
    /// Unsigned and needs no timestamp; returns serverTime exactly as Binance reports it, in Unix
    /// epoch milliseconds.
    /// </summary>
    public async Task<long> GetServerTimeAsync(bool sandbox, CancellationToken ct = default)
    {
        var url = Host(sandbox) + "/fapi/v1/time";
        using var document = await GetPublicJsonAsync(url, ct);
        return document.RootElement.GetProperty("serverTime").GetInt64();
    }

    /// <summary>
    /// The closes come from GetClosedKlinesAsync, so they are the converted KlineBar closes from
    /// HeikinAshiConverter, not raw exchange closes; GetClosedOhlcAsync gives the raw ones.
    /// </summary>
    public async Task<List<double>> GetClosesAsync(string symbol, string interval, int limit, bool sandbox, CancellationToken ct = default)
    {
        var bars = await GetClosedKlinesAsync(symbol, interval, limit, sandbox, ct);
        return bars.Select(b => b.Close).ToList();
    }

    public async Task<List<OhlcBar>> GetClosedOhlcAsync(string symbol, string interval, int limit, bool sandbox, CancellationToken ct = default)
    {
        // Asks for one bar more than limit, clamped to 10..1500: limit 100 requests 101, limit 3
        // requests 10, limit 2000 requests 1500, so no more than 1500 bars can come back whatever
        // limit says.
        var request = Math.Clamp(limit + 1, 10, 1500);
        var url = $"{Host(sandbox)}/fapi/v1/klines?symbol={symbol}&interval={interval}&limit={request}";
        using var document = await GetPublicJsonAsync(url, ct);
        var bars = document.RootElement.EnumerateArray().Select(ParseOhlc).ToList();
        // StripForming decides which bars remain; TakeLast then keeps only the newest limit of
        // them, so with limit 100 and 101 remaining bars the oldest is dropped.
        var closed = bars.StripForming();
        if (closed.Count > limit)
            closed = closed.TakeLast(limit).ToList();
        return closed;
    }

    /// <summary>
    /// Fetches raw bars through GetClosedOhlcAsync and hands them to HeikinAshiConverter.ToHaBars,
    /// so the same limit and clamping apply.
    /// </summary>
    public async Task<List<KlineBar>> GetClosedKlinesAsync(string symbol, string interval, int limit, bool sandbox, CancellationToken ct = default)
    {
        var bars = await GetClosedOhlcAsync(symbol, interval, limit, sandbox, ct);
        return HeikinAshiConverter.ToHaBars(bars);
    }

    /// <summary>
    /// Pages through klines from from to to in requests of up to 1500 bars, each page starting one
    /// millisecond after the previous page's last open time. Pages are appended in the order
    /// received, with no sorting or deduplication here, and only bars whose open time lies within
    /// both ends inclusive are returned.
    /// </summary>
    public async Task<List<OhlcBar>> GetHistoricalOhlcAsync(
        string symbol,
        string interval,
        DateTimeOffset from,
        DateTimeOffset to,
        bool sandbox,
        CancellationToken ct = default)
    {
        var results = new List<OhlcBar>();
        long start = from.ToUnixTimeMilliseconds();
        long end = to.ToUnixTimeMilliseconds();

        // Stops when a page is empty, when the next start would not move forward, or when a page
        // holds fewer than 1500 bars.
        while (start < end)
        {
            var url = $"{Host(sandbox)}/fapi/v1/klines?symbol={symbol}&interval={interval}&startTime={start}&endTime={end}&limit=1500";
            using var document = await GetPublicJsonAsync(url, ct);
            var batch = document.RootElement.EnumerateArray().ToList();
            if (batch.Count == 0)
                break;

            foreach (var candle in batch)
                results.Add(ParseOhlc(candle));

            // Element 0 of a kline is its open time in milliseconds; a last open time of 1000
            // makes the next page start at 1001, so that bar is not fetched twice.
            long last = batch[^1][0].GetInt64();
            long next = last + 1;
            if (next <= start)
                break;

            start = next;
            // A short page means nothing further was available up to endTime, so no extra request
            // is sent.
            if (batch.Count < 1500)
                break;

            // Between full pages the loop waits on the limiter and then 150 ms, on top of the
            // limiter wait SendWithRetryAsync does per request.
            await RateLimiter.WaitIfNeededAsync(ct);
            await Task.Delay(150, ct);
        }

        return results.Where(x => x.OpenTime >= from && x.OpenTime <= to).ToList();
    }

    /// <summary>
    /// Unlike GetClosesAsync these are raw exchange closes paired with open times, with no
    /// conversion.
    /// </summary>
    public async Task<List<(DateTimeOffset OpenTime, double Close)>> GetHistoricalClosesAsync(
        string symbol,
        string interval,
        DateTimeOffset from,
        DateTimeOffset to,
        bool sandbox,
        CancellationToken ct = default)
    {
        var bars = await GetHistoricalOhlcAsync(symbol, interval, from, to, sandbox, ct);
        return bars.Select(b => (b.OpenTime, b.Close)).ToList();
    }

    /// <summary>
    /// Element 0 is the open time, accepted as a JSON number or a numeric string; elements 1 to 4
    /// (open, high, low, close in the kline layout) go to OhlcBar in that order, and volume and
    /// later elements are ignored.
    /// </summary>
    private static OhlcBar ParseOhlc(JsonElement candle)
    {
        var openMs = candle[0].ValueKind == JsonValueKind.Number
            ? candle[0].GetInt64()
            : long.Parse(candle[0].GetString()!, CultureInfo.InvariantCulture);
        return new OhlcBar(
            DateTimeOffset.FromUnixTimeMilliseconds(openMs),
            ParseDouble(candle[1]),
            ParseDouble(candle[2]),
            ParseDouble(candle[3]),
            ParseDouble(candle[4]));
    }

    /// <summary>
    /// Returns cached filters fetched less than six hours ago; otherwise queries exchangeInfo for
    /// the symbol and overwrites the entry. Two concurrent misses both fetch, and the later write
    /// wins.
    /// </summary>
    public async Task<SymbolFilters> GetSymbolFiltersAsync(string symbol, bool sandbox, CancellationToken ct = default)
    {
        // The sandbox flag is in the key so testnet and live entries for one symbol never share a
        // cache slot.
        var key = $"{sandbox}:{symbol}";
        if (filterCache.TryGetValue(key, out var cached) && DateTimeOffset.UtcNow - cached.At < TimeSpan.FromHours(6))
            return cached.Filters;

        var url = Host(sandbox) + "/fapi/v1/exchangeInfo?symbol=" + symbol;
        using var document = await GetPublicJsonAsync(url, ct);
        var filters = ParseFilters(document, symbol);
        filterCache[key] = (filters, DateTimeOffset.UtcNow);
        return filters;
    }

    /// <summary>
    /// Applies leverage, then margin mode, unless the cache holds the same leverage and margin mode
    /// (compared case-insensitively) for this sandbox flag, API key and symbol, recorded under an
    /// hour ago.
    /// </summary>
    public async Task EnsureSetupAsync(
        string apiKey,
        string apiSecret,
        string symbol,
        int leverage,
        string marginMode,
        bool sandbox,
        CancellationToken ct = default)
    {
        var key = $"{sandbox}:{apiKey}:{symbol}";
        if (setupCache.TryGetValue(key, out var cached) &&
            cached.Leverage == leverage &&
            string.Equals(cached.MarginMode, marginMode, StringComparison.OrdinalIgnoreCase) &&
            DateTimeOffset.UtcNow - cached.At < TimeSpan.FromHours(1))
            return;

        // If SetLeverageAsync throws, the margin call is not made and the cache is not updated, so
        // the next call retries both.
        await SetLeverageAsync(apiKey, apiSecret, symbol, leverage, sandbox, ct);
        await SetMarginTypeAsync(apiKey, apiSecret, symbol, marginMode, sandbox, ct);
        // Written even when SetMarginTypeAsync swallowed a refusal, so for the next hour the cache
        // holds the requested mode, not necessarily the account's actual one.
        setupCache[key] = (leverage, marginMode, DateTimeOffset.UtcNow);
    }

    public async Task SetLeverageAsync(
        string apiKey,
        string apiSecret,
        string symbol,
        int leverage,
        bool sandbox,
        CancellationToken ct = default)
    {
        // Any non-success reply surfaces as HttpRequestException from SignedRequestAsync; the
        // returned JsonDocument is not kept.
        await SignedPostAsync(apiKey, apiSecret, sandbox, "/fapi/v1/leverage", new Dictionary<string, string>
        {
            ["symbol"] = symbol,
            ["leverage"] = leverage.ToString(CultureInfo.InvariantCulture),
        }, ct);
    }

    /// <summary>
    /// Any margin mode other than CROSSED, in any letter case, is sent as ISOLATED. The catch
    /// filter matches on the exception message, which SignedRequestAsync builds from the status
    /// code and the reply body, so the phrases and codes are searched in Binance's own error text.
    /// </summary>
    public async Task SetMarginTypeAsync(
        string apiKey,
        string apiSecret,
        string symbol,
        string marginMode,
        bool sandbox,
        CancellationToken ct = default)
    {
        try
        {
            await SignedPostAsync(apiKey, apiSecret, sandbox, "/fapi/v1/marginType", new Dictionary<string, string>
            {
                ["symbol"] = symbol,
                ["marginType"] = marginMode.Equals("CROSSED", StringComparison.OrdinalIgnoreCase) ? "CROSSED" : "ISOLATED",
            }, ct);
        }
        catch (HttpRequestException ex) when (
            ex.Message.Contains("No need to change margin type", StringComparison.OrdinalIgnoreCase) ||
            ex.Message.Contains("\"code\":-4046", StringComparison.Ordinal) ||
            ex.Message.Contains("\"code\":-4067", StringComparison.Ordinal) ||
            ex.Message.Contains("open orders", StringComparison.OrdinalIgnoreCase))
        {
            // Already in the requested mode, or Binance will not switch while
            // orders/position exist — keep using the current margin setting.
        }
    }

    /// <summary>
    /// Sizes a MARKET order from a quote amount: filters and mark price come first,
    /// OrderQuantity.FromNotional turns the amount into a base quantity, and that quantity is
    /// formatted to the step size. The caller owns and must dispose the returned JsonDocument, and
    /// the returned quantity is the one sent, not the executed amount.
    /// </summary>
    public async Task<(JsonDocument Response, double Quantity)> PlaceMarketOrderAsync(
        string apiKey,
        string apiSecret,
        string symbol,
        string side,
        double quoteAmount,
        bool sandbox,
        CancellationToken ct = default)
    {
        var filters = await GetSymbolFiltersAsync(symbol, sandbox, ct);
        // Sizing uses the mark price, not the fill price, so the filled notional can differ from
        // quoteAmount.
        var markPrice = await GetMarkPriceAsync(symbol, sandbox, ct);
        var quantity = OrderQuantity.FromNotional(quoteAmount, markPrice, filters);
        var response = await SignedPostAsync(apiKey, apiSecret, sandbox, "/fapi/v1/order", new Dictionary<string, string>
        {
            ["symbol"] = symbol,
            ["side"] = side,
            ["type"] = "MARKET",
            ["quantity"] = OrderQuantity.Format(quantity, filters.StepSize),
            ["newOrderRespType"] = "RESULT",
            ["recvWindow"] = "60000",
        }, ct);
        return (response, quantity);
    }

    /// <summary>
    /// The limit price is rounded to the tick size first and the quantity is sized from that
    /// rounded price, so the returned price and quantity are exactly what is sent. GTC keeps the
    /// order open until filled or cancelled.
    /// </summary>
    public async Task<(JsonDocument Response, double Quantity, double Price)> PlaceLimitOrderAsync(
        string apiKey,
        string apiSecret,
        string symbol,
        string side,
        double quoteAmount,
        double limitPrice,
        bool sandbox,
        CancellationToken ct = default)
    {
        var filters = await GetSymbolFiltersAsync(symbol, sandbox, ct);
        var price = OrderQuantity.RoundPrice(limitPrice, filters.TickSize);
        // A price that is zero or negative after rounding is rejected before any signed request is
        // sent.
        if (price <= 0)
            throw new InvalidOperationException("Invalid limit price.");

        var quantity = OrderQuantity.FromNotional(quoteAmount, price, filters);
        var response = await SignedPostAsync(apiKey, apiSecret, sandbox, "/fapi/v1/order", new Dictionary<string, string>
        {
            ["symbol"] = symbol,
            ["side"] = side,
            ["type"] = "LIMIT",
            ["timeInForce"] = "GTC",
            ["quantity"] = OrderQuantity.Format(quantity, filters.StepSize),
            ["price"] = OrderQuantity.Format(price, filters.TickSize),
            ["newOrderRespType"] = "RESULT",
            ["recvWindow"] = "60000",
        }, ct);
        return (response, quantity, price);
    }

    /// <summary>
    /// Deletes one regular order by id; the reply is disposed unread, so success only means a
    /// success status came back.
    /// </summary>
    public async Task CancelOrderAsync(
        string apiKey,
        string apiSecret,
        string symbol,
        string orderId,
        bool sandbox,
        CancellationToken ct = default)
    {
        using var _ = await SignedDeleteAsync(apiKey, apiSecret, sandbox, "/fapi/v1/order", new Dictionary<string, string>
        {
            ["symbol"] = symbol,
            ["orderId"] = orderId,
            ["recvWindow"] = "60000",
        }, ct);
    }

    /// <summary>
    /// Built by ListOpenOrdersAsync; absent text fields become empty strings and absent numbers
    /// become 0.
    /// </summary>
    public sealed record OpenOrderInfo(
        string OrderId,
        string Side,
        string Type,
        double Price,
        double OrigQty,
        string Status);

    /// <summary>
    /// Cancels an active Binance conditional algo order (TP/SL MARKET).
    /// </summary>
    public async Task CancelAlgoOrderAsync(
        string apiKey,
        string apiSecret,
        string algoId,
        bool sandbox,
        CancellationToken ct = default)
    {
        // Algo orders are cancelled by algoId alone, with no symbol parameter.
        using var _ = await SignedDeleteAsync(apiKey, apiSecret, sandbox, "/fapi/v1/algoOrder", new Dictionary<string, string>
        {
            ["algoId"] = algoId,
            ["recvWindow"] = "60000",
        }, ct);
    }

    /// <summary>
    /// Cancels open algo orders except the given algo ids. Does not change leverage — safe for ladder re-sync.
    /// </summary>
    public async Task<int> CancelOpenAlgoOrdersExceptAsync(
        string apiKey,
        string apiSecret,
        string symbol,
        bool sandbox,
        IReadOnlyCollection<string>? keepAlgoIds,
        CancellationToken ct = default)
    {
        // Blank ids are dropped and the rest compared ordinally; a null collection keeps nothing,
        // which is how CancelAllOpenAlgoOrdersAsync cancels every open algo order.
        var keep = new HashSet<string>(
            keepAlgoIds?.Where(id => !string.IsNullOrWhiteSpace(id)) ?? Array.Empty<string>(),
            StringComparer.Ordinal);

        using var doc = await SignedGetAsync(apiKey, apiSecret, sandbox, "/fapi/v1/openAlgoOrders", new Dictionary<string, string>
        {
            ["symbol"] = symbol,
            ["recvWindow"] = "60000",
        }, ct);

        int cancelled = 0;
        // An entry is skipped if it has no algoId, is in the keep set, or already has a status
        // that IsAlgoTerminalFilled or IsAlgoTerminalCanceled accepts; an unknown or missing
        // status counts as open and is cancelled.
        foreach (var item in doc.RootElement.EnumerateArray())
        {
            if (!item.TryGetProperty("algoId", out var idEl))
                continue;
            // ToString gives a string's content or a number's raw text, so numeric and string ids
            // both compare against the keep set as text.
            var algoId = idEl.ToString();
            if (keep.Contains(algoId))
                continue;

            var algoStatus = item.TryGetProperty("algoStatus", out var stEl) ? stEl.GetString() ?? "" : "";
            if (IsAlgoTerminalFilled(algoStatus) || IsAlgoTerminalCanceled(algoStatus))
                continue;

            // Cancels run one after another; a failed cancel is swallowed and not counted, so the
            // result is the number of successful cancels, not attempts.
            try
            {
                await CancelAlgoOrderAsync(apiKey, apiSecret, algoId, sandbox, ct);
                cancelled++;
            }
            catch
            {
                // Continue cancelling remaining algo orders.
            }
        }

        return cancelled;
    }

    /// <summary>
    /// Cancels every open algo order on the symbol (ladder OCO legs and any stray conditionals).
    /// </summary>
    public Task<int> CancelAllOpenAlgoOrdersAsync(
        string apiKey,
        string apiSecret,
        string symbol,
        bool sandbox,
        CancellationToken ct = default) =>
        CancelOpenAlgoOrdersExceptAsync(apiKey, apiSecret, symbol, sandbox, keepAlgoIds: null, ct);

    /// <summary>Cancels all open regular orders for the symbol.</summary>
    public async Task<int> CancelAllOpenOrdersAsync(
        string apiKey,
        string apiSecret,
        string symbol,
        bool sandbox,
        CancellationToken ct = default)
    {
        // Lists open orders and then cancels them one at a time; failures are skipped and the
        // count covers only successful cancels.
        var orders = await ListOpenOrdersAsync(apiKey, apiSecret, symbol, sandbox, ct);
        var cancelled = 0;
        foreach (var o in orders)
        {
            try
            {
                await CancelOrderAsync(apiKey, apiSecret, symbol, o.OrderId, sandbox, ct);
                cancelled++;
            }
            catch
            {
                // Continue cancelling remaining orders.
            }
        }

        return cancelled;
    }

    public async Task<List<OpenOrderInfo>> ListOpenOrdersAsync(
        string apiKey,
        string apiSecret,
        string symbol,
        bool sandbox,
        CancellationToken ct = default)
    {
        using var doc = await SignedGetAsync(apiKey, apiSecret, sandbox, "/fapi/v1/openOrders", new Dictionary<string, string>
        {
            ["symbol"] = symbol,
            ["recvWindow"] = "60000",
        }, ct);

        var list = new List<OpenOrderInfo>();
        // Entries without orderId are dropped; price and origQty may be numbers or numeric
        // strings, since both go through ParseDouble.
        foreach (var o in doc.RootElement.EnumerateArray())
        {
            if (!o.TryGetProperty("orderId", out var idEl))
                continue;
            var side = o.TryGetProperty("side", out var s) ? s.GetString() ?? "" : "";
            var type = o.TryGetProperty("type", out var t) ? t.GetString() ?? "" : "";
            var status = o.TryGetProperty("status", out var st) ? st.GetString() ?? "" : "";
            var price = o.TryGetProperty("price", out var pr) ? ParseDouble(pr) : 0;
            var orig = o.TryGetProperty("origQty", out var q) ? ParseDouble(q) : 0;
            list.Add(new OpenOrderInfo(idEl.ToString(), side, type, price, orig, status));
        }

        return list;
    }

    /// <summary>
    /// Status text only, taken from GetOrderAsync.
    /// </summary>
    public async Task<string> GetOrderStatusAsync(
        string apiKey,
        string apiSecret,
        string symbol,
        string orderId,
        bool sandbox,
        CancellationToken ct = default)
    {
        var order = await GetOrderAsync(apiKey, apiSecret, symbol, orderId, sandbox, ct);
        return order.Status;
    }

    /// <summary>
    /// Filled in by GetOrderAsync; AvgPrice and ExecutedQty are 0 when the reply omits them.
    /// </summary>
    public sealed record OrderInfo(
        string Status,
        double AvgPrice,
        double ExecutedQty);

    public async Task<OrderInfo> GetOrderAsync(
        string apiKey,
        string apiSecret,
        string symbol,
        string orderId,
        bool sandbox,
        CancellationToken ct = default)
    {
        using var doc = await SignedGetAsync(apiKey, apiSecret, sandbox, "/fapi/v1/order", new Dictionary<string, string>
        {
            ["symbol"] = symbol,
            ["orderId"] = orderId,
            ["recvWindow"] = "60000",
        }, ct);
        var root = doc.RootElement;
        // status is read with GetProperty, so a reply without it throws KeyNotFoundException,
        // while avgPrice and executedQty fall back to 0.
        var status = root.GetProperty("status").GetString() ?? "";
        var avgPrice = root.TryGetProperty("avgPrice", out var avgEl) ? ParseDouble(avgEl) : 0;
        var executedQty = root.TryGetProperty("executedQty", out var qtyEl) ? ParseDouble(qtyEl) : 0;
        return new OrderInfo(status, avgPrice, executedQty);
    }

    /// <summary>Weighted entry price from Binance position risk (valid when hasPosition).</summary>
    public async Task<double> GetPositionEntryPriceAsync(
        string apiKey,
        string apiSecret,
        string symbol,
        bool sandbox,
        CancellationToken ct = default)
    {
        using var doc = await SignedGetAsync(apiKey, apiSecret, sandbox, "/fapi/v2/positionRisk", new Dictionary<string, string>
        {
            ["symbol"] = symbol,
            ["recvWindow"] = "60000",
        }, ct);

        // The first entry for the symbol decides: an amount below 1e-12 in magnitude returns 0 at
        // once, and otherwise its entryPrice is returned if present. No matching entry also gives
        // 0, so 0 means flat or unknown.
        foreach (var item in doc.RootElement.EnumerateArray())
        {
            if (!string.Equals(item.GetProperty("symbol").GetString(), symbol, StringComparison.OrdinalIgnoreCase))
                continue;

            // positionAmt and entryPrice are expected as numeric strings; GetString on any other
            // JSON kind throws.
            var amt = double.Parse(item.GetProperty("positionAmt").GetString()!, CultureInfo.InvariantCulture);
            if (Math.Abs(amt) < 1e-12)
                return 0;

            if (item.TryGetProperty("entryPrice", out var entry))
                return double.Parse(entry.GetString()!, CultureInfo.InvariantCulture);
        }

        return 0;
    }

    /// <summary>Conditional algo order status (TAKE_PROFIT_MARKET / STOP_MARKET).</summary>
    public async Task<string> GetAlgoOrderStatusAsync(
        string apiKey,
        string apiSecret,
        string algoId,
        bool sandbox,
        CancellationToken ct = default)
    {
        using var doc = await SignedGetAsync(apiKey, apiSecret, sandbox, "/fapi/v1/algoOrder", new Dictionary<string, string>
        {
            ["algoId"] = algoId,
            ["recvWindow"] = "60000",
        }, ct);

        // Prefers algoStatus, then status, and returns an empty string when neither exists; the
        // two helpers below treat an empty string as neither filled nor cancelled.
        if (doc.RootElement.TryGetProperty("algoStatus", out var status))
            return status.GetString() ?? "";

        if (doc.RootElement.TryGetProperty("status", out var legacy))
            return legacy.GetString() ?? "";

        return "";
    }

    /// <summary>
    /// Case-insensitive; any other status, including an empty string, gives false.
    /// </summary>
    public static bool IsAlgoTerminalFilled(string status) =>
        status.Equals("FILLED", StringComparison.OrdinalIgnoreCase) ||
        status.Equals("TRIGGERED", StringComparison.OrdinalIgnoreCase) ||
        status.Equals("FINISHED", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Same rule for the cancel-like statuses; the two lists share no value, so no status counts as
    /// both filled and cancelled.
    /// </summary>
    public static bool IsAlgoTerminalCanceled(string status) =>
        status.Equals("CANCELED", StringComparison.OrdinalIgnoreCase) ||
        status.Equals("CANCELLED", StringComparison.OrdinalIgnoreCase) ||
        status.Equals("EXPIRED", StringComparison.OrdinalIgnoreCase) ||
        status.Equals("REJECTED", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Places close-position conditional orders for a stop and a take-profit at percentages from
    /// entryPrice. Any positionSide other than LONG, in any letter case, is handled as a short. The
    /// algo ids returned by the placements are discarded, so this call gives callers nothing to
    /// cancel them by.
    /// </summary>
    public async Task PlaceStopLossTakeProfitAsync(
        string apiKey,
        string apiSecret,
        string symbol,
        string positionSide,
        double entryPrice,
        double? stopLossPct,
        double? takeProfitPct,
        bool sandbox,
        CancellationToken ct = default)
    {
        var filters = await GetSymbolFiltersAsync(symbol, sandbox, ct);
        var closeSide = positionSide.Equals("LONG", StringComparison.OrdinalIgnoreCase) ? "SELL" : "BUY";

        // A null, zero or negative percentage skips that leg. A LONG entry at 100 with stopLossPct
        // 2 triggers at 98 and with takeProfitPct 5 at 105; a SHORT entry at 100 gives 102 and 95.
        // Both are then rounded to the tick size.
        if (stopLossPct is > 0)
        {
            var stopPrice = positionSide.Equals("LONG", StringComparison.OrdinalIgnoreCase)
                ? entryPrice * (1 - stopLossPct.Value / 100)
                : entryPrice * (1 + stopLossPct.Value / 100);
            stopPrice = OrderQuantity.RoundPrice(stopPrice, filters.TickSize);

            // closePosition true means no quantity or reduceOnly is sent for this leg.
            _ = await PlaceConditionalAlgoAsync(
                apiKey, apiSecret, sandbox,
                symbol: symbol,
                side: closeSide,
                type: "STOP_MARKET",
                quantity: null,
                triggerPrice: stopPrice,
                closePosition: true,
                filters: filters,
                ct);
        }

        // Placed after the stop; if the stop request throws, this leg is never attempted.
        if (takeProfitPct is > 0)
        {
            var takeProfitPrice = positionSide.Equals("LONG", StringComparison.OrdinalIgnoreCase)
                ? entryPrice * (1 + takeProfitPct.Value / 100)
                : entryPrice * (1 - takeProfitPct.Value / 100);
            takeProfitPrice = OrderQuantity.RoundPrice(takeProfitPrice, filters.TickSize);

            _ = await PlaceConditionalAlgoAsync(
                apiKey, apiSecret, sandbox,
                symbol: symbol,
                side: closeSide,
                type: "TAKE_PROFIT_MARKET",
                quantity: null,
                triggerPrice: takeProfitPrice,
                closePosition: true,
                filters: filters,
                ct);
        }
    }

    /// <summary>Signed position amount (+ long, − short).</summary>
    public async Task<double> GetPositionAmountAsync(
        string apiKey,
        string apiSecret,
        string symbol,
        bool sandbox,
        CancellationToken ct = default)
    {
        using var doc = await SignedGetAsync(apiKey, apiSecret, sandbox, "/fapi/v2/positionRisk", new Dictionary<string, string>
        {
            ["symbol"] = symbol,
            ["recvWindow"] = "60000",
        }, ct);

        // Returns positionAmt of the first entry for the symbol with its sign, or 0 when none
        // matches.
        foreach (var item in doc.RootElement.EnumerateArray())
        {
            if (!string.Equals(item.GetProperty("symbol").GetString(), symbol, StringComparison.OrdinalIgnoreCase))
                continue;
            return double.Parse(item.GetProperty("positionAmt").GetString()!, CultureInfo.InvariantCulture);
        }

        return 0;
    }

    /// <summary>
    /// Places one rung of a ladder: a partial reduce-only take-profit and a close-position stop,
    /// both conditional algo orders triggered on mark price. Prices come from AtrLadder for this
    /// step and trailSteps and are rounded to the tick size. Errors after the filters are fetched
    /// come back in LadderPlaceResult with Ok false instead of being thrown; a failure fetching the
    /// filters still throws.
    /// </summary>
    public async Task<LadderPlaceResult> PlaceLadderStepAsync(
        string apiKey,
        string apiSecret,
        string symbol,
        string positionSide,
        double entryPrice,
        double atr,
        int step,
        double positionQty,
        bool sandbox,
        CancellationToken ct = default,
        int trailSteps = 0)
    {
        var filters = await GetSymbolFiltersAsync(symbol, sandbox, ct);
        var isLong = positionSide.Equals("LONG", StringComparison.OrdinalIgnoreCase);
        var closeSide = isLong ? "SELL" : "BUY";
        var absQty = Math.Abs(positionQty);

        double tpPrice = OrderQuantity.RoundPrice(AtrLadder.TpPrice(positionSide, entryPrice, atr, step), filters.TickSize);
        double slPrice = OrderQuantity.RoundPrice(
            AtrLadder.SlPrice(positionSide, entryPrice, atr, step, trailSteps),
            filters.TickSize);

        // The take-profit size comes from AtrLadder.ReduceQty with 0.3; the stop's reported size
        // is the absolute position passed through FloorToStep with the step size.
        double tpQty = AtrLadder.ReduceQty(absQty, filters.StepSize, 0.3);
        double slQty = OrderQuantity.FloorToStep(absQty, filters.StepSize);

        string? tpAlgoId = null;
        string? slAlgoId = null;

        // The take-profit is skipped when its quantity is below MinQty or its notional at
        // entryPrice, not the current price, is below MinNotional.
        bool tpSkipped = tpQty < filters.MinQty ||
                         tpQty * entryPrice < filters.MinNotional;

        try
        {
            // Checked inside the try but before any order, so a position too small for the stop
            // places nothing and returns Ok false.
            if (slQty < filters.MinQty)
            {
                return new LadderPlaceResult(false, null, null, tpPrice, slPrice, 0, 0, tpSkipped, "Position qty below min for SL.");
            }

            if (!tpSkipped)
            {
                tpAlgoId = await PlaceConditionalAlgoAsync(
                    apiKey, apiSecret, sandbox,
                    symbol: symbol,
                    side: closeSide,
                    type: "TAKE_PROFIT_MARKET",
                    quantity: tpQty,
                    triggerPrice: tpPrice,
                    closePosition: false,
                    filters: filters,
                    ct);
            }
            else
            {
                // A skipped take-profit reports quantity 0 in the result.
                tpQty = 0;
            }

            // The stop goes second so that a failed stop can undo the take-profit just placed.
            try
            {
                slAlgoId = await PlaceConditionalAlgoAsync(
                    apiKey, apiSecret, sandbox,
                    symbol: symbol,
                    side: closeSide,
                    type: "STOP_MARKET",
                    quantity: null,
                    triggerPrice: slPrice,
                    closePosition: true,
                    filters: filters,
                    ct);
            }
            catch
            {
                // Rollback is best effort: a failed cancel is ignored and the stop's error is
                // rethrown to the outer catch.
                if (!string.IsNullOrWhiteSpace(tpAlgoId))
                {
                    try { await CancelAlgoOrderAsync(apiKey, apiSecret, tpAlgoId, sandbox, ct); }
                    catch { /* best effort rollback */ }
                }

                throw;
            }

            // SlQty is reported but not sent, since the stop uses closePosition.
            return new LadderPlaceResult(true, tpAlgoId, slAlgoId, tpPrice, slPrice, tpQty, slQty, tpSkipped, null);
        }
        catch (Exception ex)
        {
            // The error result still carries tpAlgoId even when the rollback cancelled that order,
            // so a non-null id here does not show the take-profit is live.
            return new LadderPlaceResult(false, tpAlgoId, slAlgoId, tpPrice, slPrice, tpQty, slQty, tpSkipped, ex.Message);
        }
    }

    /// <summary>Step 0: full-size SL only.</summary>
    public async Task<LadderPlaceResult> PlaceSlOnlyAsync(
        string apiKey,
        string apiSecret,
        string symbol,
        string positionSide,
        double entryPrice,
        double atr,
        int step,
        double positionQty,
        bool sandbox,
        CancellationToken ct = default,
        int trailSteps = 0)
    {
        // Stop-only variant with the same stop price and quantity rules as PlaceLadderStepAsync;
        // every result has TpSkipped true and zero take-profit price and quantity.
        var filters = await GetSymbolFiltersAsync(symbol, sandbox, ct);
        var isLong = positionSide.Equals("LONG", StringComparison.OrdinalIgnoreCase);
        var closeSide = isLong ? "SELL" : "BUY";
        var absQty = Math.Abs(positionQty);

        double slPrice = OrderQuantity.RoundPrice(
            AtrLadder.SlPrice(positionSide, entryPrice, atr, step, trailSteps),
            filters.TickSize);
        double slQty = OrderQuantity.FloorToStep(absQty, filters.StepSize);

        // A position too small for the stop returns before any request, with Ok false.
        if (slQty < filters.MinQty)
        {
            return new LadderPlaceResult(
                false, null, null, 0, slPrice, 0, 0,
                true, "Position qty below min for SL.");
        }

        try
        {
            var slAlgoId = await PlaceConditionalAlgoAsync(
                apiKey, apiSecret, sandbox,
                symbol: symbol,
                side: closeSide,
                type: "STOP_MARKET",
                quantity: null,
                triggerPrice: slPrice,
                closePosition: true,
                filters: filters,
                ct);

            return new LadderPlaceResult(true, null, slAlgoId, 0, slPrice, 0, slQty, true, null);
        }
        catch (Exception ex)
        {
            // On failure the stop id is null because the placement threw before returning one.
            return new LadderPlaceResult(false, null, null, 0, slPrice, 0, slQty, true, ex.Message);
        }
    }

    /// <summary>
    /// Outcome of a ladder placement: Ok true means every attempted order was accepted, TpSkipped
    /// true with TpQty 0 means no take-profit was sent, and Error holds the message when Ok is
    /// false.
    /// </summary>
    public sealed record LadderPlaceResult(
        bool Ok,
        string? TpAlgoId,
        string? SlAlgoId,
        double TpPrice,
        double SlPrice,
        double TpQty,
        double SlQty,
        bool TpSkipped,
        string? Error);

    /// <summary>
    /// Posts a CONDITIONAL algo order that triggers on mark price, with the trigger formatted to
    /// the tick size. Returns algoId if present, else orderId, else null; failures throw from
    /// SignedPostAsync, so a null id alone does not mean the request failed.
    /// </summary>
    private async Task<string?> PlaceConditionalAlgoAsync(
        string apiKey,
        string apiSecret,
        bool sandbox,
        string symbol,
        string side,
        string type,
        double? quantity,
        double triggerPrice,
        bool closePosition,
        SymbolFilters filters,
        CancellationToken ct)
    {
        var parameters = new Dictionary<string, string>
        {
            ["algoType"] = "CONDITIONAL",
            ["symbol"] = symbol,
            ["side"] = side,
            ["type"] = type,
            ["triggerPrice"] = OrderQuantity.Format(triggerPrice, filters.TickSize),
            ["workingType"] = "MARK_PRICE",
            ["recvWindow"] = "60000",
        };

        // With closePosition the quantity argument is ignored; without it a positive quantity is
        // required and is sent together with reduceOnly.
        if (closePosition)
        {
            parameters["closePosition"] = "true";
        }
        else
        {
            // `is not > 0` is also true for null, so a missing quantity throws here before any
            // request.
            if (quantity is not > 0)
                throw new InvalidOperationException("Conditional algo order requires quantity when closePosition is false.");
            parameters["quantity"] = OrderQuantity.Format(quantity.Value, filters.StepSize);
            parameters["reduceOnly"] = "true";
        }

        using var doc = await SignedPostAsync(apiKey, apiSecret, sandbox, "/fapi/v1/algoOrder", parameters, ct);
        if (doc.RootElement.TryGetProperty("algoId", out var algoId))
            return algoId.ToString();
        if (doc.RootElement.TryGetProperty("orderId", out var orderId))
            return orderId.ToString();
        return null;
    }

    /// <summary>
    /// Public mark-price lookup; markPrice must be a numeric string, parsed with the invariant
    /// culture.
    /// </summary>
    public async Task<double> GetMarkPriceAsync(string symbol, bool sandbox, CancellationToken ct = default)
    {
        var url = Host(sandbox) + "/fapi/v1/premiumIndex?symbol=" + symbol;
        using var document = await GetPublicJsonAsync(url, ct);
        return double.Parse(document.RootElement.GetProperty("markPrice").GetString()!, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns the first USDT entry's availableBalance, falling back to balance; an entry lacking
    /// both is passed over, and when no entry yields a value it throws InvalidOperationException
    /// rather than returning 0.
    /// </summary>
    public async Task<double> GetUsdtAvailableBalanceAsync(string apiKey, string apiSecret, bool sandbox, CancellationToken ct = default)
    {
        using var doc = await SignedGetAsync(apiKey, apiSecret, sandbox, "/fapi/v2/balance", new Dictionary<string, string>
        {
            ["recvWindow"] = "60000",
        }, ct);

        foreach (var item in doc.RootElement.EnumerateArray())
        {
            if (!string.Equals(item.GetProperty("asset").GetString(), "USDT", StringComparison.OrdinalIgnoreCase))
                continue;

            if (item.TryGetProperty("availableBalance", out var available))
                return ParseDouble(available);

            if (item.TryGetProperty("balance", out var balance))
                return ParseDouble(balance);
        }

        throw new InvalidOperationException("USDT balance not found on futures account.");
    }

    /// <summary>
    /// Returns LONG or SHORT from the sign of the first nonzero positionAmt for the symbol; entries
    /// at exactly zero are passed over, and FLAT comes back when none is nonzero.
    /// </summary>
    public async Task<string> GetPositionSideAsync(string apiKey, string apiSecret, string symbol, bool sandbox, CancellationToken ct = default)
    {
        using var doc = await SignedGetAsync(apiKey, apiSecret, sandbox, "/fapi/v2/positionRisk", new Dictionary<string, string>
        {
            ["symbol"] = symbol,
            ["recvWindow"] = "60000",
        }, ct);

        foreach (var item in doc.RootElement.EnumerateArray())
        {
            if (!string.Equals(item.GetProperty("symbol").GetString(), symbol, StringComparison.OrdinalIgnoreCase))
                continue;
            var amt = double.Parse(item.GetProperty("positionAmt").GetString()!, CultureInfo.InvariantCulture);
            if (amt > 0) return "LONG";
            if (amt < 0) return "SHORT";
        }

        return "FLAT";
    }

    /// <summary>
    /// Flattens the position with a reduce-only MARKET order on the opposite side; the filters are
    /// fetched first so the quantity can be floored to the step size before formatting.
    /// </summary>
    public async Task ClosePositionAsync(string apiKey, string apiSecret, string symbol, bool sandbox, CancellationToken ct = default)
    {
        var filters = await GetSymbolFiltersAsync(symbol, sandbox, ct);
        using var doc = await SignedGetAsync(apiKey, apiSecret, sandbox, "/fapi/v2/positionRisk", new Dictionary<string, string>
        {
            ["symbol"] = symbol,
            ["recvWindow"] = "60000",
        }, ct);

        foreach (var item in doc.RootElement.EnumerateArray())
        {
            if (!string.Equals(item.GetProperty("symbol").GetString(), symbol, StringComparison.OrdinalIgnoreCase))
                continue;
            var amt = double.Parse(item.GetProperty("positionAmt").GetString()!, CultureInfo.InvariantCulture);
            // A zero amount ends the method without looking at later entries, and so does a
            // floored quantity below MinQty, which leaves that remainder open without throwing.
            if (Math.Abs(amt) < 1e-12)
                return;

            var side = amt > 0 ? "SELL" : "BUY";
            var qty = OrderQuantity.FloorToStep(Math.Abs(amt), filters.StepSize);
            if (qty < filters.MinQty)
                return;

            // For a positionAmt of -0.5 this sends a BUY of 0.5 after flooring; reduceOnly keeps
            // the order from opening a position the other way. The loop goes on to any further
            // matching entries afterwards.
            await SignedPostAsync(apiKey, apiSecret, sandbox, "/fapi/v1/order", new Dictionary<string, string>
            {
                ["symbol"] = symbol,
                ["side"] = side,
                ["type"] = "MARKET",
                ["quantity"] = OrderQuantity.Format(qty, filters.StepSize),
                ["reduceOnly"] = "true",
                ["recvWindow"] = "60000",
            }, ct);
        }
    }

    /// <summary>
    /// Accepts a JSON number or a numeric string parsed with the invariant culture, the same as
    /// ParseDouble.
    /// </summary>
    private static double ParseClose(JsonElement element) =>
        element.ValueKind == JsonValueKind.Number ? element.GetDouble() : double.Parse(element.GetString()!, CultureInfo.InvariantCulture);

    /// <summary>
    /// Reads LOT_SIZE, MIN_NOTIONAL or NOTIONAL, and PRICE_FILTER for the first entry whose symbol
    /// matches case-insensitively. A filter not found, or a symbol missing from the reply, leaves
    /// the defaults set below in place instead of throwing.
    /// </summary>
    private static SymbolFilters ParseFilters(JsonDocument document, string symbol)
    {
        double step = 0.001, min = 0.001, notional = 5, tick = 0.01;
        foreach (var item in document.RootElement.GetProperty("symbols").EnumerateArray())
        {
            if (!string.Equals(item.GetProperty("symbol").GetString(), symbol, StringComparison.OrdinalIgnoreCase))
                continue;
            foreach (var filter in item.GetProperty("filters").EnumerateArray())
            {
                var type = filter.GetProperty("filterType").GetString();
                if (type == "LOT_SIZE")
                {
                    step = ParseDouble(filter.GetProperty("stepSize"));
                    min = ParseDouble(filter.GetProperty("minQty"));
                }
                else if (type is "MIN_NOTIONAL" or "NOTIONAL")
                {
                    // For either filter type the notional field is tried first, then minNotional.
                    if (filter.TryGetProperty("notional", out var value))
                        notional = ParseDouble(value);
                    else if (filter.TryGetProperty("minNotional", out var value2))
                        notional = ParseDouble(value2);
                }
                else if (type == "PRICE_FILTER")
                    tick = ParseDouble(filter.GetProperty("tickSize"));
            }
            // Stops after the first matching symbol.
            break;
        }
        return new SymbolFilters { StepSize = step, MinQty = min, MinNotional = notional, TickSize = tick };
    }

    /// <summary>
    /// Accepts a JSON number or a numeric string parsed with the invariant culture, so "0.001"
    /// reads the same under any locale; a null string or any other JSON kind throws.
    /// </summary>
    private static double ParseDouble(JsonElement element) =>
        element.ValueKind == JsonValueKind.Number ? element.GetDouble() : double.Parse(element.GetString()!, CultureInfo.InvariantCulture);

    /// <summary>
    /// Unsigned GET; a non-success status throws HttpRequestException carrying the status code and
    /// body. The caller owns the returned JsonDocument.
    /// </summary>
    private async Task<JsonDocument> GetPublicJsonAsync(string url, CancellationToken ct)
    {
        using var response = await SendWithRetryAsync(() => new HttpRequestMessage(HttpMethod.Get, url), ct);
        var body = await response.Content.ReadAsStringAsync(ct);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"Binance request failed: {(int)response.StatusCode} {body}");
        return JsonDocument.Parse(body);
    }

    private Task<JsonDocument> SignedPostAsync(string apiKey, string apiSecret, bool sandbox, string path, Dictionary<string, string> parameters, CancellationToken ct)
        => SignedRequestAsync(HttpMethod.Post, apiKey, apiSecret, sandbox, path, parameters, ct);

    private Task<JsonDocument> SignedDeleteAsync(string apiKey, string apiSecret, bool sandbox, string path, Dictionary<string, string> parameters, CancellationToken ct)
        => SignedRequestAsync(HttpMethod.Delete, apiKey, apiSecret, sandbox, path, parameters, ct);

    private Task<JsonDocument> SignedGetAsync(string apiKey, string apiSecret, bool sandbox, string path, Dictionary<string, string> parameters, CancellationToken ct)
        => SignedRequestAsync(HttpMethod.Get, apiKey, apiSecret, sandbox, path, parameters, ct);

    /// <summary>
    /// Signs and sends a keyed request in up to three attempts. Each attempt takes a new timestamp,
    /// sets recvWindow to 60000, builds the query in the dictionary's enumeration order with
    /// escaped values, signs that exact text and appends the signature last, so what is signed
    /// matches what is sent. The caller's dictionary is changed, since timestamp and recvWindow are
    /// written into it.
    /// </summary>
    private async Task<JsonDocument> SignedRequestAsync(HttpMethod method, string apiKey, string apiSecret, bool sandbox, string path, Dictionary<string, string> parameters, CancellationToken ct)
    {
        for (var attempt = 0; attempt < 3; attempt++)
        {
            parameters["timestamp"] = timeSync.NowMs(sandbox).ToString(CultureInfo.InvariantCulture);
            parameters["recvWindow"] = "60000";
            var queryString = string.Join("&", parameters.Select(kv => $"{kv.Key}={Uri.EscapeDataString(kv.Value)}"));
            var signature = Sign(apiSecret, queryString);
            var url = $"{Host(sandbox)}{path}?{queryString}&signature={signature}";

            using var response = await SendWithRetryAsync(
                () =>
                {
                    var request = new HttpRequestMessage(method, url);
                    request.Headers.TryAddWithoutValidation("X-MBX-APIKEY", apiKey);
                    return request;
                },
                ct);

            var body = await response.Content.ReadAsStringAsync(ct);
            if (!response.IsSuccessStatusCode)
            {
                // On the first two attempts a body containing -1021 calls timeSync.RefreshAsync
                // and retries with a new timestamp; on the third attempt, or for any other error,
                // the body is thrown in an HttpRequestException.
                if (attempt < 2 && body.Contains("-1021", StringComparison.Ordinal))
                {
                    await timeSync.RefreshAsync(this, sandbox, ct);
                    continue;
                }

                throw new HttpRequestException($"Binance {path} failed: {(int)response.StatusCode} {body}");
            }

            // The caller owns this document; the callers in this class dispose it with using.
            return JsonDocument.Parse(body);
        }

        throw new HttpRequestException($"Binance {path} failed after time sync retry.");
    }

    /// <summary>
    /// Creates a listen key with the API key header only; no signature or timestamp is sent, and
    /// apiSecret is only checked for null. A reply without listenKey throws at GetProperty.
    /// </summary>
    public async Task<string> CreateListenKeyAsync(string apiKey, string apiSecret, bool sandbox, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(apiSecret);
        using var doc = await ApiKeyRequestAsync(HttpMethod.Post, apiKey, sandbox, "/fapi/v1/listenKey", ct);
        return doc.RootElement.GetProperty("listenKey").GetString()
            ?? throw new InvalidOperationException("listenKey missing.");
    }

    /// <summary>
    /// PUT to the same path with the key header; the reply is disposed unread.
    /// </summary>
    public async Task KeepAliveListenKeyAsync(string apiKey, string apiSecret, bool sandbox, string listenKey, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(apiSecret);
        ArgumentNullException.ThrowIfNull(listenKey);
        using var _ = await ApiKeyRequestAsync(HttpMethod.Put, apiKey, sandbox, "/fapi/v1/listenKey", ct);
    }

    /// <summary>
    /// Header-only request used by the listen-key calls. A blank success body becomes an empty JSON
    /// object so callers can still read RootElement.
    /// </summary>
    private async Task<JsonDocument> ApiKeyRequestAsync(HttpMethod method, string apiKey, bool sandbox, string path, CancellationToken ct)
    {
        var url = Host(sandbox) + path;
        using var response = await SendWithRetryAsync(
            () =>
            {
                var request = new HttpRequestMessage(method, url);
                request.Headers.TryAddWithoutValidation("X-MBX-APIKEY", apiKey);
                return request;
            },
            ct);

        var body = await response.Content.ReadAsStringAsync(ct);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"Binance {path} failed: {(int)response.StatusCode} {body}");

        return string.IsNullOrWhiteSpace(body) ? JsonDocument.Parse("{}") : JsonDocument.Parse(body);
    }

    /// <summary>
    /// Sends in up to five attempts and builds a new HttpRequestMessage each time, because a
    /// message cannot be sent twice. Timeouts and throttling replies (429, 418, 503) are retried
    /// with backoff, and 451 throws. Every other status, success or not, is returned for the caller
    /// to check and dispose.
    /// </summary>
    private async Task<HttpResponseMessage> SendWithRetryAsync(Func<HttpRequestMessage> requestFactory, CancellationToken ct)
    {
        for (var attempt = 1; attempt <= 5; attempt++)
        {
            // Waits on the shared limiter before every attempt, retries included.
            await RateLimiter.WaitIfNeededAsync(ct);
            using var request = requestFactory();
            HttpResponseMessage response;
            try
            {
                response = await http.SendAsync(request, ct);
            }
            catch (TaskCanceledException) when (!ct.IsCancellationRequested)
            {
                // A timeout that is not the caller's cancellation waits 2, 4, 8 and 16 seconds
                // after attempts 1 to 4 and rethrows on the fifth; a cancelled caller token lets
                // the exception pass straight out.
                if (attempt == 5)
                    throw;

                await Task.Delay(TimeSpan.FromSeconds(Math.Pow(2, attempt)), ct);
                continue;
            }

            // Used weight is recorded from every reply before its status is examined.
            ObserveRateHeaders(response);
            if (response.StatusCode != System.Net.HttpStatusCode.TooManyRequests &&
                response.StatusCode != System.Net.HttpStatusCode.ServiceUnavailable &&
                response.StatusCode != (System.Net.HttpStatusCode)418)
            {
                // 451 is not retried; the reply is disposed and an exception with a fixed message
                // is thrown.
                if (response.StatusCode == System.Net.HttpStatusCode.UnavailableForLegalReasons)
                {
                    response.Dispose();
                    throw new HttpRequestException(
                        "Binance blocked this server region (HTTP 451). Run the API from a non-restricted country/VPS, not US shared hosting.");
                }

                return response;
            }

            // The limiter's ban is Retry-After when present, else 2^(attempt+1) seconds, so 4 s
            // after the first attempt. The local wait is Retry-After or 2^attempt seconds, so 2 s,
            // and the fifth throttled reply ends the retries.
            var retryAfter = ParseRetryAfter(response);
            RateLimiter.ObserveBan(retryAfter ?? TimeSpan.FromSeconds(Math.Pow(2, attempt + 1)));
            response.Dispose();
            if (attempt == 5)
                throw new HttpRequestException("Binance rate limited after retries.");

            await Task.Delay(retryAfter ?? TimeSpan.FromSeconds(Math.Pow(2, attempt)), ct);
        }

        throw new HttpRequestException("Binance request failed.");
    }

    /// <summary>
    /// Reads the first X-MBX-USED-WEIGHT-1M value; a missing or non-integer header leaves the
    /// limiter unchanged.
    /// </summary>
    private void ObserveRateHeaders(HttpResponseMessage response)
    {
        if (response.Headers.TryGetValues("X-MBX-USED-WEIGHT-1M", out var values) &&
            int.TryParse(values.FirstOrDefault(), out var weight))
            RateLimiter.ObserveUsedWeight(weight);
    }

    /// <summary>
    /// Prefers a delta-seconds Retry-After, turns an HTTP-date form into the time left from now,
    /// and returns null when the header is absent.
    /// </summary>
    private static TimeSpan? ParseRetryAfter(HttpResponseMessage response)
    {
        if (response.Headers.RetryAfter?.Delta is { } delta)
            return delta;

        if (response.Headers.RetryAfter?.Date is { } date)
            return date - DateTimeOffset.UtcNow;

        return null;
    }

    /// <summary>
    /// Reports from /fapi/v2/account whether the key can trade futures and whether withdrawals are
    /// off. If that call fails for any reason, a /fapi/v2/balance call decides: success is reported
    /// as valid and failure as invalid with a detail message. No exception reaches the caller.
    /// </summary>
    public async Task<BinanceApiRestrictions> GetApiRestrictionsAsync(
        string apiKey,
        string apiSecret,
        bool sandbox,
        CancellationToken ct = default)
    {
        try
        {
            using var doc = await SignedGetAsync(
                apiKey,
                apiSecret,
                sandbox,
                "/fapi/v2/account",
                new()
                {
                    ["recvWindow"] = "60000",
                },
                ct);

            var root = doc.RootElement;
            var canTrade = false;
            // canTrade wins over permitsFuturesTrading, which is read only when canTrade is
            // absent; canWithdraw likewise wins over enableWithdrawals, and missing fields count
            // as false.
            if (root.TryGetProperty("canTrade", out var canTradeEl))
                canTrade = canTradeEl.GetBoolean();
            else if (root.TryGetProperty("permitsFuturesTrading", out var permitsEl))
                canTrade = permitsEl.GetBoolean();

            var canWithdraw = false;
            if (root.TryGetProperty("canWithdraw", out var withdrawEl))
                canWithdraw = withdrawEl.GetBoolean();
            else if (root.TryGetProperty("enableWithdrawals", out var withdrawEl2))
                canWithdraw = withdrawEl2.GetBoolean();

            var safeFromWithdraw = !canWithdraw;
            // Trading allowed with withdrawals off gives valid, trading allowed with withdrawals
            // on gives warning, and trading not allowed gives invalid whatever withdrawals say.
            var status = canTrade && safeFromWithdraw ? "valid" : canTrade ? "warning" : "invalid";

            // The third and fourth arguments are false on every path here.
            return new BinanceApiRestrictions(
                canTrade,
                safeFromWithdraw,
                false,
                false,
                status,
                canTrade ? null : "API key does not have futures trading enabled (canTrade is false)."
            );
        }
        catch (Exception ex)
        {
            try
            {
                using var _ = await SignedGetAsync(
                    apiKey,
                    apiSecret,
                    sandbox,
                    "/fapi/v2/balance",
                    new()
                    {
                        ["recvWindow"] = "60000",
                    },
                    ct);

                // The balance reply is not read; the call succeeding is enough to report trade
                // allowed, withdrawals off and valid.
                return new BinanceApiRestrictions(true, true, false, false, "valid", null);
            }
            catch (Exception inner)
            {
                // The -2015 check looks at the account call's error; otherwise the balance call's
                // error message is reported.
                var detail = ex.Message.Contains("-2015", StringComparison.Ordinal)
                    ? "Invalid API key, IP address not allowed, or insufficient permissions (-2015)."
                    : inner.Message;
                return new BinanceApiRestrictions(false, true, false, false, "invalid", detail);
            }
        }
    }

    /// <summary>
    /// HMAC-SHA256 of the UTF-8 query text keyed with the UTF-8 secret, returned as 64 lowercase
    /// hex characters.
    /// </summary>
    private static string Sign(string apiSecret, string payload)
    {
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(apiSecret));
        var bytes = hmac.ComputeHash(Encoding.UTF8.GetBytes(payload));
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }

}
