/*
 * Manages account credentials in the trading database: seeding the first admin, self-registration,
 * admin-created users, login checks, activation and password resets. Emails are trimmed and
 * lower-cased before every lookup or insert, so lookups ignore case and surrounding spaces. One
 * PasswordHasher hashes and verifies everything, and a throwaway object stands in for the user
 * argument. Login methods return null on any mismatch, while creation methods throw
 * ArgumentException on bad input.
 */
using Microsoft.AspNetCore.Identity;
using TradingBot.Data;
using TradingBot.Models;

namespace TradingBot.Security;

public sealed class AuthService
{
    private readonly TradingDatabase database;
    private readonly PasswordHasher<object> hasher = new();

    public AuthService(TradingDatabase database)
    {
        this.database = database;
    }

    public void EnsureAdminSeeded(string email, string password)
    {
        // Seeding runs only when the user table is empty, so repeated startup calls do nothing
        // once any user exists.
        if (database.CountUsers() > 0)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
        {
            throw new InvalidOperationException("ADMIN_EMAIL and ADMIN_PASSWORD are required to seed the first admin.");
        }

        var hash = hasher.HashPassword(new object(), password);
        var admin = database.InsertUser(email.Trim().ToLowerInvariant(), hash, "admin");
        // The new admin's id is passed on so that existing data without an owner can be attached
        // to it.
        database.AssignOrphanDataToUser(admin.Id);
    }

    public UserRecord? Authenticate(string email, string password)
    {
        var user = database.GetUserByEmail(email.Trim().ToLowerInvariant());
        if (user is null || !user.IsActive)
        {
            return null;
        }

        // An unverified account is rejected here even with a correct password, while
        // AuthenticateUnverified leaves out only this check.
        if (!user.EmailVerified)
        {
            return null;
        }

        var result = hasher.VerifyHashedPassword(new object(), user.PasswordHash, password);
        // A SuccessRehashNeeded result also counts as a match, and only Failed rejects the login.
        return result != PasswordVerificationResult.Failed ? user : null;
    }

    /// <summary>Verify password only, without requiring a verified email.</summary>
    public UserRecord? AuthenticateUnverified(string email, string password)
    {
        var user = database.GetUserByEmail(email.Trim().ToLowerInvariant());
        if (user is null || !user.IsActive)
        {
            return null;
        }

        var result = hasher.VerifyHashedPassword(new object(), user.PasswordHash, password);
        return result != PasswordVerificationResult.Failed ? user : null;
    }

    public UserRecord Register(string email, string password, bool acceptedTerms, bool acceptedRisk, string? referralCode)
    {
        // The checks run in order (consent, presence, length, duplicate email), and the first one
        // that fails throws.
        if (!acceptedTerms || !acceptedRisk)
        {
            throw new ArgumentException("You must accept the Terms and Risk disclosure.");
        }

        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
        {
            throw new ArgumentException("Email and password are required.");
        }

        // Length counts UTF-16 chars, so "1234567" fails and "12345678" passes.
        if (password.Length < 8)
        {
            throw new ArgumentException("Password must be at least 8 characters.");
        }

        var normalizedEmail = email.Trim().ToLowerInvariant();
        if (database.GetUserByEmail(normalizedEmail) is not null)
        {
            throw new ArgumentException("An account with that email already exists.");
        }

        long? referredBy = null;
        // An empty or unknown referral code is dropped, and the user is still registered with no
        // referrer.
        var code = TradingBot.Billing.ReferralCodes.Normalize(referralCode);
        if (!string.IsNullOrEmpty(code))
        {
            var referrer = database.GetUserByReferralCode(code);
            if (referrer is not null)
            {
                referredBy = referrer.Id;
            }
        }

        var hash = hasher.HashPassword(new object(), password);
        return database.InsertRegisteredUser(normalizedEmail, hash, DateTimeOffset.UtcNow, referredBy);
    }

    public UserRecord CreateUser(string email, string password, string role)
    {
        // The role is normalized first, so " Admin " is accepted and stored as "admin".
        role = role.Trim().ToLowerInvariant();
        if (role is not ("admin" or "user"))
        {
            throw new ArgumentException("Role must be admin or user.");
        }

        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
        {
            throw new ArgumentException("Email and password are required.");
        }

        if (password.Length < 8)
        {
            throw new ArgumentException("Password must be at least 8 characters.");
        }

        var hash = hasher.HashPassword(new object(), password);
        // Unlike Register, this path does no duplicate-email lookup before it inserts.
        return database.InsertUser(email.Trim().ToLowerInvariant(), hash, role);
    }

    public UserRecord? SetActive(long id, bool isActive)
    {
        return database.SetUserActive(id, isActive);
    }

    public UserRecord? ResetPassword(long id, string password)
    {
        // A reset applies only the eight-character minimum, not the presence check used by
        // Register and CreateUser.
        if (password.Length < 8)
        {
            throw new ArgumentException("Password must be at least 8 characters.");
        }

        var hash = hasher.HashPassword(new object(), password);
        return database.SetUserPassword(id, hash);
    }
}
