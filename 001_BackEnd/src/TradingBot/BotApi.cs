/*
 * Declares the request bodies for admin operations and registers the minimal-API endpoints for
 * sign-up and password emails, plan listing, NowPayments crypto billing, referrals and commission
 * levels. MapCommercial works out the public frontend base URL and the development flag once, and
 * the handlers that build email or referral links capture both. Each handler gets its services
 * from dependency injection. Admin-only routes check AuthHelpers.IsAdmin inside the handler and
 * return 403. One-time tokens are written by CreateAuthToken with a purpose string and read back
 * by ConsumeAuthToken, which checks that purpose. UserPayload shapes a user record and its
 * entitlements for callers.
 */
using System.Security.Claims;
using TradingBot.Billing;
using TradingBot.Data;
using TradingBot.Security;
using TradingBot.Trading;
using TradingBot.Models;

namespace TradingBot;

/// <summary>
/// Body for creating a plan. When the client omits them, MaxBots defaults to 1 and both prices bind
/// to 0.
/// </summary>
public sealed class AdminCreatePlanRequest
{
    public string Code { get; set; } = "";
    public int MaxBots { get; set; } = 1;
    public decimal PriceMonth { get; set; }
    public decimal PriceYear { get; set; }
    public bool LiveTradingAllowed { get; set; }
}

/// <summary>
/// The prices are plain decimals, so they always bind (0 when absent). MaxBots and
/// LiveTradingAllowed are nullable, so a request can leave them out.
/// </summary>
public sealed class AdminUpdatePlanPricingRequest
{
    public decimal PriceMonth { get; set; }
    public decimal PriceYear { get; set; }
    public int? MaxBots { get; set; }
    public bool? LiveTradingAllowed { get; set; }
}

public sealed class AdminToggleBotRequest
{
    public bool Enabled { get; set; }
}

/// <summary>
/// PlanCode defaults to "free". ExpiresAt is optional.
/// </summary>
public sealed class AdminUserPlanRequest
{
    public string PlanCode { get; set; } = "free";
    public DateTimeOffset? ExpiresAt { get; set; }
}

public sealed class AdminUserStatusRequest
{
    public bool IsActive { get; set; }
    public string? Role { get; set; }
}

public sealed class AdminResetPasswordRequest
{
    public string Password { get; set; } = "";
}

/// <summary>
/// Currency defaults to "USDT" when the body does not set it.
/// </summary>
public sealed class AdminAffiliatePayoutRequest
{
    public long UserId { get; set; }
    public decimal Amount { get; set; }
    public string Currency { get; set; } = "USDT";
    public string? TxHash { get; set; }
    public string? Note { get; set; }
}

/// <summary>
/// Defaults apply when fields are omitted: BTCUSDT on 1m, leverage 5, ISOLATED margin.
/// </summary>
public sealed class AdminGlobalStrategyRequest
{
    public long StrategyId { get; set; }
    public string Symbol { get; set; } = "BTCUSDT";
    public string Timeframe { get; set; } = "1m";
    public int Leverage { get; set; } = 5;
    public string MarginMode { get; set; } = "ISOLATED";
}

