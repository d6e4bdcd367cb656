using System.Security.Claims;
using TradingBot.Billing;
using TradingBot.Data;
using TradingBot.Exchange;
using TradingBot.Models;
using TradingBot.Security;
using TradingBot.Trading;

namespace TradingBot;

/// <summary>
/// Sign-in, strategies, bots, the runtime loop, trade history, backtests and the user's payments.
/// </summary>
public static class TradingEndpoints
{
    /// <summary>
    /// Every route but login needs a token. Ownership is enforced by passing the caller's id into
    /// each database call.
    /// </summary>
    public static void MapTrading(this WebApplication app)
    {
        app.MapPost("/api/auth/login", (LoginRequest request, HttpRequest http, AuthService auth, JwtTokenService jwt, TradingDatabase db, EntitlementService entitlements) =>
        {
            // Missing fields become empty strings, so the lookups never get null.
            var email = request.Email ?? "";
            var password = request.Password ?? "";
            var user = auth.Authenticate(email, password);
            if (user is null)
            {
                // A right password on an unverified account is told apart from a wrong one.
                return auth.AuthenticateUnverified(email, password) is not null
                    ? Results.Json(new { error = "Please verify your email before signing in." }, statusCode: StatusCodes.Status403Forbidden)
                    : Results.Json(new { error = "Invalid email or password." }, statusCode: StatusCodes.Status401Unauthorized);
            }

            // Entitlements depend on the client country read from the request headers.
            var ent = entitlements.ForUser(user.Id, GeoRestriction.ClientCountry(http.Headers));
            return Results.Ok(new
            {
                token = jwt.CreateToken(user),
                user = CommercialEndpoints.UserPayload(user, ent, db.CountBots(user.Id), db.GetSubscription(user.Id)),
            });
        }).AllowAnonymous();

        app.MapGet("/api/auth/me", (ClaimsPrincipal principal, HttpRequest http, TradingDatabase db, EntitlementService entitlements) =>
        {
            // A valid token whose user no longer exists gets 401.
            var user = db.GetUserById(AuthHelpers.RequireUserId(principal));
            if (user is null) return Results.Unauthorized();
            var ent = entitlements.ForUser(user.Id, GeoRestriction.ClientCountry(http.Headers));
            return Results.Ok(CommercialEndpoints.UserPayload(user, ent, db.CountBots(user.Id), db.GetSubscription(user.Id)));
        }).RequireAuthorization();

        app.MapGet("/api/strategies", (ClaimsPrincipal principal, TradingDatabase db) =>
            Results.Ok(db.ListStrategies(AuthHelpers.RequireUserId(principal)))).RequireAuthorization();

        app.MapGet("/api/strategies/{id:long}", (long id, ClaimsPrincipal principal, TradingDatabase db) =>
        {
            var strategy = db.GetStrategy(id, AuthHelpers.RequireUserId(principal));
            return strategy is null ? Results.NotFound(new { error = "Strategy not found." }) : Results.Ok(strategy);
        }).RequireAuthorization();

        app.MapPost("/api/strategies", (StrategyRequest request, ClaimsPrincipal principal, TradingDatabase db) =>
        {
            // Any failure becomes 400 with its message, except UnauthorizedAccessException, which
            // propagates.
            try { return Results.Ok(db.InsertStrategy(request.ToRecord(), AuthHelpers.RequireUserId(principal))); }
            catch (Exception ex) when (ex is not UnauthorizedAccessException) { return Results.BadRequest(new { error = ex.Message }); }
        }).RequireAuthorization();

        app.MapPut("/api/strategies/{id:long}", (long id, StrategyRequest request, ClaimsPrincipal principal, TradingDatabase db) =>
        {
            try
            {
                var strategy = db.UpdateStrategy(id, request.ToRecord(), AuthHelpers.RequireUserId(principal));
                return strategy is null ? Results.NotFound(new { error = "Strategy not found." }) : Results.Ok(strategy);
            }
            catch (Exception ex) when (ex is not UnauthorizedAccessException) { return Results.BadRequest(new { error = ex.Message }); }
        }).RequireAuthorization();

        app.MapDelete("/api/strategies/{id:long}", (long id, ClaimsPrincipal principal, TradingDatabase db) =>
        {
            try
            {
                // Only InvalidOperationException maps to 409; other exceptions propagate.
                return db.DeleteStrategy(id, AuthHelpers.RequireUserId(principal))
                    ? Results.Ok(new { ok = true })
                    : Results.NotFound(new { error = "Strategy not found." });
            }
            catch (InvalidOperationException ex) { return Results.Conflict(new { error = ex.Message }); }
        }).RequireAuthorization();

        app.MapGet("/api/bots", (ClaimsPrincipal principal, TradingDatabase db) =>
            Results.Ok(db.ListBots(AuthHelpers.RequireUserId(principal)).Select(BotPayload))).RequireAuthorization();

        app.MapPost("/api/bots", (BotRequest request, ClaimsPrincipal principal, HttpRequest http, TradingDatabase db,
            EntitlementService entitlements, SecretProtector protector, BotRuntimeState state) =>
        {
            var userId = AuthHelpers.RequireUserId(principal);
            var country = GeoRestriction.ClientCountry(http.Headers);
            // The quota check runs first, and the live check runs only if the quota check passes.
            // Either refusal returns 403 before anything is written.
            var refused = entitlements.RejectBotCreate(userId, country) ?? entitlements.RejectLive(userId, request.LiveTrading, country);
            if (refused is not null)
                return Results.Json(new { error = refused }, statusCode: StatusCodes.Status403Forbidden);
            try
            {
                var (record, ownStrategy) = ToRecord(request, principal, db, protector);
                // A blank name is replaced by one unique among this user's bots.
                if (string.IsNullOrWhiteSpace(record.Name))
                    record.Name = db.GenerateUniqueCustomerBotName(userId);
                var bot = db.InsertBot(record, userId, ownStrategy);
                // The runtime state is updated only after the row is stored, so it mirrors stored
                // bots.
                state.UpsertBotShell(bot);
                return Results.Ok(BotPayload(bot));
            }
            catch (Exception ex) { return Results.BadRequest(new { error = ex.Message }); }
        }).RequireAuthorization();

        app.MapPut("/api/bots/{id:long}", (long id, BotRequest request, ClaimsPrincipal principal, HttpRequest http, TradingDatabase db,
            EntitlementService entitlements, SecretProtector protector, BotRuntimeState state) =>
        {
            var userId = AuthHelpers.RequireUserId(principal);
            // An update checks live trading only; the bot count is not rechecked.
            var refused = entitlements.RejectLive(userId, request.LiveTrading, GeoRestriction.ClientCountry(http.Headers));
            if (refused is not null)
                return Results.Json(new { error = refused }, statusCode: StatusCodes.Status403Forbidden);
            try
            {
                var (record, ownStrategy) = ToRecord(request, principal, db, protector);
                // Stored keys are replaced only when the request brought both key and secret;
                // otherwise they are kept.
                var bot = db.UpdateBot(id, record, userId, record.ApiKeyEncrypted is not null, ownStrategy);
                if (bot is null) return Results.NotFound(new { error = "Bot not found." });
                state.UpsertBotShell(bot);
                return Results.Ok(BotPayload(bot));
            }
            catch (Exception ex) { return Results.BadRequest(new { error = ex.Message }); }
        }).RequireAuthorization();

        app.MapDelete("/api/bots/{id:long}", (long id, ClaimsPrincipal principal, TradingDatabase db, LiveTradeExecutor executor, BotRuntimeState state) =>
        {
            if (!db.DeleteBot(id, AuthHelpers.RequireUserId(principal)))
                return Results.NotFound(new { error = "Bot not found." });
            // The session and runtime state are cleared only after the row is gone. An unknown bot
            // returns 404 and touches neither.
            executor.ResetSession(id);
            state.RemoveBot(id);
            return Results.Ok(new { ok = true });
        }).RequireAuthorization();

        app.MapPost("/api/bots/{id:long}/enabled", (long id, EnabledRequest request, ClaimsPrincipal principal, HttpRequest http,
            TradingDatabase db, EntitlementService entitlements, BotRuntimeState state) =>
        {
            var userId = AuthHelpers.RequireUserId(principal);
            var existing = db.GetBot(id, userId);
            if (existing is null) return Results.NotFound(new { error = "Bot not found." });
            // Disabling, or enabling a paper bot, passes false to the live check.
            var refused = entitlements.RejectLive(userId, request.Enabled && existing.LiveTrading, GeoRestriction.ClientCountry(http.Headers));
            if (refused is not null)
                return Results.Json(new { error = refused }, statusCode: StatusCodes.Status403Forbidden);
            // GetBot above found this bot for this user.
            var bot = db.SetBotEnabled(id, userId, request.Enabled)!;
            state.UpsertBotShell(bot);
            return Results.Ok(BotPayload(bot));
        }).RequireAuthorization();

        app.MapPost("/api/bots/{id:long}/reset", async (long id, ClaimsPrincipal principal, TradingDatabase db, LiveTradeExecutor executor, CancellationToken ct) =>
        {
            var bot = db.GetBot(id, AuthHelpers.RequireUserId(principal));
            if (bot is null) return Results.NotFound(new { error = "Bot not found." });
            await executor.ResetBotAsync(bot, ct);
            return Results.Ok(new { ok = true });
        }).RequireAuthorization();

        app.MapGet("/api/runtime/status", (ClaimsPrincipal principal, TradingDatabase db, BotRuntimeState state) =>
        {
            var (running, bots, trades) = state.Snapshot();
            if (!AuthHelpers.IsAdmin(principal))
            {
                // Other users' rows and trades stay hidden; trades carry their bot under bot_id.
                var own = db.ListBots(AuthHelpers.RequireUserId(principal)).Select(b => b.Id).ToHashSet();
                bots = bots.Where(b => own.Contains(b.BotId)).ToList();
                // Trades are read by reflection, and items without a long bot_id are dropped too.
                trades = trades.Where(t => t.GetType().GetProperty("bot_id")?.GetValue(t) is long id && own.Contains(id)).ToList();
            }
            return Results.Ok(new { running, bots, trades });
        }).RequireAuthorization();

        // The loop is shared by every bot: any signed-in user may start it, only an admin pauses it.
        app.MapPost("/api/runtime/start", (BotRuntimeState state) =>
        {
            state.Start();
            return Results.Ok(new { running = state.Running });
        }).RequireAuthorization();

        app.MapPost("/api/runtime/stop", (ClaimsPrincipal principal, BotRuntimeState state) =>
        {
            if (!AuthHelpers.IsAdmin(principal))
                return Results.Json(new { error = "Admin only." }, statusCode: StatusCodes.Status403Forbidden);
            state.Stop();
            return Results.Ok(new { running = state.Running });
        }).RequireAuthorization();

        // limit comes from the query string and defaults to 50.
        app.MapGet("/api/trades", (ClaimsPrincipal principal, TradingDatabase db, int limit = 50) =>
            Results.Ok(db.ListTradeEvents(AuthHelpers.RequireUserId(principal), limit))).RequireAuthorization();

        app.MapDelete("/api/trades", (ClaimsPrincipal principal, TradingDatabase db, BotRuntimeState state) =>
        {
            var userId = AuthHelpers.RequireUserId(principal);
            var isAdmin = AuthHelpers.IsAdmin(principal);
            var deleted = db.DeleteTradeEventsForUser(userId, isAdmin);
            // An admin's null clears in-memory trades of every bot; others clear only their own
            // bots' trades.
            state.ClearTrades(isAdmin ? null : db.ListBots(userId).Select(b => b.Id));
            return Results.Ok(new { ok = true, deleted });
        }).RequireAuthorization();

        app.MapPost("/api/backtest", async (BacktestRequest request, ClaimsPrincipal principal, TradingDatabase db, BinanceFuturesClient exchange, CancellationToken ct) =>
        {
            var strategy = db.GetStrategy(request.StrategyId, AuthHelpers.RequireUserId(principal));
            if (strategy is null) return Results.NotFound(new { error = "Strategy not found." });
            if (string.IsNullOrWhiteSpace(request.Symbol) || string.IsNullOrWhiteSpace(request.Timeframe))
                return Results.BadRequest(new { error = "Symbol and timeframe are required." });
            // Equal start and end are rejected too.
            if (request.To <= request.From)
                return Results.BadRequest(new { error = "The end must be after the start." });

            var parameters = strategy.ToParams();
            // The request's exit settings replace the strategy's only in the parameters for this
            // run.
            parameters.ExitMode = request.ExitMode;
            parameters.ExitCandles = request.ExitCandles;
            try
            {
                var bars = await exchange.GetHistoricalOhlcAsync(request.Symbol, request.Timeframe, request.From, request.To, request.Sandbox, ct);
                var result = BacktestEngine.Run(bars, parameters, request.Leverage, TimeframeHelper.ToSeconds(request.Timeframe));
                result.Symbol = request.Symbol;
                result.Timeframe = request.Timeframe;
                result.Strategy = strategy.Name;
                return Results.Ok(result);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                return Results.BadRequest(new { error = ex.Message });
            }
        }).RequireAuthorization();

        app.MapGet("/api/billing/payments", (ClaimsPrincipal principal, TradingDatabase db, int limit = 20) =>
            Results.Ok(db.ListPaymentTransactions(AuthHelpers.RequireUserId(principal), limit))).RequireAuthorization();
    }

