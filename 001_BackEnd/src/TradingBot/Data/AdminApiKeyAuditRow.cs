/*
 * Holds one audit row that joins a bot, its owner and the checks on its API key.
 */
namespace TradingBot.Data;

/// <summary>
/// Record equality compares all fifteen positional fields, including the masked key text.
/// </summary>
public sealed record AdminApiKeyAuditRow(
    long BotId,
    string BotName,
    long UserId,
    string UserEmail,
    bool LiveTrading,
    bool Sandbox,
    string Symbol,
    string KeyMasked,
    bool PermitsFutures,
    bool WithdrawalsDisabled,
    bool SpotEnabled,
    string Status,
    string? ErrorMessage,
    DateTimeOffset? LastVerifiedAt,
    bool HasStoredKey);
