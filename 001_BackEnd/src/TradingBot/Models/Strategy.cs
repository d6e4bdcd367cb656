/*
 * Carries strategy indicator settings and the signal that an evaluation produces.
 */
namespace TradingBot.Models;

public sealed class StrategyParams
{
    /// <summary>
    /// Every indicator toggle defaults to off, and CombineMode is a free string that defaults to
    /// AND.
    /// </summary>
    public bool SmaEnabled { get; set; }
    public bool AlmaEnabled { get; set; }
    public bool RsiEnabled { get; set; }
    public bool RsiSmaEnabled { get; set; }
    public string CombineMode { get; set; } = "AND";

    public int SmaFast { get; set; } = 5;
    public int SmaSlow { get; set; } = 20;
    public int AlmaLength { get; set; } = 9;
    public double AlmaOffset { get; set; } = 0.85;
    public double AlmaSigma { get; set; } = 6.0;
    public int RsiPeriod { get; set; } = 14;
    public double RsiOversold { get; set; } = 30;
    public double RsiOverbought { get; set; } = 70;
    public int RsiSmaPeriod { get; set; } = 14;
    /// <summary>
    /// Defaults to the ATR ladder exit, with ExitCandles kept alongside at 3.
    /// </summary>
    public string ExitMode { get; set; } = "atr_ladder";
    public int ExitCandles { get; set; } = 3;
}

public sealed class SignalResult
{
    /// <summary>
    /// A new result means HOLD with empty value and flag maps, and its properties are init-only, so
    /// a result is fixed once built.
    /// </summary>
    public string Signal { get; init; } = "HOLD";
    public Dictionary<string, double> Values { get; init; } = new();
    public Dictionary<string, bool> BullishFlags { get; init; } = new();
    public Dictionary<string, bool> BearishFlags { get; init; } = new();
    public string? Warning { get; init; }
}