    /// <summary>
    /// Builds the stored bot from the request, with API keys encrypted (null keeps the stored ones).
    /// A customer's bot takes the admin's global strategy settings when they are configured; the
    /// strategy then need not be the customer's own.
    /// </summary>
    private static (BotRecord Record, bool OwnStrategy) ToRecord(BotRequest request, ClaimsPrincipal principal, TradingDatabase db, SecretProtector protector)
    {
        // Keys are encrypted only when both are present, so one alone counts as none. Both are
        // trimmed before encryption.
        var withKeys = !string.IsNullOrWhiteSpace(request.ApiKey) && !string.IsNullOrWhiteSpace(request.ApiSecret);
        var record = request.ToRecord(
            withKeys ? protector.Protect(request.ApiKey!.Trim()) : null,
            withKeys ? protector.Protect(request.ApiSecret!.Trim()) : null);
        var global = db.GetGlobalBotConfig();
        // Admins, and every user while no global config exists, keep the values from the request.
        if (AuthHelpers.IsAdmin(principal) || !global.Configured)
            return (record, true);

        // Only these five fields are overwritten; name, amount, keys and flags stay from the
        // request.
        record.StrategyId = global.StrategyId!.Value;
        record.Symbol = global.Symbol;
        record.Timeframe = global.Timeframe;
        record.Leverage = global.Leverage;
        record.MarginMode = global.MarginMode;
        return (record, false);
    }

    /// <summary>The bot as the client sees it: keys only as a mask.</summary>
    private static object BotPayload(BotRecord bot) => new
    {
        bot.Id, bot.Name, bot.Symbol, bot.Timeframe, bot.Enabled, bot.StrategyId, bot.StrategyName,
        bot.OrderQuoteAmount, bot.PollSeconds, bot.Sandbox, bot.LiveTrading, bot.Leverage, bot.MarginMode,
        bot.ApiKeyMasked, bot.HasApiKeys, bot.EntryCandleOpenTime, bot.EntryPrice, bot.EntrySide, bot.UpdatedAt,
    };
}
