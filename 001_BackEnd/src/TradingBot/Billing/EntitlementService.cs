/*
 * Decides how many bots a user may run and whether live trading is allowed. ForUser loads the user
 * and subscription, and once a paid period has passed it stores an "expired" status and disables
 * live bots. It then looks up the plan and passes everything to EntitlementRules.Resolve, which
 * only computes. RejectBotCreate and RejectLive both go through ForUser, so either one may save
 * that expiry.
 */
using System.Text.RegularExpressions;
using TradingBot.Data;

namespace TradingBot.Billing;

/// <summary>
/// Plan limits given to Resolve; without an active paid plan they are replaced by free defaults of
/// one bot and no live trading.
/// </summary>
public sealed record PlanSnapshot(string Code, int MaxBots, bool LiveTradingAllowed);

public sealed record Entitlements(
    string PlanCode,
    int MaxBots,
    bool LiveTradingAllowed,
    bool GeoBlocked,
    string Status);

/// <summary>
/// Central entitlement rules: active paid subscription (or admin) unlocks bots and live trading.
/// </summary>
public static partial class EntitlementRules
{
    public const string FreeCode = "free";
    public const string TraderCode = "trader";
    private static readonly HashSet<string> PaidStatuses = new(StringComparer.OrdinalIgnoreCase) { "active", "trialing" };

    /// <summary>
    /// A lowercase letter or digit comes first, then up to 31 letters, digits, underscores or
    /// hyphens, for 1 to 32 characters in all.
    /// </summary>
    [GeneratedRegex("^[a-z0-9][a-z0-9_-]{0,31}$")]
    private static partial Regex PlanCodePattern();

    /// <summary>
    /// Validates a plan create/update payload. Returns null on success (the normalized code
    /// is passed back through <paramref name="normalizedCode"/>), or a human-readable error message.
    /// </summary>
    public static string? ValidatePlanInput(string? rawCode, decimal priceMonth, decimal priceYear, int maxBots, out string normalizedCode)
    {
        // The code is trimmed and lowercased before matching, so " Pro-1 " becomes "pro-1" and
        // passes; a null code becomes empty and fails the next check.
        normalizedCode = (rawCode ?? "").Trim().ToLowerInvariant();
        if (string.IsNullOrWhiteSpace(normalizedCode) || !PlanCodePattern().IsMatch(normalizedCode))
        {
            return "Plan code must be 1–32 lowercase letters, numbers, hyphens, or underscores.";
        }

        if (maxBots is < 1 or > 1000)
        {
            return "Bot limit must be between 1 and 1000.";
        }

        if (priceMonth < 0 || priceYear < 0)
        {
            return "Pricing cannot be negative.";
        }

        // Only the 'free' plan may be without a price; every other plan must have a
        // billable price so it never silently behaves like free.
        if (!string.Equals(normalizedCode, FreeCode, StringComparison.OrdinalIgnoreCase)
            && priceMonth <= 0
            && priceYear <= 0)
        {
            return "Paid plans must have a Monthly or Annual price greater than 0.";
        }

        return null;
    }

    public static Entitlements Resolve(
        string? role,
        PlanSnapshot? plan,
        string? subscriptionStatus,
        bool geoBlocked,
        DateTimeOffset? currentPeriodEnd = null,
        DateTimeOffset? now = null)
    {
        var isAdmin = string.Equals(role, "admin", StringComparison.OrdinalIgnoreCase);
        var utcNow = now ?? DateTimeOffset.UtcNow;
        // A non-null currentPeriodEnd in the past means the subscription has lapsed even if the
        // row still says `active`.
        var periodEnded = currentPeriodEnd.HasValue && currentPeriodEnd.Value < utcNow;
        var activePaid = plan is not null
            && !string.Equals(plan.Code, FreeCode, StringComparison.OrdinalIgnoreCase)
            && PaidStatuses.Contains(subscriptionStatus ?? "")
            && !periodEnded;

        // Example: plan "trader" with status "active" but a period that ended yesterday gives
        // periodEnded true, so the free defaults apply and the returned status is "expired".
        var effective = activePaid ? plan! : new PlanSnapshot(FreeCode, 1, false);
        // Admins get no practical bot limit but still report the code of their effective plan.
        var maxBots = isAdmin ? int.MaxValue : effective.MaxBots;
        // Geo blocking overrides both the admin role and the plan, so no user in a denied country
        // gets live trading.
        var live = (isAdmin || effective.LiveTradingAllowed) && !geoBlocked;

        return new Entitlements(
            effective.Code,
            maxBots,
            live,
            geoBlocked,
            periodEnded ? "expired" : subscriptionStatus ?? "none");
    }
}

public sealed class EntitlementService
{
    private readonly TradingDatabase _db;

    public EntitlementService(TradingDatabase database) => _db = database;

    public Entitlements ForUser(long userId, string? ipCountry)
    {
        // A missing user throws instead of falling back to free entitlements.
        var user = _db.GetUserById(userId) ?? throw new InvalidOperationException("User not found.");
        var sub = _db.GetSubscription(userId);

        // Once the paid period has lapsed, mark expired and drop live bots.
        if (sub?.CurrentPeriodEnd is { } renewalEnd
            && renewalEnd < DateTimeOffset.UtcNow
            && sub.Status is "active" or "trialing")
        {
            // Rewrites the row with the same plan, period end, country, provider and invoice id,
            // changing only the status.
            _db.UpsertSubscription(
                userId,
                sub.PlanId,
                "expired",
                sub.CurrentPeriodEnd,
                sub.BillingCountry,
                sub.PaymentProvider,
                sub.NowPaymentsInvoiceId);
            _db.DisableLiveBots(userId);
            // Rereads the row so the status passed to Resolve is the stored "expired" value rather
            // than the old one.
            sub = _db.GetSubscription(userId);
        }

        var plan = sub is null
            ? _db.GetPlanByCode(EntitlementRules.FreeCode)
            : _db.GetPlanByCode(sub.PlanCode);

        var geoBlocked = GeoRestriction.IsLiveBlocked(sub?.BillingCountry, ipCountry);
        return EntitlementRules.Resolve(
            user.Role,
            plan,
            sub?.Status,
            geoBlocked,
            sub?.CurrentPeriodEnd);
    }

    public string? RejectBotCreate(long userId, string? ipCountry)
    {
        var ent = ForUser(userId, ipCountry);
        var count = _db.CountBots(userId);
        // Rejects at the limit, not just above it: on the free plan with one existing bot, count 1
        // >= 1 blocks a second.
        if (count >= ent.MaxBots)
        {
            return $"Your {ent.PlanCode} plan allows {ent.MaxBots} bot(s). Upgrade to add more.";
        }

        return null;
    }

    public string? RejectLive(long userId, bool wantLive, string? ipCountry)
    {
        if (!wantLive)
        {
            return null;
        }

        // Turning live trading off never loads entitlements; when live is requested, the region
        // message takes precedence over the plan message.
        var ent = ForUser(userId, ipCountry);
        if (ent.GeoBlocked)
        {
            return "Live trading is not available in your region.";
        }

        if (!ent.LiveTradingAllowed)
        {
            return "Live trading requires an active paid plan with live trading enabled.";
        }

        return null;
    }
}
