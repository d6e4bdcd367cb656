/*
 * Declares record shapes for commission levels and referral tree nodes.
 */
namespace TradingBot.Data;

public sealed record CommissionLevelRow(int Level, decimal Percent, bool IsEnabled);

public sealed record ReferralNode(long Id, string Email, string ReferralCode, long ReferredByUserId, int Depth);
