using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using TradingBot.Trading;
using Xunit;

namespace TradingBot.Tests;

public static class StandIns
{
    /// <summary>
    /// Marks the invoice paid at the NOWPayments stand-in and posts the IPN it would send, signed
    /// as NOWPayments signs (HMAC-SHA512 of the key-sorted JSON with the IPN secret).
    /// </summary>
    public static async Task PayAndNotify(ApiFixture api, string invoiceId, bool badSignature = false)
    {
        using var np = new HttpClient();
        var paid = JsonNode.Parse(await (await np.PostAsync($"{ApiFixture.Payments.Url}/test/invoices/{invoiceId}/pay", null)).Content.ReadAsStringAsync())!.AsObject();
        // Keys are sorted ordinally and values deep-cloned, since a JsonNode can belong to only
        // one parent. The posted body must be this exact string, or the signature computed from it
        // will not match.
        var body = new JsonObject(paid.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => KeyValuePair.Create(p.Key, p.Value?.DeepClone()))).ToJsonString();
        // Signing with a different key should make the endpoint answer 400, not 200.
        var key = System.Text.Encoding.UTF8.GetBytes(badSignature ? "wrong-secret" : ApiFixture.IpnSecret);
        // The signature is lowercase hex: 64 bytes of HMAC-SHA512 give 128 characters.
        var signature = Convert.ToHexString(System.Security.Cryptography.HMACSHA512.HashData(key, System.Text.Encoding.UTF8.GetBytes(body))).ToLowerInvariant();
        await ApiFixture.Send(api.Client(), HttpMethod.Post, "/api/billing/nowpayments/ipn", new StringContent(body, System.Text.Encoding.UTF8, "application/json"),
            expect: badSignature ? 400 : 200, header: ("x-nowpayments-sig", signature));
    }

    public static async Task<long> Strategy(HttpClient user)
        => (await ApiFixture.Send(user, HttpMethod.Post, "/api/strategies", new { name = "sma", sma_enabled = true, sma_fast = 5, sma_slow = 20 })).GetProperty("id").GetInt64();

    public static async Task Until(Func<Task<bool>> done, int seconds = 150)
    {
        // The condition is checked before any delay, so an already-true condition returns at once.
        // Otherwise it is polled once a second and fails after `seconds` false results.
        for (var waited = 0; !await done(); waited++)
        {
            Assert.True(waited < seconds, "timed out");
            await Task.Delay(1000);
        }
    }
}

[Collection("paper")]
public class PaperLoopTests(ApiFixture api)
{
    [Fact]
    public async Task PaperBot_TradesOnTheStandInsCandles()
    {
        var user = api.Client(await api.NewUser());
        await ApiFixture.Send(user, HttpMethod.Post, "/api/bots", new { name = "paper", symbol = "ETHUSDT", strategy_id = await StandIns.Strategy(user), enabled = true });
        await ApiFixture.Send(user, HttpMethod.Post, "/api/runtime/start");

        await StandIns.Until(async () => (await ApiFixture.Send(user, HttpMethod.Get, "/api/trades")).GetArrayLength() > 0);
        var trade = (await ApiFixture.Send(user, HttpMethod.Get, "/api/trades"))[0];
        Assert.Equal("PAPER", trade.GetProperty("mode").GetString());
        Assert.Contains(trade.GetProperty("side").GetString(), new[] { "BUY", "SELL" });
        Assert.Equal(0, ApiFixture.Exchange.PositionAmount("ETHUSDT"));
        var row = (await ApiFixture.Send(user, HttpMethod.Get, "/api/runtime/status")).GetProperty("bots")[0];
        Assert.InRange(row.GetProperty("markPrice").GetDouble(), 2_900, 3_100);
    }
}

[Collection("live")]
public class LiveOrderTests(ApiFixture api)
{
    [Fact]
    public async Task LiveBot_OrdersReachTheExchangeAndFillsComeBack()
    {
        var user = api.Client(await api.NewUser());
        var invoice = await ApiFixture.Send(user, HttpMethod.Post, "/api/billing/nowpayments/invoice", new { interval = "month" });
        await StandIns.PayAndNotify(api, invoice.GetProperty("invoiceId").GetString()!);
        var bot = await ApiFixture.Send(user, HttpMethod.Post, "/api/bots", new
        {
            name = "live", strategy_id = await StandIns.Strategy(user), enabled = true, live_trading = true,
            api_key = ApiFixture.ExchangeKey, api_secret = ApiFixture.ExchangeSecret,
        });
        Assert.True(bot.GetProperty("hasApiKeys").GetBoolean());

        var admin = api.Client(await api.Login(ApiFixture.AdminEmail, ApiFixture.AdminPassword));
        var audit = await ApiFixture.Send(admin, HttpMethod.Post, $"/api/admin/api-keys/{bot.GetProperty("id").GetInt64()}/verify");
        Assert.Equal("valid", audit.GetProperty("status").GetString());

        await StandIns.Until(() => Task.FromResult(ApiFixture.Exchange.OpenStreams > 0), 30);
        var fills = api.Services.GetRequiredService<FillEventBus>();
        // The wait starts before the runtime starts, so a fill that arrives early is still caught.
        var filled = fills.WaitForFillAsync(LiveTradeExecutor.Fingerprint(ApiFixture.ExchangeKey), "BTCUSDT", TimeSpan.FromSeconds(150), CancellationToken.None);
        await ApiFixture.Send(user, HttpMethod.Post, "/api/runtime/start");
        Assert.True(await filled);

        Assert.NotEqual(0, ApiFixture.Exchange.PositionAmount("BTCUSDT"));
        await StandIns.Until(async () => (await ApiFixture.Send(user, HttpMethod.Get, "/api/trades")).EnumerateArray()
            .Any(t => t.GetProperty("mode").GetString() == "LIVE" && t.GetProperty("status").GetString() == "filled"), 30);
        await ApiFixture.Send(admin, HttpMethod.Post, "/api/runtime/stop");
        // The status lists trades until they are deleted below. After the delete it must list
        // none.
        Assert.NotEmpty((await ApiFixture.Send(user, HttpMethod.Get, "/api/runtime/status")).GetProperty("trades").EnumerateArray());
        await ApiFixture.Send(user, HttpMethod.Delete, "/api/trades");
        Assert.Empty((await ApiFixture.Send(user, HttpMethod.Get, "/api/runtime/status")).GetProperty("trades").EnumerateArray());
    }
}
