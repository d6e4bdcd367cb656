using TradingBot.Exchange;
using TradingBot.Indicators;
using TradingBot.Models;

namespace TradingBot.Trading;

/// <summary>
/// Exit-mode and position rules shared by the backtest, the paper loop and the live executor.
/// </summary>
public static class BacktestEngine
{
    /// <summary>
    /// "fixed_candles" in any case or padding stays fixed_candles; anything else, empty included,
    /// is the default "atr_ladder".
    /// </summary>
    public static string NormalizeExitMode(string? exitMode)
    {
        var mode = (exitMode ?? "").Trim().ToLowerInvariant();
        return mode == "fixed_candles" ? mode : "atr_ladder";
    }

    /// <summary>
    /// Closed candles after the entry candle, up to and including the candle that opened at
    /// closedOpenTime. Bars the window holds are counted; where the window starts after the entry,
    /// the count comes from the elapsed time in timeframe steps.
    /// </summary>
    public static int CountClosedCandlesSince(
        IReadOnlyList<OhlcBar> bars,
        DateTimeOffset entryCandleOpenTime,
        DateTimeOffset closedOpenTime,
        int timeframeSeconds)
    {
        if (closedOpenTime <= entryCandleOpenTime)
        {
            return 0;
        }

        if (bars.Count == 0 || bars[0].OpenTime > entryCandleOpenTime)
        {
            return (int)((closedOpenTime - entryCandleOpenTime).TotalSeconds / Math.Max(1, timeframeSeconds));
        }

        return bars.Count(b => b.OpenTime > entryCandleOpenTime && b.OpenTime <= closedOpenTime);
    }

    /// <summary>
    /// Profit of closing a position of the given notional (leverage already applied). A loss never
    /// exceeds the margin behind it, notional / leverage, where an isolated position is liquidated.
    /// </summary>
    public static double ClosePnl(string positionSide, double entry, double exit, double notional, int leverage)
    {
        if (entry <= 0)
        {
            return 0;
        }

        var direction = string.Equals(positionSide, "SHORT", StringComparison.OrdinalIgnoreCase) ? -1 : 1;
        var pnl = notional * (exit - entry) / entry * direction;
        return Math.Max(pnl, -notional / Math.Max(1, leverage));
    }
    /// <summary>
    /// Replays closed bars as the market worker meets them: each bar is evaluated on the
    /// Heikin-Ashi closes of the window the worker fetches, entries are sized on the paper balance
    /// at the bar's close, and exits follow the strategy's exit mode (the ATR ladder on later bars,
    /// or a flip / the fixed candle count). A position still open after the last bar is not counted.
    /// </summary>
    public static BacktestResult Run(IReadOnlyList<OhlcBar> bars, StrategyParams strategy, int leverage, int timeframeSeconds)
    {
        var isFixedCandles = NormalizeExitMode(strategy.ExitMode) == "fixed_candles";
        var indicatorSpan = strategy.RsiEnabled || strategy.RsiSmaEnabled
            ? strategy.RsiPeriod + (strategy.RsiSmaEnabled ? strategy.RsiSmaPeriod : 0) + 100
            : strategy.RsiPeriod;
        var windowSize = Math.Clamp(Math.Max(Math.Max(Math.Max(strategy.SmaSlow, strategy.AlmaLength), indicatorSpan) + 5, 205), 50, 500);
        var ha = HeikinAshiConverter.ToHaOhlc(bars);
        var trades = new List<BacktestTrade>();
        var lastSignal = "HOLD";
        string? side = null;
        AtrLadderPosition? ladder = null;
        double entry = 0, notional = 0, positionPnl = 0, realized = 0;
        var entryIndex = 0;
        int closedTrades = 0, wins = 0;

        void Exit(DateTimeOffset time, double exit, double fraction, string kind, string status, int? step)
        {
            var pnl = ClosePnl(side!, entry, exit, notional * fraction, leverage);
            positionPnl += pnl;
            realized += pnl;
            trades.Add(new BacktestTrade
            {
                Time = time, Side = side == "LONG" ? "SELL" : "BUY", Entry = entry, Exit = exit, Pnl = Math.Round(pnl, 4),
                Kind = kind, PositionSide = side!, Status = status, Step = step, Fraction = step is null ? null : fraction,
            });
            if (ladder is { IsFlat: false })
            {
                return;
            }

            closedTrades++;
            wins += positionPnl > 0 ? 1 : 0;
            side = null;
            ladder = null;
        }

        for (var i = 0; i < bars.Count; i++)
        {
            var bar = bars[i];
            // Resting TP/SL orders work inside the bars that follow the entry bar.
            if (ladder is not null && i > entryIndex && ladder.ApplyBar(bar, ha[i], ha[i - 1]) is { } fill)
            {
                Exit(bar.OpenTime, fill.Exit, fill.Fraction, fill.Kind, fill.Status, fill.Step);
            }

            var window = bars.Skip(Math.Max(0, i + 1 - windowSize)).Take(Math.Min(i + 1, windowSize)).ToList();
            // Entries are sized on a 200-bar trend SMA, so nothing trades before that much history.
            if (window.Count < PositionSizer.TrendSmaPeriod)
            {
                continue;
            }

            var closes = HeikinAshiConverter.ToHaCloses(window);
            var signal = IndicatorEngine.Evaluate(closes, strategy).Signal;
            var wanted = signal == "BUY" ? "LONG" : "SHORT";
            if (isFixedCandles && side is not null)
            {
                if (signal is "BUY" or "SELL" && wanted != side)
                {
                    Exit(bar.OpenTime, bar.Close, 1, "EXIT", "close", null);
                }
                else
                {
                    if (CountClosedCandlesSince(window, bars[entryIndex].OpenTime, bar.OpenTime, timeframeSeconds) >= strategy.ExitCandles)
                    {
                        Exit(bar.OpenTime, bar.Close, 1, "EXIT", "candle_exit", null);
                        lastSignal = "HOLD";
                    }

                    continue;
                }
            }
            else if (!isFixedCandles && signal == lastSignal && side == wanted)
            {
                continue;
            }

            if (signal is not ("BUY" or "SELL") || side == wanted)
            {
                lastSignal = signal;
                continue;
            }

            if (side is not null)
            {
                var rest = ladder?.CloseRemainder(bar.Close, "close");
                Exit(bar.OpenTime, bar.Close, rest?.Fraction ?? 1, "EXIT", "close", rest?.Step);
            }

            side = wanted;
            entry = bar.Close;
            entryIndex = i;
            positionPnl = 0;
            notional = PositionSizer.Compute(signal, closes, PositionSizer.PaperBalanceUsdt, leverage).NotionalUsdt;
            ladder = isFixedCandles ? null : new AtrLadderPosition(side, entry, AtrCalculator.WilderAtr(HeikinAshiConverter.ToHaOhlc(window), 14));
            trades.Add(new BacktestTrade { Time = bar.OpenTime, Side = signal, Entry = entry, Kind = "ENTRY", PositionSide = side, Status = "open" });
            lastSignal = signal;
        }

        return new BacktestResult
        {
            Candles = bars.Count,
            ClosedTrades = closedTrades,
            Wins = wins,
            WinRate = closedTrades == 0 ? 0 : Math.Round((double)wins / closedTrades, 4),
            RealizedPnl = Math.Round(realized, 4),
            Trades = trades,
        };
    }
}