public static class CommercialEndpoints
{
    public static void MapCommercial(this WebApplication app)
    {
        // Takes the first non-blank value in this order: three configuration keys, then
        // FrontendUrl, then the PUBLIC_APP_URL environment variable, falling back to the localhost
        // dev server. The trailing '/' is trimmed, so a configured value ending in "/" still gives
        // a single slash in "{appUrl}/verify".
        var appUrl = (EnvFile.FirstNonEmpty(
                          app.Configuration["PUBLIC_APP_URL"],
                          app.Configuration["App:FrontendUrl"],
                          app.Configuration["EmailSettings:FrontendUrl"],
                          app.Configuration["FrontendUrl"],
                          System.Environment.GetEnvironmentVariable("PUBLIC_APP_URL"))
                      ?? "http://localhost:5173").TrimEnd('/');
        // Decides whether responses include development-only details, such as the raw verify token
        // and mail errors.
        var isDev = app.Environment.IsDevelopment();

        // Registers the user, issues a 48-hour "verify" token and emails a link. Registration
        // still returns 200 when the mail fails; the response reports that through emailSent.
        app.MapPost("/api/auth/register", async (RegisterRequest request, AuthService auth, TradingDatabase db, MailSender mail) =>
        {
            try
            {
                // Null email or password become empty strings, so AuthService does the validation.
                // Any exception it throws becomes a 400 carrying the exception message.
                var user = auth.Register(request.Email ?? "", request.Password ?? "", request.AcceptedTerms, request.AcceptedRisk, request.ReferralCode);
                var token = db.CreateAuthToken(user.Id, "verify", TimeSpan.FromHours(48));
                var link = $"{appUrl}/verify?token={token}";
                var from = mail.FromName;
                var sent = await mail.SendAsync(user.Email, $"Verify your {from} email", $"Open this link to verify your account:\n{link}");
                // devVerifyUrl holds the bare token, and only when sending failed in development.
                // The warning shows the mailer's last error in development and a generic support
                // message otherwise.
                return Results.Ok(new
                {
                    ok = true,
                    user.Email,
                    emailSent = sent,
                    devVerifyUrl = !sent && isDev ? token : null,
                    emailWarning = !sent
                        ? (isDev
                            ? (mail.LastError ?? "Email delivery failed. Use the dev link below to verify.")
                            : "Verification email could not be sent. Please contact support.")
                        : null,
                });
            }
            catch (Exception ex) { return Results.BadRequest(new { error = ex.Message }); }
        }).AllowAnonymous();

        // RequireAuthorization only ensures the caller is signed in. The admin role is checked
        // here by hand.
        app.MapPost("/api/auth/test-email", async (TestEmailRequest request, ClaimsPrincipal principal, MailSender mail) =>
        {
            if (!AuthHelpers.IsAdmin(principal))
                return Results.Json(new { error = "Admin only." }, statusCode: StatusCodes.Status403Forbidden);

            if (string.IsNullOrWhiteSpace(request.To))
                return Results.BadRequest(new { error = "Destination email is required." });

            var to = request.To.Trim();
            var (ok, error) = await mail.SendTestEmailAsync(to);
            return Results.Ok(new { ok, to, error });
        }).RequireAuthorization();

        app.MapPost("/api/auth/verify-email", (VerifyEmailRequest request, TradingDatabase db) =>
        {
            var token = db.ConsumeAuthToken(request.Token ?? "");
            // Also checking the purpose means a "reset" token cannot be used to verify an email.
            if (token is null || token.Value.Purpose != "verify")
                return Results.BadRequest(new { error = "Invalid or expired verification link." });
            db.MarkEmailVerified(token.Value.UserId);
            return Results.Ok(new { ok = true });
        }).AllowAnonymous();

        // Looks the email up after trimming and lowercasing it. Outside development the reply is
        // the same ok=true whether or not the account exists. In development it also reports
        // whether the mail was sent.
        app.MapPost("/api/auth/forgot-password", async (ForgotPasswordRequest request, TradingDatabase db, MailSender mail) =>
        {
            var user = db.GetUserByEmail((request.Email ?? "").Trim().ToLowerInvariant());
            if (user is not null)
            {
                // Reset tokens last 2 hours, against 48 for verification.
                var token = db.CreateAuthToken(user.Id, "reset", TimeSpan.FromHours(2));
                var link = $"{appUrl}/reset-password?token={token}";
                var from = mail.FromName;
                var sent = await mail.SendAsync(user.Email, $"Reset your {from} password", $"Open this link to choose a new password:\n{link}");
                if (isDev)
                    return Results.Ok(new { ok = true, emailSent = sent, emailError = sent ? null : mail.LastError });
            }
            return Results.Ok(new { ok = true });
        }).AllowAnonymous();

        app.MapPost("/api/auth/reset-password", (ResetPasswordRequest request, AuthService auth, TradingDatabase db) =>
        {
            // The token must carry the "reset" purpose. Errors from ResetPassword, such as a
            // rejected password, become 400 with the exception message.
            var token = db.ConsumeAuthToken(request.Token ?? "");
            if (token is null || token.Value.Purpose != "reset")
                return Results.BadRequest(new { error = "Invalid or expired reset link." });
            try { auth.ResetPassword(token.Value.UserId, request.Password ?? ""); return Results.Ok(new { ok = true }); }
            catch (Exception ex) { return Results.BadRequest(new { error = ex.Message }); }
        }).AllowAnonymous();

        app.MapGet("/api/plans", (TradingDatabase db) =>
        {
            var rows = db.ListPlanRows();
            // Returns an object keyed by plan code. ToDictionary throws if two rows share a code.
            var legacy = rows.ToDictionary(p => p.Code, p => new { p.Code, p.MaxBots, p.LiveTradingAllowed, p.PriceMonth, p.PriceYear });
            return Results.Ok(legacy);
        }).AllowAnonymous();

        app.MapGet("/api/billing/config", (NowPaymentsBillingService nowPayments, TradingDatabase db) =>
        {
            // Uses the "trader" plan if it exists, otherwise the first plan whose code is not
            // "free" (ignoring case). If neither exists, the prices fall back to the ones
            // configured on the NowPayments service.
            var professionalPlan = db.GetPlanRow("trader") ?? db.ListPlanRows().FirstOrDefault(p => !string.Equals(p.Code, "free", StringComparison.OrdinalIgnoreCase));
            return Results.Ok(new
            {
                nowpaymentsConfigured = nowPayments.IsConfigured,
                priceMonth = professionalPlan?.PriceMonth ?? nowPayments.PriceMonth,
                priceYear = professionalPlan?.PriceYear ?? nowPayments.PriceYear,
            });
        }).AllowAnonymous();

        app.MapPost("/api/billing/nowpayments/invoice", async (
            CryptoInvoiceRequest request,
            ClaimsPrincipal principal,
            TradingDatabase db,
            NowPaymentsBillingService nowPayments,
            CancellationToken ct) =>
        {
            var user = db.GetUserById(AuthHelpers.RequireUserId(principal));
            if (user is null)
                return Results.Unauthorized();
            try
            {
                // Interval defaults to "month". A failure to create the invoice becomes a 400 with
                // the exception message.
                var result = await nowPayments.CreateInvoiceUrlAsync(user.Id, user.Email, request.Interval ?? "month", ct, request.PlanCode);
                return Results.Ok(new { invoiceUrl = result.InvoiceUrl, orderId = result.OrderId, invoiceId = result.InvoiceId });
            }
            catch (Exception ex)
            {
                return Results.BadRequest(new { error = ex.Message });
            }
        }).RequireAuthorization();

        // Reads the body as raw text instead of binding a model, and passes it with the
        // x-nowpayments-sig header to HandleIpnAsync. Any exception becomes a 400, and success
        // returns ok=true.
        app.MapPost("/api/billing/nowpayments/ipn", async (HttpRequest http, NowPaymentsBillingService nowPayments) =>
        {
            using var reader = new StreamReader(http.Body);
            var rawBody = await reader.ReadToEndAsync();
            var sig = http.Headers["x-nowpayments-sig"].ToString();

            try
            {
                await nowPayments.HandleIpnAsync(rawBody, sig);
                return Results.Ok(new { ok = true });
            }
            catch (Exception ex)
            {
                return Results.BadRequest(new { error = ex.Message });
            }
        }).AllowAnonymous();
        // order_id and np_id bind from the query string. The lookup is limited to the signed-in
        // user's id, and a null result is returned as 404.
        app.MapGet("/api/billing/nowpayments/status", async (
            string? order_id,
            string? np_id,
            ClaimsPrincipal principal,
            NowPaymentsBillingService nowPayments,
            CancellationToken ct) =>
        {
            if (string.IsNullOrWhiteSpace(order_id))
                return Results.BadRequest(new { error = "order_id is required." });
            var userId = AuthHelpers.RequireUserId(principal);
            var order = await nowPayments.SyncAndGetOrderStatusAsync(userId, order_id, np_id, ct);
            if (order is null)
                return Results.NotFound(new { error = "Order not found." });
            return Results.Ok(new
            {
                orderId = order.OrderId,
                paymentStatus = order.PaymentStatus,
                isProcessed = order.IsProcessed,
                actuallyPaid = order.ActuallyPaid,
                payAmount = order.PayAmount,
                payCurrency = order.PayCurrency,
                priceAmount = order.PriceAmount,
                priceCurrency = order.PriceCurrency,
                interval = order.Interval,
                createdAt = order.CreatedAt,
                updatedAt = order.UpdatedAt,
            });
        }).RequireAuthorization();

        // Builds the caller's referral summary. directCount comes from its own query, while
        // totalDownline is just the size of the list ListDownline returns. truncated is always
        // false.
        app.MapGet("/api/referrals", (ClaimsPrincipal principal, TradingDatabase db) =>
        {
            var user = db.GetUserById(AuthHelpers.RequireUserId(principal));
            if (user is null) return Results.Unauthorized();
            var downline = db.ListDownline(user.Id);
            return Results.Ok(new
            {
                user.ReferralCode,
                referralLink = appUrl + "/?ref=" + user.ReferralCode,
                directCount = db.CountDirectReferrals(user.Id),
                totalDownline = downline.Count,
                tree = downline.Select(n => new { n.Id, n.Email, depth = n.Depth, n.ReferralCode }),
                truncated = false,
            });
        }).RequireAuthorization();

        // Admin only; returns every commission level row.
        app.MapGet("/api/admin/commission-levels", (ClaimsPrincipal principal, TradingDatabase db) =>
        {
            if (!AuthHelpers.IsAdmin(principal))
                return Results.Json(new { error = "Admin only." }, statusCode: StatusCodes.Status403Forbidden);
            return Results.Ok(db.ListCommissionLevels());
        }).RequireAuthorization();

        app.MapPut("/api/admin/commission-levels", (CommissionLevelRequest request, ClaimsPrincipal principal, TradingDatabase db) =>
        {
            if (!AuthHelpers.IsAdmin(principal))
                return Results.Json(new { error = "Admin only." }, statusCode: StatusCodes.Status403Forbidden);
            // Both bounds are inclusive: Level must be 1 to 20 and Percent 0 to 100. After the
            // upsert, the full updated list is returned.
            if (request.Level is < 1 or > 20)
                return Results.BadRequest(new { error = "Level must be 1–20." });
            if (request.Percent is < 0m or > 100m)
                return Results.BadRequest(new { error = "Percent must be 0–100." });
            db.UpsertCommissionLevel(request.Level, request.Percent, request.IsEnabled);
            return Results.Ok(db.ListCommissionLevels());
        }).RequireAuthorization();
    }

    /// <summary>
    /// An unlimited bot allowance, stored as int.MaxValue, is sent as null. paymentProvider falls
    /// back to "nowpayments" when there is no subscription or it has no provider.
    /// </summary>
    public static object UserPayload(UserRecord user, Entitlements entitlements, int botCount, SubscriptionRow? sub = null)
        => new
        {
            user.Id,
            user.Email,
            user.Role,
            plan = entitlements.PlanCode,
            maxBots = entitlements.MaxBots == int.MaxValue ? (int?)null : entitlements.MaxBots,
            botCount,
            entitlements.LiveTradingAllowed,
            entitlements.GeoBlocked,
            referralCode = user.ReferralCode,
            status = entitlements.Status,
            subscriptionEnd = sub?.CurrentPeriodEnd,
            paymentProvider = sub?.PaymentProvider ?? "nowpayments",
        };
}
