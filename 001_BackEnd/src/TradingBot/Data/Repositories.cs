/*
 * Defines two immutable positional records that carry row data: one affiliate payout, and one user
 * row combined with referrer, plan, subscription and bot-count fields.
 */
namespace TradingBot.Data
{
    /// <summary>
    /// TxHash and Note are nullable, so a payout record can exist without either.
    /// </summary>
    public sealed record AffiliatePayoutRecord(
        long Id,
        long UserId,
        string UserEmail,
        decimal Amount,
        string Currency,
        string? TxHash,
        string? Note,
        string Status,
        DateTimeOffset CreatedAt);

    /// <summary>
    /// As a record, two rows are equal only when all thirteen fields match.
    /// </summary>
    public sealed record AdminUserRow(
        long Id,
        string Email,
        string Role,
        bool IsActive,
        DateTimeOffset CreatedAt,
        bool EmailVerified,
        string ReferralCode,
        long? ReferredByUserId,
        string? ReferredByEmail,
        string? PlanCode,
        string? SubscriptionStatus,
        DateTimeOffset? CurrentPeriodEnd,
        int BotCount);
}
