/*
 * Stores the account fields of a portal user.
 */
namespace TradingBot.Models;

/// <summary>Persisted portal user.</summary>
public sealed class UserRecord
{
    public long Id { get; set; }
    public string Email { get; set; } = "";
    public string PasswordHash { get; set; } = "";
    /// <summary>
    /// New records default to role user, active and email-verified unless set otherwise.
    /// </summary>
    public string Role { get; set; } = "user";
    public bool IsActive { get; set; } = true;
    public bool EmailVerified { get; set; } = true;
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? AcceptedTermsAt { get; set; }
    public long? ReferredByUserId { get; set; }
    public string ReferralCode { get; set; } = "";
}
