using TradingBot.Billing;
using TradingBot.Exchange;
using TradingBot.Indicators;
using TradingBot.Models;
using TradingBot.Trading;
using Xunit;

namespace TradingBot.Tests;

public class RulesTests
{
    private static List<double> Rising(int count) => Enumerable.Range(1, count).Select(i => 100.0 + i).ToList();

    [Fact]
    public void IndicatorEngine_AndModeNeedsEveryIndicator_OrModeCancelsConflicts()
    {
        var closes = Rising(60);
        var smaOnly = new StrategyParams { SmaEnabled = true, SmaFast = 5, SmaSlow = 20, CombineMode = "AND" };
        Assert.Equal("BUY", IndicatorEngine.Evaluate(closes, smaOnly).Signal);

        // On a steady rise RSI sits at 100, overbought: SMA votes buy, RSI votes sell.
        var both = new StrategyParams { SmaEnabled = true, SmaFast = 5, SmaSlow = 20, RsiEnabled = true, RsiPeriod = 14, RsiOversold = 30, RsiOverbought = 70, CombineMode = "AND" };
        // AND needs every indicator to agree. In OR mode conflicting votes cancel, so both modes
        // give HOLD.
        Assert.Equal("HOLD", IndicatorEngine.Evaluate(closes, both).Signal);
        both.CombineMode = "OR";
        Assert.Equal("HOLD", IndicatorEngine.Evaluate(closes, both).Signal);

        Assert.Equal("No indicators enabled.", IndicatorEngine.Evaluate(closes, new StrategyParams()).Warning);
    }

    [Fact]
    public void AtrLadder_StepsAndStops()
    {
        // With ATR 2 the take-profits sit 0.5, 1.5 and 2 ATR from entry: 101 and 103 for a long,
        // 96 for a short at step 3.
        Assert.Equal(101, AtrLadder.TpPrice("LONG", 100, 2, 1), 6);
        Assert.Equal(103, AtrLadder.TpPrice("LONG", 100, 2, 2), 6);
        Assert.Equal(96, AtrLadder.TpPrice("SHORT", 100, 2, 3), 6);
        // Stops: step 1 is 1.8 ATR below entry (96.4), step 2 is break-even (100), and step 3 with
        // trailSteps 1 is 1 ATR into profit (102).
        Assert.Equal(96.4, AtrLadder.SlPrice("LONG", 100, 2, 1), 6);
        Assert.Equal(100, AtrLadder.SlPrice("SHORT", 100, 2, 2), 6);
        Assert.Equal(102, AtrLadder.SlPrice("LONG", 100, 2, 3, trailSteps: 1), 6);
        // For a long a higher stop is tighter; for a short a higher stop is looser.
        Assert.True(AtrLadder.IsTighterStop("LONG", 96.4, 100));
        Assert.False(AtrLadder.IsTighterStop("SHORT", 100, 103.6));
    }

    [Fact]
    public void PositionSizer_TrendAlignmentAndLeverage()
    {
        var closes = Rising(200);
        // A balance of 10,000 at leverage 5 with the trend gives margin 2,500 and notional 12,500.
        // Against the trend at leverage 0 the notional is 1,500.
        var aligned = PositionSizer.Compute("BUY", closes, 10_000, 5);
        Assert.Equal(2_500, aligned.MarginUsdt, 6);
        Assert.Equal(12_500, aligned.NotionalUsdt, 6);
        var against = PositionSizer.Compute("SELL", closes, 10_000, 0);
        Assert.Equal(1_500, against.NotionalUsdt, 6);
        // Fewer than 200 closes throw.
        Assert.Throws<InvalidOperationException>(() => PositionSizer.Compute("BUY", Rising(199), 10_000));
    }

    [Fact]
    public void Entitlements_PaidActivePlanUnlocksLive_LapsedOrGeoBlockedDoesNot()
    {
        var trader = new PlanSnapshot("trader", 5, true);
        var now = DateTimeOffset.UtcNow;
        Assert.True(EntitlementRules.Resolve("user", trader, "active", false, now.AddDays(1), now).LiveTradingAllowed);

        var lapsed = EntitlementRules.Resolve("user", trader, "active", false, now.AddDays(-1), now);
        // A lapsed paid plan falls back to free: 1 bot, no live trading, status "expired".
        Assert.Equal(("free", 1, false, "expired"), (lapsed.PlanCode, lapsed.MaxBots, lapsed.LiveTradingAllowed, lapsed.Status));

        // The blocked flag denies live trading even to an admin, whose bot count is otherwise
        // unlimited.
        Assert.False(EntitlementRules.Resolve("admin", null, null, true).LiveTradingAllowed);
        Assert.Equal(int.MaxValue, EntitlementRules.Resolve("admin", null, null, false).MaxBots);

        Assert.NotNull(EntitlementRules.ValidatePlanInput("pro", 0, 0, 3, out _));
        // Plan codes are trimmed and lower-cased; "pro" with these numbers is refused.
        Assert.Null(EntitlementRules.ValidatePlanInput(" Free ", 0, 0, 1, out var code));
        Assert.Equal("free", code);
    }

    [Fact]
    public void BacktestRules_ExitModeCandleCountAndPnl()
    {
        Assert.Equal("fixed_candles", BacktestEngine.NormalizeExitMode(" Fixed_Candles "));
        Assert.Equal("atr_ladder", BacktestEngine.NormalizeExitMode(null));

        var t0 = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
        var bars = Enumerable.Range(0, 10).Select(i => new OhlcBar(t0.AddMinutes(i), 1, 1, 1, 1)).ToList();
        // Entry at minute 2 and now at minute 5 give three closed one-minute candles. From minute
        // -2, the 7 elapsed minutes count.
        Assert.Equal(3, BacktestEngine.CountClosedCandlesSince(bars, t0.AddMinutes(2), t0.AddMinutes(5), 60));
        // Entry before the window: counted from the elapsed time.
        Assert.Equal(7, BacktestEngine.CountClosedCandlesSince(bars, t0.AddMinutes(-2), t0.AddMinutes(5), 60));

        // PnL is the price change times the notional: +10% of 1,000 is 100, whatever the leverage.
        Assert.Equal(100, BacktestEngine.ClosePnl("LONG", 100, 110, 1000, 5), 6);
        Assert.Equal(-100, BacktestEngine.ClosePnl("SHORT", 100, 110, 1000, 5), 6);
        // A loss stops at the margin, notional / leverage.
        Assert.Equal(-200, BacktestEngine.ClosePnl("LONG", 100, 10, 1000, 5), 6);
    }

    [Fact]
    public void StripForming_DropsTheInProgressBar()
    {
        var t0 = DateTimeOffset.UnixEpoch;
        IReadOnlyList<OhlcBar> bars = [new(t0, 1, 1, 1, 1), new(t0.AddMinutes(1), 2, 2, 2, 2)];
        // The last bar counts as forming and is dropped unless lastIsClosed is set.
        Assert.Single(bars.StripForming());
        Assert.Equal(2, bars.StripForming(lastIsClosed: true).Count);
    }
}
