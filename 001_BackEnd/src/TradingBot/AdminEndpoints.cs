/*
 * Registers the admin HTTP API on the minimal-API app: runtime telemetry, global PnL metrics, an
 * emergency halt, bot listing and toggling, user plan, status and password changes, payment
 * transactions, affiliate payouts, logs, plan management, exchange API-key audits and a global
 * strategy that is pushed to customer bots. Every route requires an authenticated caller, and
 * every handler first checks AuthHelpers.IsAdmin and returns a 403 JSON error before reading or
 * changing anything. Handlers read persisted rows from TradingDatabase and live per-bot data from
 * BotRuntimeState.Snapshot. After a bot row changes in the database, the handler reloads or
 * receives the row and passes it to UpsertBotShell so the runtime view follows the database.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.Authorization;
using TradingBot.Data;
using TradingBot.Exchange;
using TradingBot.Models;
using TradingBot.Security;
using TradingBot.Trading;

namespace TradingBot;

/// <summary>
/// Holds only the extension method that maps the routes plus the two shared plan handlers; it keeps
/// no state of its own.
/// </summary>
public static class AdminEndpoints
{
    /// <summary>
    /// Maps each admin route onto the app in one pass; each lambda gets its services and request
    /// body from dependency injection and model binding per request.
    /// </summary>
    public static void MapAdminEndpoints(this WebApplication app)
    {
        app.MapGet("/api/admin/telemetry", (
            ClaimsPrincipal principal,
            BotRuntimeState state,
            BinanceFuturesClient exchange,
            BinanceTimeSync timeSync,
            TradingDatabase db) =>
        {
            // The admin check runs before any state is read, so a non-admin caller gets 403 and no
            // telemetry values.
            if (!AuthHelpers.IsAdmin(principal)) return Results.Json(new { error = "Admin only." }, statusCode: 403);

            // Snapshot returns a tuple; only the running flag and the bot list named logs are used
            // here, and the signals element is ignored.
            var (running, logs, signals) = state.Snapshot();
            // Counts only snapshots whose Enabled flag is set, while runningBots below reports the
            // full list length, so the two numbers differ when disabled bots are still held in
            // memory.
            int runningCount = logs.Count(b => b.Enabled);

            // Each limiter value is read through its own property, and these reads feed both the
            // JSON fields and the state label below.
            int usedWeight = exchange.RateLimiter.UsedWeight;
            int limitTotal = exchange.RateLimiter.LimitPerMinute;
            int softLimit = exchange.RateLimiter.SoftLimit;
            bool shouldThrottle = exchange.RateLimiter.ShouldThrottle;
            double blockedSeconds = exchange.RateLimiter.BlockedSecondsRemaining;

            // A remaining block takes priority over throttling: with blockedSeconds 12.5 and
            // shouldThrottle true the label is cooling_down; with 0 and true it is throttled; with
            // 0 and false it is healthy.
            string limiterState = blockedSeconds > 0 ? "cooling_down" : (shouldThrottle ? "throttled" : "healthy");

            // globalPaused is the inverse of the running flag from the snapshot, the two clock
            // offsets come from OffsetMs with false and true, and endpointUsed is a fixed string.
            return Results.Ok(new
            {
                globalPaused = !running,
                globalRateLimited = state.GlobalRateLimited,
                usedWeight = usedWeight,
                softLimit = softLimit,
                limitPerMinute = limitTotal,
                shouldThrottle = shouldThrottle,
                blockedSecondsRemaining = blockedSeconds,
                timeOffsetMs = timeSync.OffsetMs(false),
                timeOffsetMsTestnet = timeSync.OffsetMs(true),
                limiterState = limiterState,
                endpointUsed = "Primary / Direct",
                runningBots = logs.Count,
                runningBotsEnabled = runningCount
            });
        }).RequireAuthorization();

        // Estimates the unrealized PnL across all running bots from their ladder entry and current
        // price, then hands that total to the database, which builds the returned metrics object.
        app.MapGet("/api/admin/metrics/global", (ClaimsPrincipal principal, BotRuntimeState state, LadderStateStore ladder, TradingDatabase db) =>
        {
            if(!AuthHelpers.IsAdmin(principal))return Results.Json(new { error = "Admin only." }, statusCode: 403);
            // Only the bot snapshots are needed here; the running flag and signals are discarded.
            var (_, snapshots, _) = state.Snapshot();
            // Starts at zero, so with no snapshots or no ladder entries the database receives 0 as
            // the unrealized total.
            decimal aggregateUnrealized = 0m;

            foreach (var snap in snapshots)
            {
                // Bots without a ladder record, or with an entry price of zero or less, add
                // nothing; the positive entry also keeps the division below away from zero.
                if (ladder.TryGet(snap.BotId, out var rung) && rung.Entry > 0)
                {
                    // Prefers the mark price, falls back to the last price, and uses 0 when both
                    // are null, which skips the bot in the check below.
                    double mark = snap.MarkPrice ?? snap.Price ?? 0;
                    if (mark > 0)
                    {
                        // A side of LONG or BUY in any letter case counts as long; any other
                        // value, including null, is treated as short.
                        bool isLong = string.Equals(rung.Side, "LONG", StringComparison.OrdinalIgnoreCase) ||
                                      string.Equals(rung.Side, "BUY", StringComparison.OrdinalIgnoreCase);
                        // The difference is oriented so profit is positive for both sides: a short
                        // with entry 100 and mark 95 gives +5.
                        double rawDiff = isLong ? mark - rung.Entry : rung.Entry - mark;
                        // Converts the move to a fraction of entry: long entry 100, mark 105 gives
                        // 5 / 100 = 0.05.
                        double pctDiff = rawDiff / rung.Entry;
                        // The available balance serves as the position size; when it is null, 100
                        // is assumed, so the 0.05 move above adds 5 USDT, or 10 USDT with a
                        // balance of 200.
                        double allocation = snap.AvailableBalance ?? 100.0;
                        double estUsdtPnl = pctDiff * allocation;
                        // The double estimate is converted to decimal per bot and summed;
                        // Convert.ToDecimal throws OverflowException for NaN, infinity or values
                        // outside the decimal range.
                        aggregateUnrealized += Convert.ToDecimal(estUsdtPnl);
                    }
                }
            }

            // Passes the unrealized total into the database call, which returns the object sent to
            // the client as is.
            var res = db.GetGlobalPnlAndVolumeMetrics(aggregateUnrealized);
            return Results.Ok(res);
        }).RequireAuthorization();

        app.MapPost("/api/admin/emergency-halt", (ClaimsPrincipal principal, BotRuntimeState state, TradingDatabase db) =>
        {
            if(!AuthHelpers.IsAdmin(principal))return Results.Json(new { error = "Admin only." }, statusCode: 403);
            // The database halt runs first and its return value is the count reported to the
            // caller, independent of how many bots are held in memory.
            int count = db.AdminEmergencyHaltAllBots();
            
            var (_, snaps, _) = state.Snapshot();
            // Sets Enabled to false on each bot object returned by Snapshot, after the database
            // halt.
            foreach (var snap in snaps)
            {
                snap.Enabled = false;
            }
            
            return Results.Ok(new { success = true, stopped = count, message = $"Emergency halt activated. {count} bot(s) stopped." });
        }).RequireAuthorization();

        // Lists every bot from the database and adds live health, price and signal fields from the
        // runtime snapshot when that bot has one.
        app.MapGet("/api/admin/bots", (ClaimsPrincipal principal, BotRuntimeState state, TradingDatabase db) =>
        {
            if (!AuthHelpers.IsAdmin(principal)) return Results.Json(new { error = "Admin only." }, statusCode: 403);

            var bots = db.ListAdminBots();
            var (_, snapshots, _) = state.Snapshot();
            // Indexes snapshots by BotId for lookup per database row; ToDictionary throws
            // ArgumentException if two snapshots share a BotId.
            var liveDict = snapshots.ToDictionary(s => s.BotId);

            // Select is lazy, so the projection runs when the result is serialized into the
            // response.
            var results = bots.Select(b =>
            {
                // The return value is ignored; for a bot with no snapshot live stays null, its
                // live fields serialize as null and HealthStatus falls back to idle.
                liveDict.TryGetValue(b.Id, out var live);

                return new
                {
                    b.Id,
                    b.Name,
                    b.Symbol,
                    b.Timeframe,
                    b.Enabled,
                    b.LiveTrading,
                    b.Sandbox,
                    b.Leverage,
                    b.MarginMode,
                    b.StopLossPct,
                    b.TakeProfitPct,
                    b.StrategyName,
                    b.UserId,
                    b.UserEmail,
                    b.LastSignal,
                    b.UpdatedAt,
                    HealthStatus = live?.HealthStatus ?? "idle",
                    Price = live?.Price,
                    MarkPrice = live?.MarkPrice,
                    Signal = live?.Signal,
                    Warning = live?.Warning,
                    Error = live?.Error,
                    LastUpdate = live?.LastUpdate
                };
            });

            return Results.Ok(results);
        }).RequireAuthorization();

        app.MapPost("/api/admin/bots/{id:long}/toggle", (long id, AdminToggleBotRequest request, ClaimsPrincipal principal, BotRuntimeState state, TradingDatabase db) =>
        {
            if (!AuthHelpers.IsAdmin(principal)) return Results.Json(new { error = "Admin only." }, statusCode: 403);

            // Writes the requested Enabled value first, so the reload below reads the row after
            // the change.
            db.AdminToggleBot(id, request.Enabled);
            
            // Synchronize running state
            var dbBot = db.GetBotById(id);
            // When the reload returns null the runtime state is left as it was; the response
            // echoes the requested value in both cases.
            if (dbBot is not null)
            {
                state.UpsertBotShell(dbBot);
            }

            return Results.Ok(new { success = true, botId = id, enabled = request.Enabled });
        }).RequireAuthorization();

        // 3. Users CRM & Billing
        app.MapGet("/api/admin/users", (ClaimsPrincipal principal, TradingDatabase db) =>
        {
            // Returns the database user list directly for admins, otherwise the same 403 body as
            // the other routes.
            return AuthHelpers.IsAdmin(principal) ? Results.Ok(db.ListAdminUsers()) : Results.Json(new { error = "Admin only." }, statusCode: 403);
        }).RequireAuthorization();

        app.MapPost("/api/admin/users/{id:long}/plan", (long id, AdminUserPlanRequest request, ClaimsPrincipal principal, TradingDatabase db) =>
        {
            if (!AuthHelpers.IsAdmin(principal)) return Results.Json(new { error = "Admin only." }, statusCode: 403);

            // A missing, empty or whitespace-only plan code is rejected before the database is
            // touched.
            if (string.IsNullOrWhiteSpace(request.PlanCode))
            {
                return Results.BadRequest(new { error = "Plan code is required." });
            }

            try
            {
                // The code is stored trimmed and lowercased but shown uppercased in the message: "
                // Pro " is saved as pro and reported as PRO; ExpiresAt is passed through
                // unchanged.
                db.AdminUpdateUserPlan(id, request.PlanCode.Trim().ToLowerInvariant(), request.ExpiresAt);
                return Results.Ok(new { success = true, message = "Plan updated to " + request.PlanCode.Trim().ToUpperInvariant() + "." });
            }
            catch (ArgumentException ex)
            {
                // Only ArgumentException from the update is turned into a 400 with its message;
                // other exceptions propagate out of the handler.
                return Results.BadRequest(new { error = ex.Message });
            }
        }).RequireAuthorization();

        app.MapPost("/api/admin/users/{id:long}/status", (long id, AdminUserStatusRequest request, ClaimsPrincipal principal, TradingDatabase db) =>
        {
            if (!AuthHelpers.IsAdmin(principal)) return Results.Json(new { error = "Admin only." }, statusCode: 403);

            // IsActive and Role are passed to the database exactly as bound, with no validation in
            // this handler.
            db.AdminUpdateUserStatus(id, request.IsActive, request.Role);
            return Results.Ok(new { success = true, message = "User status updated." });
        }).RequireAuthorization();

        app.MapPost("/api/admin/users/{id:long}/password", (long id, AdminResetPasswordRequest request, ClaimsPrincipal principal, AuthService auth, TradingDatabase db) =>
        {
            if (!AuthHelpers.IsAdmin(principal)) return Results.Json(new { error = "Admin only." }, statusCode: 403);

            // Rejects null, whitespace-only and short passwords; the length check counts the
            // untrimmed string, so seven letters plus a space passes at eight characters.
            if (string.IsNullOrWhiteSpace(request.Password) || request.Password.Length < 8)
            {
                return Results.BadRequest(new { error = "Password must be at least 8 characters long." });
            }

            // The password is reset through AuthService, and the system log written afterwards
            // records only the user id, never the password.
            auth.ResetPassword(id, request.Password);
            db.InsertSystemLog("INFO", "Admin", $"Password manually reset by admin for user #{id}");
            return Results.Ok(new { success = true, message = "Password updated successfully." });
        }).RequireAuthorization();

        app.MapGet("/api/admin/transactions", (ClaimsPrincipal principal, TradingDatabase db, int limit = 100, string? status = null, string? search = null) =>
        {
            // limit defaults to 100 and status and search default to null when absent from the
            // query string; all three go to the database unchanged.
            return AuthHelpers.IsAdmin(principal) ? Results.Ok(db.ListAdminPaymentTransactions(limit, status, search)) : Results.Json(new { error = "Admin only." }, statusCode: 403);
        }).RequireAuthorization();

        app.MapPost("/api/admin/transactions/{orderId}/force-activate", (string orderId, ClaimsPrincipal principal, TradingDatabase db) =>
        {
            if (!AuthHelpers.IsAdmin(principal)) return Results.Json(new { error = "Admin only." }, statusCode: 403);

            // The database reports success through the return value and fills msg in both
            // outcomes, so the same text serves as the error or the success message.
            bool success = db.AdminForceActivateTransaction(orderId, out var msg);
            if (!success)
            {
                return Results.BadRequest(new { error = msg });
            }
            return Results.Ok(new { success = true, message = msg });
        }).RequireAuthorization();

        app.MapPost("/api/admin/transactions/{orderId}/cancel", (string orderId, ClaimsPrincipal principal, TradingBot.Data.TradingDatabase db) =>
        {
            if (!AuthHelpers.IsAdmin(principal)) return Results.Json(new { error = "Admin only." }, statusCode: 403);

            // Follows the same pattern as force-activate: a false result becomes a 400 carrying
            // the database message.
            bool success = db.AdminCancelTransaction(orderId, out var msg);
            if (!success)
            {
                return Results.BadRequest(new { error = msg });
            }
            return Results.Ok(new { success = true, message = msg });
        }).RequireAuthorization();

        app.MapGet("/api/admin/billing/stats", (ClaimsPrincipal principal, TradingBot.Data.TradingDatabase db) =>
        {
            // Returns the billing statistics object from the database without reshaping it.
            return AuthHelpers.IsAdmin(principal) ? Results.Ok(db.GetAdminBillingStats()) : Results.Json(new { error = "Admin only." }, statusCode: 403);
        }).RequireAuthorization();

        // 4. Marketing & Partners
        app.MapGet("/api/admin/affiliates/summary", (ClaimsPrincipal principal, TradingBot.Data.TradingDatabase db) =>
        {
            // Returns the affiliate summary rows from the database without reshaping them.
            return AuthHelpers.IsAdmin(principal) ? Results.Ok(db.ListAdminAffiliatesSummary()) : Results.Json(new { error = "Admin only." }, statusCode: 403);
        }).RequireAuthorization();

        app.MapGet("/api/admin/affiliates/payouts", (ClaimsPrincipal principal, TradingBot.Data.TradingDatabase db, int limit = 100) =>
        {
            // limit defaults to 100 and is passed to the database unchanged.
            return AuthHelpers.IsAdmin(principal) ? Results.Ok(db.ListAffiliatePayouts(limit)) : Results.Json(new { error = "Admin only." }, statusCode: 403);
        }).RequireAuthorization();

        app.MapPost("/api/admin/affiliates/payout", (AdminAffiliatePayoutRequest request, ClaimsPrincipal principal, TradingBot.Data.TradingDatabase db) =>
        {
            if (!AuthHelpers.IsAdmin(principal)) return Results.Json(new { error = "Admin only." }, statusCode: 403);

            // Both checks run before any write, so an invalid user id or amount records neither
            // the payout nor the log entry.
            if (request.UserId <= 0) return Results.BadRequest(new { error = "Valid user ID is required." });
            if (request.Amount <= 0) return Results.BadRequest(new { error = "Amount must be greater than zero." });

            // A null currency becomes USDT here and in the log line below, so both records name
            // the same currency; a null TxHash is stored as given and logged as N/A.
            db.RecordAffiliatePayout(request.UserId, request.Amount, request.Currency ?? "USDT", request.TxHash, request.Note);
            db.InsertSystemLog("INFO", "Admin", $"Recorded payout of {request.Amount} {request.Currency ?? "USDT"} for affiliate user #{request.UserId}. Tx: {request.TxHash ?? "N/A"}");

            return Results.Ok(new { success = true, message = "Affiliate payout recorded successfully." });
        }).RequireAuthorization();

        // 5. Logs & Observability
        app.MapGet("/api/admin/logs/system", (ClaimsPrincipal principal, TradingBot.Data.TradingDatabase db, int limit = 100, string? level = null) =>
        {
            // level is an optional filter passed to the database together with limit, which
            // defaults to 100.
            return AuthHelpers.IsAdmin(principal) ? Results.Ok(db.ListSystemLogs(limit, level)) : Results.Json(new { error = "Admin only." }, statusCode: 403);
        }).RequireAuthorization();

        app.MapGet("/api/admin/logs/trades", (ClaimsPrincipal principal, TradingBot.Data.TradingDatabase db, int limit = 100, string? symbol = null, string? status = null) =>
        {
            // symbol and status are optional filters; the database receives them together with
            // limit.
            return AuthHelpers.IsAdmin(principal) ? Results.Ok(db.ListAdminTradeEvents(limit, symbol, status)) : Results.Json(new { error = "Admin only." }, statusCode: 403);
        }).RequireAuthorization();

        // 6. Governance & Access
        app.MapGet("/api/admin/plans", (ClaimsPrincipal principal, TradingBot.Data.TradingDatabase db) =>
        {
            // Lists the stored plan rows for admins.
            return AuthHelpers.IsAdmin(principal) ? Results.Ok(db.ListPlanRows()) : Results.Json(new { error = "Admin only." }, statusCode: 403);
        }).RequireAuthorization();

        app.MapPost("/api/admin/plans", (AdminCreatePlanRequest request, ClaimsPrincipal principal, TradingBot.Data.TradingDatabase db) =>
        {
            if (!AuthHelpers.IsAdmin(principal)) return Results.Json(new { error = "Admin only." }, statusCode: 403);

            // ValidatePlanInput returns an error text or null and outputs the normalized code;
            // every later step uses that normalized code, not the raw request value.
            var validationError = TradingBot.Billing.EntitlementRules.ValidatePlanInput(request.Code, request.PriceMonth, request.PriceYear, request.MaxBots, out string normalizedCode);
            if (validationError is not null) return Results.BadRequest(new { error = validationError });

            // The free code is reserved, and comparing the normalized code means variants in case
            // or spacing are caught as well.
            if (string.Equals(normalizedCode, "free", StringComparison.OrdinalIgnoreCase))
            {
                return Results.BadRequest(new { error = "The 'free' tier already exists and cannot be duplicated." });
            }

            try
            {
                // ArgumentException from the database, for example on a conflicting code, becomes
                // a 400 with its message.
                var createdPlan = db.CreatePlan(normalizedCode, request.PriceMonth, request.PriceYear, request.MaxBots, request.LiveTradingAllowed);
                return Results.Ok(new { success = true, plan = createdPlan, message = $"Plan '{normalizedCode}' created successfully." });
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new { error = ex.Message });
            }
        }).RequireAuthorization();

        // PUT and POST with /update bind {code} into the same handler, so both routes behave
        // identically.
        app.MapPut("/api/admin/plans/{code}", AdminUpdatePlan).RequireAuthorization();

        app.MapPost("/api/admin/plans/{code}/update", AdminUpdatePlan).RequireAuthorization();
        
        // POST with /delete and DELETE share AdminDeletePlan and therefore the same checks and
        // responses.
        app.MapPost("/api/admin/plans/{code}/delete", AdminDeletePlan).RequireAuthorization();

        app.MapDelete("/api/admin/plans/{code}", AdminDeletePlan).RequireAuthorization();

        app.MapGet("/api/admin/api-keys", (ClaimsPrincipal principal, TradingBot.Data.TradingDatabase db) =>
        {
            // Lists the recorded API-key audit rows.
            return AuthHelpers.IsAdmin(principal) ? Results.Ok(db.ListUserApiKeyAudits()) : Results.Json(new { error = "Admin only." }, statusCode: 403);
        }).RequireAuthorization();

        // Decrypts a bot's stored exchange keys, asks the exchange which permissions they carry,
        // stores an audit row and returns the findings; a failure at any step is also audited.
        app.MapPost("/api/admin/api-keys/{botId:long}/verify", async (long botId, ClaimsPrincipal principal, TradingBot.Data.TradingDatabase db, TradingBot.Security.SecretProtector protector, TradingBot.Exchange.BinanceFuturesClient exchange, CancellationToken ct) =>
        {
            if (!AuthHelpers.IsAdmin(principal)) return Results.Json(new { error = "Admin only." }, statusCode: 403);

            var bot = db.GetBotById(botId);
            // An unknown bot id returns 404 before any audit is written.
            if (bot is null) return Results.NotFound(new { error = $"Bot #{botId} not found." });

            // A bot missing either encrypted value is audited as no_key and answered with 200 and
            // valid false rather than an error status.
            if (string.IsNullOrWhiteSpace(bot.ApiKeyEncrypted) || string.IsNullOrWhiteSpace(bot.ApiSecretEncrypted))
            {
                db.RecordApiKeyAudit(bot.Id, bot.UserId, "None", false, true, false, "no_key", "No API keys configured on this bot.");
                return Results.Ok(new { valid = false, status = "no_key", message = "No API keys configured for this bot." });
            }

            try
            {
                // Decryption sits inside the try, so a failure to unprotect either value lands in
                // the catch and is audited as invalid.
                var rawKey = protector.Unprotect(bot.ApiKeyEncrypted);
                var rawSecret = protector.Unprotect(bot.ApiSecretEncrypted);

                // Mask key as XXXX...XXXX (first and last 4 chars only) - never expose full key!
                var masked = rawKey.Length >= 8 ? $"{rawKey[..4]}...{rawKey[^4..]}" : "****";

                // The bot's Sandbox flag is passed to the exchange client together with the
                // request cancellation token.
                var restrictions = await exchange.GetApiRestrictionsAsync(rawKey, rawSecret, bot.Sandbox, ct);

                // Stores the masked key together with each permission flag and the exchange
                // status, so the audit never holds the full key.
                db.RecordApiKeyAudit(
                    bot.Id, bot.UserId, masked,
                    restrictions.PermitsFutures,
                    restrictions.WithdrawalsDisabled,
                    restrictions.SpotEnabled,
                    restrictions.Status,
                    restrictions.ErrorMessage
                );

                // Log a CRITICAL system log if withdrawals are enabled (security violation)
                if (!restrictions.WithdrawalsDisabled)
                {
                    // Withdrawal-enabled keys are flagged in the system log in addition to the
                    // audit row; the response itself still reports valid true.
                    db.InsertSystemLog("CRITICAL", "SecurityAudit",
                        $"CRITICAL: Bot #{bot.Id} (User #{bot.UserId}) API key has withdrawals ENABLED! Immediate non-custodial invariant violation.");
                }

                // valid true means the exchange call returned; the permission flags and status
                // fields carry its findings.
                return Results.Ok(new
                {
                    valid = true,
                    botId = bot.Id,
                    maskedKey = masked,
                    permitsFutures = restrictions.PermitsFutures,
                    withdrawalsDisabled = restrictions.WithdrawalsDisabled,
                    spotEnabled = restrictions.SpotEnabled,
                    status = restrictions.Status,
                    errorMessage = restrictions.ErrorMessage
                });
            }
            catch (Exception ex)
            {
                // The catch also handles cancellation; it records a fixed mask with status invalid
                // and returns the exception message to the caller.
                db.RecordApiKeyAudit(bot.Id, bot.UserId, "••••••••••••", false, true, false, "invalid", ex.Message);
                return Results.BadRequest(new { error = "Key verification failed: " + ex.Message });
            }
        }).RequireAuthorization();

        // Global Strategy Configuration
        app.MapGet("/api/admin/global-strategy", (ClaimsPrincipal principal, TradingBot.Data.TradingDatabase db) =>
        {
            if (!AuthHelpers.IsAdmin(principal)) return Results.Json(new { error = "Admin only." }, statusCode: 403);
            // Projects only the listed fields of the stored global configuration into the
            // response.
            var config = db.GetGlobalBotConfig();
            return Results.Ok(new
            {
                config.StrategyId,
                config.StrategyName,
                config.Symbol,
                config.Timeframe,
                config.Leverage,
                config.MarginMode,
                config.Configured,
                config.UpdatedAt
            });
        }).RequireAuthorization();

        app.MapPost("/api/admin/global-strategy", (AdminGlobalStrategyRequest request, ClaimsPrincipal principal, TradingBot.Data.TradingDatabase db, TradingBot.Trading.LiveTradeExecutor liveExecutor, TradingBot.Trading.BotRuntimeState state) =>
        {
            if (!AuthHelpers.IsAdmin(principal)) return Results.Json(new { error = "Admin only." }, statusCode: 403);

            // Only the strategy id is checked here; the other fields are left to the database,
            // whose ArgumentException becomes a 400.
            if (request.StrategyId <= 0)
            {
                return Results.BadRequest(new { error = "Please select a valid strategy." });
            }

            try
            {
                // Saves the configuration and returns the customer bots it changed; the loop below
                // works only on that returned list.
                var (config, updatedBots) = db.SaveGlobalBotConfigAndSyncCustomerBots(
                    request.StrategyId,
                    request.Symbol,
                    request.Timeframe,
                    request.Leverage,
                    request.MarginMode);

                // Reset session and last signal for synchronized bots
                foreach (var bot in updatedBots)
                {
                    // For each changed bot the executor session is reset, the stored last signal
                    // is set to HOLD and the runtime shell is replaced, in that order.
                    liveExecutor.ResetSession(bot.Id);
                    db.SetBotLastSignal(bot.Id, "HOLD");

                    // Sync runtime snapshots
                    state.UpsertBotShell(bot);
                }

                return Results.Ok(new
                {
                    success = true,
                    botsSynced = updatedBots.Count,
                    config = new
                    {
                        config.StrategyId,
                        config.StrategyName,
                        config.Symbol,
                        config.Timeframe,
                        config.Leverage,
                        config.MarginMode,
                        config.Configured,
                        config.UpdatedAt
                    },
                    message = $"Global strategy '{config.StrategyName}' ({config.Symbol} {config.Timeframe}, {config.Leverage}x {config.MarginMode}) applied to {updatedBots.Count} customer bot(s)."
                });
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new { error = ex.Message });
            }
        }).RequireAuthorization();
    }

    /// <summary>
    /// Shared by the PUT and POST update routes: normalizes the code, requires an existing plan,
    /// validates the merged values and writes the new pricing.
    /// </summary>
    internal static IResult AdminUpdatePlan(string code, AdminUpdatePlanPricingRequest request, ClaimsPrincipal principal, TradingBot.Data.TradingDatabase db)
    {
        if (!AuthHelpers.IsAdmin(principal)) return Results.Json(new { error = "Admin only." }, statusCode: 403);

        // A null code is treated as empty, and the normalized code is used for the lookup, the
        // validation, the write and the response.
        var normalizedCode = (code ?? "").Trim().ToLowerInvariant();
        // A missing plan returns 404 before any validation or write.
        var existing = db.GetPlanRow(normalizedCode);
        if (existing is null)
        {
            return Results.NotFound(new { error = $"Plan '{normalizedCode}' was not found." });
        }

        // When MaxBots is absent, the stored value is used for validation only; the write below
        // still receives the nullable request value.
        var effectiveMaxBots = request.MaxBots ?? existing.MaxBots;
        // For the free plan both prices are forced to zero whatever the request holds: a
        // PriceMonth of 9.99 is validated and stored as 0.
        var isFree = string.Equals(normalizedCode, "free", StringComparison.OrdinalIgnoreCase);
        var priceMonth = isFree ? 0m : request.PriceMonth;
        var priceYear = isFree ? 0m : request.PriceYear;

        // The normalized code output is discarded because the code was already normalized above.
        var validationError = TradingBot.Billing.EntitlementRules.ValidatePlanInput(
            normalizedCode,
            priceMonth,
            priceYear,
            effectiveMaxBots,
            out _);

        if (validationError is not null)
        {
            return Results.BadRequest(new { error = validationError });
        }

        // Passes request.MaxBots rather than effectiveMaxBots, so a null reaches UpdatePlanPricing
        // as null.
        db.UpdatePlanPricing(normalizedCode, priceMonth, priceYear, request.MaxBots, request.LiveTradingAllowed);
        return Results.Ok(new { success = true, code = normalizedCode, message = $"Plan '{normalizedCode}' updated successfully." });
    }

    /// <summary>
    /// Shared by the DELETE and POST delete routes; the database decides whether the plan can be
    /// removed and supplies the message text.
    /// </summary>
    internal static IResult AdminDeletePlan(string code, ClaimsPrincipal principal, TradingBot.Data.TradingDatabase db)
    {
        if (!AuthHelpers.IsAdmin(principal)) return Results.Json(new { error = "Admin only." }, statusCode: 403);
        // A blank code is rejected before the database is asked.
        if (string.IsNullOrWhiteSpace(code)) return Results.BadRequest(new { error = "Plan code is required." });
        
        // DeletePlan receives the code as bound, while the response shows it trimmed and
        // lowercased.
        if (!db.DeletePlan(code, out var errorMessage))
        {
            return Results.BadRequest(new { error = errorMessage });
        }
        
        // The out value named errorMessage also supplies the success message text.
        return Results.Ok(new { success = true, code = code.Trim().ToLowerInvariant(), message = errorMessage });
    }
}
