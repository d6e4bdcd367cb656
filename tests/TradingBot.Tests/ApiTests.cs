using System.Text.Json;
using TradingBot.Exchange;
using TradingBot.Trading;
using Xunit;

namespace TradingBot.Tests;

[Collection("api")]
public class ApiTests(ApiFixture api)
{
    private static readonly HttpMethod Post = HttpMethod.Post;
    private static readonly HttpMethod Get = HttpMethod.Get;

    [Fact]
    public async Task NewUser_VerifiesLogsInAndRunsAPaperBot()
    {
        var email = $"j{Guid.NewGuid():N}@tests.example";
        await ApiFixture.Send(api.Client(), Post, "/api/auth/register", new { email, password = "password-1", acceptedTerms = true, acceptedRisk = true });
        // Login is refused with 403 until the mailed token has been verified.
        await ApiFixture.Send(api.Client(), Post, "/api/auth/login", new { email, password = "password-1" }, expect: 403);
        await ApiFixture.Send(api.Client(), Post, "/api/auth/verify-email", new { token = ApiFixture.MailedToken(email) });
        var user = api.Client(await api.Login(email, "password-1"));
        Assert.Equal("free", (await ApiFixture.Send(user, Get, "/api/auth/me")).GetProperty("plan").GetString());

        var strategy = await ApiFixture.Send(user, Post, "/api/strategies", new { name = "sma", sma_enabled = true, sma_fast = 5, sma_slow = 20 });
        var strategyId = strategy.GetProperty("id").GetInt64();
        var bot = await ApiFixture.Send(user, Post, "/api/bots", new { name = "paper", strategy_id = strategyId, enabled = true });
        // A bot created without live_trading trades on paper.
        Assert.False(bot.GetProperty("liveTrading").GetBoolean());
        await ApiFixture.Send(user, Post, "/api/runtime/start");
        var status = await ApiFixture.Send(user, Get, "/api/runtime/status");
        Assert.True(status.GetProperty("running").GetBoolean());
        Assert.Equal(bot.GetProperty("id").GetInt64(), status.GetProperty("bots")[0].GetProperty("botId").GetInt64());
        Assert.Equal(1, (await ApiFixture.Send(user, Get, "/api/strategies")).GetArrayLength());
        var to = DateTimeOffset.UtcNow;
        var backtest = await ApiFixture.Send(user, Post, "/api/backtest", new { strategy_id = strategyId, symbol = "BTCUSDT", timeframe = "1m", from = to.AddHours(-6), to });
        // Six hours of one-minute candles is 360; the range allows one candle either way at the
        // boundaries.
        Assert.InRange(backtest.GetProperty("candles").GetInt32(), 359, 361);
        Assert.Equal("ENTRY", backtest.GetProperty("trades")[0].GetProperty("kind").GetString());
        // A strategy still used by a bot cannot be deleted and answers 409.
        await ApiFixture.Send(user, HttpMethod.Delete, $"/api/strategies/{strategyId}", expect: 409);
        await ApiFixture.Send(user, Get, "/api/admin/users", expect: 403);

        var admin = api.Client(await api.Login(ApiFixture.AdminEmail, ApiFixture.AdminPassword));
        var users = await ApiFixture.Send(admin, Get, "/api/admin/users");
        Assert.Contains(users.EnumerateArray(), u => u.GetProperty("email").GetString() == email);
        Assert.Contains((await ApiFixture.Send(admin, Get, "/api/admin/bots")).EnumerateArray(), b => b.GetProperty("name").GetString() == "paper");
        Assert.False((await ApiFixture.Send(admin, Get, "/api/admin/telemetry")).GetProperty("globalPaused").GetBoolean());
        // A stop issued by the admin sets the global pause, which shows in telemetry.
        await ApiFixture.Send(admin, Post, "/api/runtime/stop");
        Assert.True((await ApiFixture.Send(admin, Get, "/api/admin/telemetry")).GetProperty("globalPaused").GetBoolean());

        var userId = users.EnumerateArray().First(u => u.GetProperty("email").GetString() == email).GetProperty("id").GetInt64();
        // The expiry is sent with a +02:00 offset and read back in UTC: midnight at +02:00 is
        // 22:00 UTC on the day before.
        await ApiFixture.Send(admin, Post, $"/api/admin/users/{userId}/plan", new { planCode = "trader", expiresAt = "2027-01-31T00:00:00+02:00" });
        var changed = (await ApiFixture.Send(admin, Get, "/api/admin/users")).EnumerateArray().First(u => u.GetProperty("id").GetInt64() == userId);
        Assert.Equal(DateTimeOffset.Parse("2027-01-30T22:00:00Z"), changed.GetProperty("currentPeriodEnd").GetDateTimeOffset());
    }

    [Fact]
    public async Task LiveBot_NeedsAPaidPlan()
    {
        var user = api.Client(await api.NewUser());
        var strategy = await ApiFixture.Send(user, Post, "/api/strategies", new { name = "rsi", rsi_enabled = true });
        var refused = await ApiFixture.Send(user, Post, "/api/bots", new { name = "live", strategy_id = strategy.GetProperty("id").GetInt64(), live_trading = true }, expect: 403);
        Assert.Contains("paid plan", refused.GetProperty("error").GetString());
    }

