namespace TradingBot.Exchange;

/// <summary>
/// Snapshot of a Binance API key's permissions (testnet or live).
/// </summary>
public sealed record BinanceApiRestrictions(
    bool PermitsFutures,
    bool WithdrawalsDisabled,
    bool SpotEnabled,
    bool IpRestricted,
    string Status,
    string ErrorMessage);