    [Fact]
    public async Task Payment_IpnActivatesThePaidPlan()
    {
        var user = api.Client(await api.NewUser());
        var invoice = await ApiFixture.Send(user, Post, "/api/billing/nowpayments/invoice", new { interval = "month" });
        var orderId = invoice.GetProperty("orderId").GetString();
        Assert.Equal("free", (await ApiFixture.Send(user, Get, "/api/auth/me")).GetProperty("plan").GetString());

        // A notification with a bad signature must leave the plan unchanged; only the correctly
        // signed one activates it.
        await StandIns.PayAndNotify(api, invoice.GetProperty("invoiceId").GetString()!, badSignature: true);
        Assert.Equal("free", (await ApiFixture.Send(user, Get, "/api/auth/me")).GetProperty("plan").GetString());
        await StandIns.PayAndNotify(api, invoice.GetProperty("invoiceId").GetString()!);

        var me = await ApiFixture.Send(user, Get, "/api/auth/me");
        Assert.Equal("trader", me.GetProperty("plan").GetString());
        Assert.True(me.GetProperty("liveTradingAllowed").GetBoolean());
        var payment = (await ApiFixture.Send(user, Get, "/api/billing/payments"))[0];
        Assert.Equal(orderId, payment.GetProperty("orderId").GetString());
        Assert.Equal("finished", payment.GetProperty("paymentStatus").GetString());
    }

    private static List<OhlcBar> Bars(IEnumerable<double> closes)
    {
        var start = DateTimeOffset.Parse("2026-01-01T00:00:00Z");
        // Bars are one minute apart, open equals close, and high and low lie 0.5 either side of
        // it.
        return closes.Select((c, i) => new OhlcBar(start.AddMinutes(i), c, c + 0.5, c - 0.5, c)).ToList();
    }

    [Fact]
    public void Backtest_AtrLadderTakesProfitsThenStopsOut()
    {
        // A steady climb gives a BUY once 200 bars are in and fills the three TPs; the trailing stop
        // then follows the climb, so the rest closes in profit, and the still-standing BUY re-enters.
        var closes = Enumerable.Range(0, 230).Select(i => 100 + i * 1.0).Concat(Enumerable.Range(1, 30).Select(i => 329 - i * 3.0));
        // Closes rise from 100 to 329 over 230 bars, then fall by 3 each bar down to 239.
        var result = BacktestEngine.Run(Bars(closes), new() { SmaEnabled = true, SmaFast = 5, SmaSlow = 20 }, 1, 60);

        Assert.Equal("ENTRY", result.Trades[0].Kind);
        Assert.Equal("LONG", result.Trades[0].PositionSide);
        Assert.Equal([1, 2, 3], result.Trades.Where(t => t.Kind == "TP").Take(3).Select(t => t.Step!.Value));
        var stop = result.Trades.First(t => t.Kind == "SL");
        // The trailing stop closes more than 2 above entry, so the position ends in profit.
        Assert.True(stop.Exit > stop.Entry + 2);
        // One entry, three TPs and one stop make five trades, so the sixth is the re-entry.
        Assert.Equal("ENTRY", result.Trades[5].Kind);
        Assert.True(result.Wins >= 2);
        // WinRate is wins over closed trades, rounded to 4 decimals.
        Assert.Equal(Math.Round((double)result.Wins / result.ClosedTrades, 4), result.WinRate);
    }

    [Fact]
    public void Backtest_FixedCandlesExitAfterTheCountAndFlipOnOppositeSignal()
    {
        // 205 bars: the entry needs 200, which leaves room for the three-candle exit.
        var rising = Enumerable.Range(0, 205).Select(i => 100 + i * 0.1);
        var fixedMode = new Models.StrategyParams { SmaEnabled = true, SmaFast = 5, SmaSlow = 20, ExitMode = "fixed_candles", ExitCandles = 3 };
        var held = BacktestEngine.Run(Bars(rising), fixedMode, 2, 60);
        var exit = held.Trades.First(t => t.Kind == "EXIT");
        Assert.Equal("candle_exit", exit.Status);
        // ExitCandles = 3 on one-minute bars puts the exit three minutes after entry.
        Assert.Equal(TimeSpan.FromMinutes(3), exit.Time - held.Trades[0].Time);

        // After 201 rising bars the last close is 120, then closes drop by 3 from 117. The
        // opposite signal closes the long at a loss and opens a short.
        var turned = BacktestEngine.Run(Bars(rising.Take(201).Concat(Enumerable.Range(1, 10).Select(i => 120 - i * 3.0))), fixedMode, 2, 60);
        Assert.Equal("close", turned.Trades[1].Status);
        Assert.True(turned.Trades[1].Pnl < 0);
        Assert.Equal("SHORT", turned.Trades[2].PositionSide);
    }
}
