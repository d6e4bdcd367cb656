/*
 * Stores and reads all persistent data for the trading backend in PostgreSQL: users and one-time
 * auth tokens, strategies, bots, trade events, plans and subscriptions, payment transactions,
 * referrals and payouts, API-key audits, system logs and a single global bot configuration row.
 * Initialize must run before anything else, because it creates or extends the schema idempotently,
 * seeds plans, commission levels and the global config, and backfills referral codes. Most public
 * methods open their own connection through Open, run parameterized SQL and map rows through
 * shared readers (ReadUsers, ReadStrategies, ReadBots, ReadPaymentTransactions), whose column
 * ordinals must match each query's SELECT order. Multi-step changes such as plan deletion and the
 * global-config sync run inside one transaction, and admin actions append an entry to system_logs
 * through InsertSystemLog.
 */
using System.Security.Cryptography;
using System.Text;
using Npgsql;
using TradingBot.Billing;
using TradingBot.Models;

namespace TradingBot.Data;

/// <summary>
/// Holds no open connection between calls; the only instance state is the connection string, so
/// each call is independent and the instance can be shared across callers.
/// </summary>
public sealed class TradingDatabase
{
    /// <summary>
    /// Strategy column list in exactly the ordinal order ReadStrategies expects (0 = id through 22
    /// = exit_candles); any change here must be mirrored in the reader.
    /// </summary>
    private const string StrategyColumns = "id, name, combine_mode, sma_enabled, sma_fast, sma_slow, ema_enabled, ema_fast, ema_slow, alma_enabled, alma_length, alma_offset, alma_sigma, rsi_enabled, rsi_period, rsi_oversold, rsi_overbought, rsi_sma_enabled, rsi_sma_period, updated_at, user_id, exit_mode, exit_candles";
    /// <summary>
    /// Bot query joined to strategies, with columns in the ordinal order ReadBots expects; user_id
    /// is wrapped in COALESCE so ownerless bots read as 0 rather than DBNull.
    /// </summary>
    private const string BotSelect = "SELECT b.id, b.name, b.symbol, b.timeframe, b.enabled, b.strategy_id, s.name AS strategy_name, b.order_quote_amount, b.poll_seconds,\r\nb.sandbox, b.live_trading, b.leverage, b.margin_mode, b.stop_loss_pct, b.take_profit_pct, b.api_key_encrypted, b.api_secret_encrypted, b.updated_at, COALESCE(b.user_id, 0),\r\nb.entry_candle_open_time, b.entry_price, b.entry_side, b.entry_notional\r\nFROM bots b JOIN strategies s ON s.id = b.strategy_id";

    /// <summary>
    /// Passed to a new NpgsqlConnection on every Open call.
    /// </summary>
    private readonly string connectionString;

    public TradingDatabase(string connectionString)
    {
        // A null, empty or blank string fails here at construction, instead of at the first query.
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new InvalidOperationException("DATABASE_CONNECTION_STRING is required.");
        }

        this.connectionString = connectionString;
    }

    /// <summary>
    /// Brings the schema up to date and seeds required rows; safe to run on every startup because
    /// every statement is guarded by IF NOT EXISTS, ON CONFLICT DO NOTHING or a WHERE that only
    /// matches rows still needing the change.
    /// </summary>
    public void Initialize()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // One batch runs in order. Base tables come first, then ALTER ... ADD COLUMN IF NOT EXISTS
        // adds later columns to older databases. The plans price columns are added before the seed
        // inserts that set them. 'trader' is inserted only when plans is empty, 'free' is inserted
        // by code, and free prices are forced back to 0. commission_levels gets levels 1 to 5,
        // disabled at 0 percent. global_bot_config is limited to the single id 1 by its CHECK and
        // starts on the lowest-id strategy whose owner is an admin or that has no owner at all
        // (COALESCE turns a missing owner into 'admin').
        command.CommandText = """
CREATE TABLE IF NOT EXISTS users (
	id bigserial PRIMARY KEY,
	email text NOT NULL UNIQUE,
	password_hash text NOT NULL,
	role text NOT NULL DEFAULT 'user',
	is_active boolean NOT NULL DEFAULT true,
	created_at timestamptz NOT NULL DEFAULT now()
);
CREATE TABLE IF NOT EXISTS strategies (
	id bigserial PRIMARY KEY,
	name text NOT NULL,
	combine_mode text NOT NULL DEFAULT 'AND',
	sma_enabled boolean NOT NULL DEFAULT false,
	sma_fast integer NOT NULL DEFAULT 5,
	sma_slow integer NOT NULL DEFAULT 20,
	ema_enabled boolean NOT NULL DEFAULT false,
	ema_fast integer NOT NULL DEFAULT 5,
	ema_slow integer NOT NULL DEFAULT 20,
	alma_enabled boolean NOT NULL DEFAULT false,
	alma_length integer NOT NULL DEFAULT 9,
	alma_offset double precision NOT NULL DEFAULT 0.85,
	alma_sigma double precision NOT NULL DEFAULT 6,
	rsi_enabled boolean NOT NULL DEFAULT false,
	rsi_period integer NOT NULL DEFAULT 14,
	rsi_oversold double precision NOT NULL DEFAULT 30,
	rsi_overbought double precision NOT NULL DEFAULT 70,
	updated_at timestamptz NOT NULL DEFAULT now()
);
CREATE TABLE IF NOT EXISTS bots (
	id bigserial PRIMARY KEY,
	name text NOT NULL,
	symbol text NOT NULL,
	timeframe text NOT NULL,
	enabled boolean NOT NULL DEFAULT false,
	strategy_id bigint NOT NULL REFERENCES strategies(id),
	order_quote_amount numeric NOT NULL,
	poll_seconds integer NOT NULL,
	sandbox boolean NOT NULL DEFAULT true,
	live_trading boolean NOT NULL DEFAULT false,
	leverage integer NOT NULL DEFAULT 5,
	margin_mode text NOT NULL DEFAULT 'ISOLATED',
	stop_loss_pct double precision NULL,
	take_profit_pct double precision NULL,
	api_key_encrypted text NULL,
	api_secret_encrypted text NULL,
	updated_at timestamptz NOT NULL DEFAULT now()
);
CREATE TABLE IF NOT EXISTS trade_events (
	id bigserial PRIMARY KEY,
	event_time timestamptz NOT NULL DEFAULT now(),
	symbol text NOT NULL,
	side text NOT NULL,
	amount numeric NOT NULL,
	mode text NOT NULL,
	status text NOT NULL
);
ALTER TABLE trade_events ADD COLUMN IF NOT EXISTS bot_id bigint NULL REFERENCES bots(id) ON DELETE SET NULL;
ALTER TABLE trade_events ADD COLUMN IF NOT EXISTS strategy_id bigint NULL;
ALTER TABLE trade_events ADD COLUMN IF NOT EXISTS position_side text NULL;
ALTER TABLE trade_events ADD COLUMN IF NOT EXISTS pnl numeric NULL;
ALTER TABLE trade_events ADD COLUMN IF NOT EXISTS remark text NULL;
ALTER TABLE strategies ADD COLUMN IF NOT EXISTS user_id bigint NULL REFERENCES users(id);
ALTER TABLE bots ADD COLUMN IF NOT EXISTS user_id bigint NULL REFERENCES users(id);
ALTER TABLE bots ADD COLUMN IF NOT EXISTS last_signal text NULL;
ALTER TABLE bots ADD COLUMN IF NOT EXISTS entry_candle_open_time timestamptz NULL;
ALTER TABLE bots ADD COLUMN IF NOT EXISTS entry_price double precision NULL;
ALTER TABLE bots ADD COLUMN IF NOT EXISTS entry_side text NULL;
ALTER TABLE bots ADD COLUMN IF NOT EXISTS entry_notional double precision NULL;
ALTER TABLE strategies ADD COLUMN IF NOT EXISTS rsi_sma_enabled boolean NOT NULL DEFAULT true;
ALTER TABLE strategies ADD COLUMN IF NOT EXISTS rsi_sma_period integer NOT NULL DEFAULT 14;
ALTER TABLE strategies ADD COLUMN IF NOT EXISTS exit_mode text NOT NULL DEFAULT 'atr_ladder';
ALTER TABLE strategies ADD COLUMN IF NOT EXISTS exit_candles integer NOT NULL DEFAULT 3;
ALTER TABLE users ADD COLUMN IF NOT EXISTS email_verified boolean NOT NULL DEFAULT true;
ALTER TABLE users ADD COLUMN IF NOT EXISTS accepted_terms_at timestamptz NULL;
ALTER TABLE users ADD COLUMN IF NOT EXISTS referral_code text NULL;
ALTER TABLE users ADD COLUMN IF NOT EXISTS referred_by_user_id bigint NULL REFERENCES users(id);
CREATE TABLE IF NOT EXISTS plans (
	id bigserial PRIMARY KEY,
	code text NOT NULL UNIQUE,
	max_bots integer NOT NULL,
	live_trading_allowed boolean NOT NULL,
	stripe_price_id_month text NULL,
	stripe_price_id_year text NULL
);
CREATE TABLE IF NOT EXISTS subscriptions (
	id bigserial PRIMARY KEY,
	user_id bigint NOT NULL UNIQUE REFERENCES users(id),
	plan_id bigint NOT NULL REFERENCES plans(id),
	status text NOT NULL DEFAULT 'none',
	stripe_customer_id text NULL,
	stripe_subscription_id text NULL,
	current_period_end timestamptz NULL,
	billing_country text NULL,
	updated_at timestamptz NOT NULL DEFAULT now()
);
ALTER TABLE subscriptions ADD COLUMN IF NOT EXISTS payment_provider text NOT NULL DEFAULT 'nowpayments';
ALTER TABLE subscriptions ADD COLUMN IF NOT EXISTS nowpayments_invoice_id text NULL;

CREATE TABLE IF NOT EXISTS payment_transactions (
	id bigserial PRIMARY KEY,
	user_id bigint NOT NULL REFERENCES users(id),
	order_id text NOT NULL UNIQUE,
	provider text NOT NULL,
	plan_code text NOT NULL,
	interval text NOT NULL,
	price_amount numeric NOT NULL,
	price_currency text NOT NULL,
	pay_amount numeric NULL,
	pay_currency text NULL,
	actually_paid numeric NULL,
	payment_id text NULL,
	invoice_id text NULL,
	invoice_url text NULL,
	payment_status text NOT NULL DEFAULT 'waiting',
	is_processed boolean NOT NULL DEFAULT false,
	raw_payload text NULL,
	created_at timestamptz NOT NULL DEFAULT now(),
	updated_at timestamptz NOT NULL DEFAULT now(),
	processed_at timestamptz NULL
);
CREATE INDEX IF NOT EXISTS idx_payment_transactions_user_id ON payment_transactions(user_id);
CREATE INDEX IF NOT EXISTS idx_payment_transactions_order_id ON payment_transactions(order_id);
CREATE INDEX IF NOT EXISTS idx_payment_transactions_payment_id ON payment_transactions(payment_id);
CREATE TABLE IF NOT EXISTS commission_levels (
	level integer PRIMARY KEY,
	percent numeric NOT NULL DEFAULT 0,
	is_enabled boolean NOT NULL DEFAULT false
);
CREATE TABLE IF NOT EXISTS auth_tokens (
	id bigserial PRIMARY KEY,
	user_id bigint NOT NULL REFERENCES users(id) ON DELETE CASCADE,
	purpose text NOT NULL,
	token_hash text NOT NULL UNIQUE,
	expires_at timestamptz NOT NULL,
	used_at timestamptz NULL
);
CREATE TABLE IF NOT EXISTS system_logs (
	id bigserial PRIMARY KEY,
	created_at timestamptz NOT NULL DEFAULT now(),
	level text NOT NULL,
	source text NOT NULL,
	message text NOT NULL,
	details text NULL
);
CREATE INDEX IF NOT EXISTS idx_system_logs_created_at ON system_logs(created_at DESC);
CREATE INDEX IF NOT EXISTS idx_system_logs_level ON system_logs(level);
CREATE TABLE IF NOT EXISTS affiliate_payouts (
	id bigserial PRIMARY KEY,
	user_id bigint NOT NULL REFERENCES users(id),
	amount numeric NOT NULL,
	currency text NOT NULL DEFAULT 'USDT',
	tx_hash text NULL,
	note text NULL,
	status text NOT NULL DEFAULT 'completed',
	created_at timestamptz NOT NULL DEFAULT now()
);
CREATE INDEX IF NOT EXISTS idx_affiliate_payouts_user_id ON affiliate_payouts(user_id);
ALTER TABLE plans ADD COLUMN IF NOT EXISTS price_month numeric NOT NULL DEFAULT 39;
ALTER TABLE plans ADD COLUMN IF NOT EXISTS price_year numeric NOT NULL DEFAULT 390;
INSERT INTO plans (code, max_bots, live_trading_allowed, price_month, price_year)
SELECT 'trader', 5, true, 39, 390
WHERE NOT EXISTS (SELECT 1 FROM plans);
INSERT INTO plans (code, max_bots, live_trading_allowed, price_month, price_year)
VALUES ('free', 1, false, 0, 0)
ON CONFLICT (code) DO NOTHING;
UPDATE plans SET price_month = 0, price_year = 0 WHERE code = 'free' AND price_month != 0;
CREATE TABLE IF NOT EXISTS api_key_audits (
	id bigserial PRIMARY KEY,
	bot_id bigint NOT NULL REFERENCES bots(id) ON DELETE CASCADE,
	user_id bigint NOT NULL REFERENCES users(id) ON DELETE CASCADE,
	key_masked text NOT NULL,
	permits_futures boolean NOT NULL DEFAULT false,
	withdrawals_disabled boolean NOT NULL DEFAULT true,
	spot_enabled boolean NOT NULL DEFAULT false,
	status text NOT NULL DEFAULT 'unverified',
	error_message text NULL,
	last_verified_at timestamptz NOT NULL DEFAULT now()
);
CREATE INDEX IF NOT EXISTS idx_api_key_audits_user_id ON api_key_audits(user_id);
CREATE INDEX IF NOT EXISTS idx_api_key_audits_bot_id ON api_key_audits(bot_id);
INSERT INTO commission_levels (level, percent, is_enabled)
SELECT g, 0, false FROM generate_series(1, 5) g
ON CONFLICT (level) DO NOTHING;
CREATE TABLE IF NOT EXISTS global_bot_config (
	id integer PRIMARY KEY DEFAULT 1 CHECK (id = 1),
	strategy_id bigint NULL REFERENCES strategies(id) ON DELETE SET NULL,
	symbol text NOT NULL DEFAULT 'BTCUSDT',
	timeframe text NOT NULL DEFAULT '1m',
	leverage integer NOT NULL DEFAULT 5,
	margin_mode text NOT NULL DEFAULT 'ISOLATED',
	updated_at timestamptz NOT NULL DEFAULT now()
);
INSERT INTO global_bot_config (id, strategy_id, symbol, timeframe, leverage, margin_mode)
VALUES (
	1,
	(SELECT s.id FROM strategies s LEFT JOIN users u ON u.id = s.user_id WHERE COALESCE(u.role, 'admin') = 'admin' ORDER BY s.id LIMIT 1),
	'BTCUSDT',
	'1m',
	5,
	'ISOLATED'
)
ON CONFLICT (id) DO NOTHING;
""";
        // Runs the whole batch as one command; if any statement fails, the exception propagates
        // and the uniqueness and referral steps below are not reached.
        command.ExecuteNonQuery();

        using (var cmd = connection.CreateCommand())
        {
            // Drops the old table-wide unique name constraints so that two different users can
            // give a strategy or bot the same name; per-user uniqueness is restored by the indexes
            // created next.
            cmd.CommandText = """
ALTER TABLE strategies DROP CONSTRAINT IF EXISTS strategies_name_key;
ALTER TABLE bots DROP CONSTRAINT IF EXISTS bots_name_key;
""";
            cmd.ExecuteNonQuery();

            using var cmd2 = connection.CreateCommand();
            // Partial unique indexes: names are unique per owner, ownerless rows (user_id NULL)
            // are not constrained, and referral codes are unique among users that have one. The
            // referral index is what EnsureReferralCodes and InsertRegisteredUser rely on to
            // detect collisions.
            cmd2.CommandText = """
CREATE UNIQUE INDEX IF NOT EXISTS strategies_user_name_uidx ON strategies (user_id, name) WHERE user_id IS NOT NULL;
CREATE UNIQUE INDEX IF NOT EXISTS bots_user_name_uidx ON bots (user_id, name) WHERE user_id IS NOT NULL;
CREATE UNIQUE INDEX IF NOT EXISTS users_referral_code_uidx ON users (referral_code) WHERE referral_code IS NOT NULL;
""";
            cmd2.ExecuteNonQuery();

            using var cmd3 = connection.CreateCommand();
            // Turns EMA off on every stored strategy at each startup; BindStrategy also always
            // writes EMA as disabled, so no strategy keeps EMA enabled after a save or a restart.
            cmd3.CommandText = """UPDATE strategies SET ema_enabled = false WHERE ema_enabled = true""";
            cmd3.ExecuteNonQuery();

            // Must run after users_referral_code_uidx exists, since its retry loop depends on the
            // unique violation that index raises; it opens its own connection.
            EnsureReferralCodes();
        }
    }

    /// <summary>
    /// Writes one log entry with the level upper-cased, for example "info" is stored as "INFO",
    /// which ListSystemLogs relies on when filtering.
    /// </summary>
    public void InsertSystemLog(string level, string source, string message, string? details = null)
    {
        // Every exception, including a failed connection, is caught and discarded, so logging
        // never interrupts the admin and billing methods that call it after their own work.
        try
        {
            using var connection = Open();
            using var command = connection.CreateCommand();
            command.CommandText = """
INSERT INTO system_logs (level, source, message, details, created_at)
VALUES (@level, @source, @message, @details, now())
""";
            command.Parameters.AddWithValue("level", level.ToUpperInvariant());
            command.Parameters.AddWithValue("source", source);
            command.Parameters.AddWithValue("message", message);
            command.Parameters.AddWithValue("details", (object?)details ?? DBNull.Value);
            command.ExecuteNonQuery();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Returns the newest entries first, ordered by id, optionally limited to one level.
    /// </summary>
    public List<SystemLogRecord> ListSystemLogs(int limit = 100, string? level = null)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // Only a fixed SQL fragment is spliced into the text; the level value itself always goes
        // through a parameter.
        var whereClause = string.IsNullOrWhiteSpace(level) ? "" : "WHERE level = @level";
        command.CommandText = $"""
SELECT id, created_at, level, source, message, details
FROM system_logs
{whereClause}
ORDER BY id DESC
LIMIT @limit
""";
        if (!string.IsNullOrWhiteSpace(level))
        {
            // Trimmed and upper-cased to match the form InsertSystemLog stores, so " warning"
            // finds "WARNING" rows.
            command.Parameters.AddWithValue("level", level.Trim().ToUpperInvariant());
        }
        // Caps the requested limit at 500; a request for 2000 returns at most 500 rows.
        command.Parameters.AddWithValue("limit", Math.Min(limit, 500));
        using var reader = command.ExecuteReader();
        var records = new List<SystemLogRecord>();
        while (reader.Read())
        {
            // A NULL details column becomes null; the other columns are NOT NULL in the schema.
            records.Add(new SystemLogRecord(
                reader.GetInt64(0),
                reader.GetFieldValue<DateTimeOffset>(1),
                reader.GetString(2),
                reader.GetString(3),
                reader.GetString(4),
                reader.IsDBNull(5) ? null : reader.GetString(5)));
        }
        return records;
    }

    /// <summary>
    /// Counts all users regardless of role or active state.
    /// </summary>
    public int CountUsers()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT COUNT(*) FROM users";
        // COUNT(*) comes back as a 64-bit value, so it is converted to int.
        return Convert.ToInt32(command.ExecuteScalar());
    }

    /// <summary>
    /// Creates a user with the given role and email_verified set to true, with a fresh referral
    /// code and no referrer or accepted-terms time.
    /// </summary>
    public UserRecord InsertUser(string email, string passwordHash, string role)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
INSERT INTO users (email, password_hash, role, email_verified, referral_code)
VALUES (@email, @password_hash, @role, true, @referral_code)
RETURNING id, email, password_hash, role, is_active, created_at, email_verified, accepted_terms_at, referral_code, referred_by_user_id
""";
        command.Parameters.AddWithValue("email", email);
        command.Parameters.AddWithValue("password_hash", passwordHash);
        command.Parameters.AddWithValue("role", role);
        // A single attempt: if the generated code collides, the unique index raises and the
        // exception reaches the caller, unlike InsertRegisteredUser, which retries.
        command.Parameters.AddWithValue("referral_code", ReferralCodes.NewCode());
        // The INSERT ... RETURNING gives exactly one row on success, and Single maps it with the
        // shared user column order.
        return ReadUsers(command).Single();
    }

    /// <summary>
    /// Exact, case-sensitive match on the stored email; null when no row matches.
    /// </summary>
    public UserRecord? GetUserByEmail(string email)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT id, email, password_hash, role, is_active, created_at, email_verified, accepted_terms_at, referral_code, referred_by_user_id FROM users WHERE email=@email";
        command.Parameters.AddWithValue("email", email);
        return ReadUsers(command).FirstOrDefault();
    }

    /// <summary>
    /// Creates a self-registered user with role 'user', email_verified false and the accepted-terms
    /// time, retrying when the random referral code collides. One connection serves all attempts,
    /// and each attempt is its own autocommit statement, so a failed insert leaves nothing behind.
    /// </summary>
    public UserRecord InsertRegisteredUser(string email, string passwordHash, DateTimeOffset acceptedTermsAt, long? referredByUserId)
    {
        using var connection = Open();
        // Up to eight attempts, each with a newly generated referral code.
        for (var attempt = 0; attempt < 8; attempt++)
        {
            try
            {
                using var command = connection.CreateCommand();
                command.CommandText = """
INSERT INTO users (email, password_hash, role, email_verified, accepted_terms_at, referral_code, referred_by_user_id)
VALUES (@email, @password_hash, 'user', false, @accepted_terms_at, @referral_code, @referred_by)
RETURNING id, email, password_hash, role, is_active, created_at, email_verified, accepted_terms_at, referral_code, referred_by_user_id
""";
                command.Parameters.AddWithValue("email", email);
                command.Parameters.AddWithValue("password_hash", passwordHash);
                command.Parameters.AddWithValue("accepted_terms_at", acceptedTermsAt);
                command.Parameters.AddWithValue("referral_code", ReferralCodes.NewCode());
                command.Parameters.AddWithValue("referred_by", referredByUserId ?? (object)DBNull.Value);
                return ReadUsers(command).Single();
            }
            catch (PostgresException exception) when (exception.SqlState == "23505" && attempt < 7)
            {
                // A violation whose constraint name contains "email" means the address is taken,
                // so the loop stops at once with a user-facing error. Any other unique violation,
                // such as a referral-code collision, falls through to the next attempt.
                if (exception.ConstraintName?.Contains("email", StringComparison.OrdinalIgnoreCase) == true)
                {
                    throw new ArgumentException("An account with that email already exists.");
                }
            }
        }

        // Reached only if the loop finishes without returning or throwing.
        throw new InvalidOperationException("Could not allocate a referral code.");
    }

    /// <summary>
    /// Null when no user has this id.
    /// </summary>
    public UserRecord? GetUserById(long id)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT id, email, password_hash, role, is_active, created_at, email_verified, accepted_terms_at, referral_code, referred_by_user_id FROM users WHERE id=@id";
        command.Parameters.AddWithValue("id", id);
        return ReadUsers(command).FirstOrDefault();
    }

    /// <summary>
    /// The code is passed through ReferralCodes.Normalize before the exact comparison, so lookup
    /// matches the stored form produced for new codes.
    /// </summary>
    public UserRecord? GetUserByReferralCode(string code)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT id, email, password_hash, role, is_active, created_at, email_verified, accepted_terms_at, referral_code, referred_by_user_id FROM users WHERE referral_code=@code";
        command.Parameters.AddWithValue("code", ReferralCodes.Normalize(code));
        return ReadUsers(command).FirstOrDefault();
    }

    /// <summary>
    /// No result is returned; an unknown id simply updates nothing.
    /// </summary>
    public void MarkEmailVerified(long userId)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "UPDATE users SET email_verified=true WHERE id=@id";
        command.Parameters.AddWithValue("id", userId);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// All users in ascending id order.
    /// </summary>
    public List<UserRecord> ListUsers()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT id, email, password_hash, role, is_active, created_at, email_verified, accepted_terms_at, referral_code, referred_by_user_id FROM users ORDER BY id";
        return ReadUsers(command);
    }

    /// <summary>
    /// Uses RETURNING to give back the updated row in one round trip; null means no user had that
    /// id.
    /// </summary>
    public UserRecord? SetUserActive(long id, bool isActive)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "UPDATE users SET is_active=@is_active WHERE id=@id RETURNING id, email, password_hash, role, is_active, created_at, email_verified, accepted_terms_at, referral_code, referred_by_user_id";
        command.Parameters.AddWithValue("id", id);
        command.Parameters.AddWithValue("is_active", isActive);
        return ReadUsers(command).FirstOrDefault();
    }

    /// <summary>
    /// Stores the hash as given; hashing happens in the caller. Null when the id is unknown.
    /// </summary>
    public UserRecord? SetUserPassword(long id, string passwordHash)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "UPDATE users SET password_hash=@password_hash WHERE id=@id RETURNING id, email, password_hash, role, is_active, created_at, email_verified, accepted_terms_at, referral_code, referred_by_user_id";
        command.Parameters.AddWithValue("id", id);
        command.Parameters.AddWithValue("password_hash", passwordHash);
        return ReadUsers(command).FirstOrDefault();
    }

    /// <summary>
    /// Hands every strategy and bot without an owner to the given user, then, if the global config
    /// has no strategy, points it at that user's lowest-id strategy.
    /// </summary>
    public void AssignOrphanDataToUser(long userId)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // The statements run in this order so that strategies just adopted in the first UPDATE are
        // visible to the subquery in the third. The global config is only touched while its
        // strategy_id is NULL, and stays NULL if the user owns no strategies.
        command.CommandText = """
UPDATE strategies SET user_id=@user_id WHERE user_id IS NULL;
UPDATE bots SET user_id=@user_id WHERE user_id IS NULL;
UPDATE global_bot_config
SET strategy_id = COALESCE(strategy_id, (SELECT id FROM strategies WHERE user_id=@user_id ORDER BY id LIMIT 1))
WHERE id = 1 AND strategy_id IS NULL;
""";
        command.Parameters.AddWithValue("user_id", userId);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Returns null both when the bot does not exist and when its last_signal is NULL; callers
    /// cannot tell these apart.
    /// </summary>
    public string? GetBotLastSignal(long botId)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT last_signal FROM bots WHERE id=@id";
        command.Parameters.AddWithValue("id", botId);
        var v = command.ExecuteScalar();
        // ExecuteScalar gives null for no row and DBNull for a NULL column; both map to null.
        return v is null || v is DBNull ? null : Convert.ToString(v);
    }

    /// <summary>
    /// Passing null clears the stored signal.
    /// </summary>
    public void SetBotLastSignal(long botId, string? signal)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "UPDATE bots SET last_signal=@signal WHERE id=@id";
        command.Parameters.AddWithValue("id", botId);
        command.Parameters.AddWithValue("signal", (object?)signal ?? DBNull.Value);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Writes all four entry columns together, so a partial record cannot remain; any null argument
    /// stores NULL in its column.
    /// </summary>
    public void SetBotFixedEntry(long botId, DateTimeOffset? entryCandleOpenTime, string? entrySide, double? entryPrice, double? entryNotional)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
UPDATE bots
SET entry_candle_open_time=@entry_candle_open_time,
    entry_side=@entry_side,
    entry_price=@entry_price,
    entry_notional=@entry_notional
WHERE id=@id
""";
        command.Parameters.AddWithValue("id", botId);
        command.Parameters.AddWithValue("entry_candle_open_time", (object?)entryCandleOpenTime ?? DBNull.Value);
        command.Parameters.AddWithValue("entry_side", (object?)entrySide ?? DBNull.Value);
        command.Parameters.AddWithValue("entry_price", (object?)entryPrice ?? DBNull.Value);
        command.Parameters.AddWithValue("entry_notional", (object?)entryNotional ?? DBNull.Value);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Clears the whole entry by passing null for every field.
    /// </summary>
    public void ClearBotFixedEntry(long botId)
    {
        SetBotFixedEntry(botId, null, null, null, null);
    }

    /// <summary>
    /// Only strategies owned by the user, in ascending id order; ownerless strategies are excluded
    /// because NULL never equals the parameter.
    /// </summary>
    public List<StrategyRecord> ListStrategies(long userId)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT id, name, combine_mode, sma_enabled, sma_fast, sma_slow, ema_enabled, ema_fast, ema_slow, alma_enabled, alma_length, alma_offset, alma_sigma, rsi_enabled, rsi_period, rsi_oversold, rsi_overbought, rsi_sma_enabled, rsi_sma_period, updated_at, user_id, exit_mode, exit_candles\nFROM strategies WHERE user_id=@user_id ORDER BY id";
        command.Parameters.AddWithValue("user_id", userId);
        return ReadStrategies(command);
    }

    /// <summary>
    /// Scoped by owner: a strategy that exists but belongs to someone else returns null, the same
    /// as a missing one.
    /// </summary>
    public StrategyRecord? GetStrategy(long id, long userId)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT id, name, combine_mode, sma_enabled, sma_fast, sma_slow, ema_enabled, ema_fast, ema_slow, alma_enabled, alma_length, alma_offset, alma_sigma, rsi_enabled, rsi_period, rsi_oversold, rsi_overbought, rsi_sma_enabled, rsi_sma_period, updated_at, user_id, exit_mode, exit_candles\nFROM strategies WHERE id=@id AND user_id=@user_id";
        command.Parameters.AddWithValue("id", id);
        command.Parameters.AddWithValue("user_id", userId);
        return ReadStrategies(command).FirstOrDefault();
    }

    /// <summary>
    /// Looks up a strategy regardless of owner; COALESCE makes an ownerless strategy read as user
    /// 0.
    /// </summary>
    public StrategyRecord? GetStrategyById(long id)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT id, name, combine_mode, sma_enabled, sma_fast, sma_slow, ema_enabled, ema_fast, ema_slow, alma_enabled, alma_length, alma_offset, alma_sigma, rsi_enabled, rsi_period, rsi_oversold, rsi_overbought, rsi_sma_enabled, rsi_sma_period, updated_at, COALESCE(user_id, 0), exit_mode, exit_candles\nFROM strategies WHERE id=@id";
        command.Parameters.AddWithValue("id", id);
        return ReadStrategies(command).FirstOrDefault();
    }

    /// <summary>
    /// Validates first because ValidateStrategy also normalizes the record (combine mode, exit
    /// mode, exit candles) and BindStrategy must bind those normalized values.
    /// </summary>
    public StrategyRecord InsertStrategy(StrategyRecord strategy, long userId)
    {
        ValidateStrategy(strategy);
        using var connection = Open();
        using var command = connection.CreateCommand();
        // RETURNING hands back the stored row, including the database-set id and updated_at, in
        // the reader's column order.
        command.CommandText = """
INSERT INTO strategies (name, combine_mode, sma_enabled, sma_fast, sma_slow, ema_enabled, ema_fast, ema_slow, alma_enabled, alma_length, alma_offset, alma_sigma, rsi_enabled, rsi_period, rsi_oversold, rsi_overbought, rsi_sma_enabled, rsi_sma_period, exit_mode, exit_candles, user_id)
VALUES (@name, @combine_mode, @sma_enabled, @sma_fast, @sma_slow, @ema_enabled, @ema_fast, @ema_slow, @alma_enabled, @alma_length, @alma_offset, @alma_sigma, @rsi_enabled, @rsi_period, @rsi_oversold, @rsi_overbought, @rsi_sma_enabled, @rsi_sma_period, @exit_mode, @exit_candles, @user_id)
RETURNING id, name, combine_mode, sma_enabled, sma_fast, sma_slow, ema_enabled, ema_fast, ema_slow, alma_enabled, alma_length, alma_offset, alma_sigma, rsi_enabled, rsi_period, rsi_oversold, rsi_overbought, rsi_sma_enabled, rsi_sma_period, updated_at, user_id, exit_mode, exit_candles
""";
        BindStrategy(command, strategy);
        command.Parameters.AddWithValue("user_id", userId);
        // A duplicate name for the same owner fails on strategies_user_name_uidx and propagates as
        // a PostgresException.
        return ReadStrategies(command).Single();
    }

    /// <summary>
    /// Validation and normalization run before binding, as in InsertStrategy; updated_at is set by
    /// the database.
    /// </summary>
    public StrategyRecord? UpdateStrategy(long id, StrategyRecord strategy, long userId)
    {
        ValidateStrategy(strategy);
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
UPDATE strategies SET name=@name, combine_mode=@combine_mode, sma_enabled=@sma_enabled, sma_fast=@sma_fast, sma_slow=@sma_slow,
ema_enabled=@ema_enabled, ema_fast=@ema_fast, ema_slow=@ema_slow, alma_enabled=@alma_enabled, alma_length=@alma_length, alma_offset=@alma_offset, alma_sigma=@alma_sigma,
rsi_enabled=@rsi_enabled, rsi_period=@rsi_period, rsi_oversold=@rsi_oversold, rsi_overbought=@rsi_overbought,
rsi_sma_enabled=@rsi_sma_enabled, rsi_sma_period=@rsi_sma_period, exit_mode=@exit_mode, exit_candles=@exit_candles, updated_at=now()
WHERE id=@id AND user_id=@user_id
RETURNING id, name, combine_mode, sma_enabled, sma_fast, sma_slow, ema_enabled, ema_fast, ema_slow, alma_enabled, alma_length, alma_offset, alma_sigma, rsi_enabled, rsi_period, rsi_oversold, rsi_overbought, rsi_sma_enabled, rsi_sma_period, updated_at, user_id, exit_mode, exit_candles
""";
        command.Parameters.AddWithValue("id", id);
        command.Parameters.AddWithValue("user_id", userId);
        BindStrategy(command, strategy);
        // Null when no strategy matches both the id and the owner.
        return ReadStrategies(command).FirstOrDefault();
    }

    /// <summary>
    /// Refuses deletion while any bot, of any user, or the global config still points at the
    /// strategy, then deletes only if the caller owns it.
    /// </summary>
    public bool DeleteStrategy(long id, long userId)
    {
        using var connection = Open();
        using (var check = connection.CreateCommand())
        {
            // Sums two counts in one scalar, for example 2 bots plus 1 global reference gives 3,
            // which blocks deletion.
            check.CommandText = """
SELECT
	(SELECT COUNT(*) FROM bots WHERE strategy_id=@id) +
	(SELECT COUNT(*) FROM global_bot_config WHERE strategy_id=@id)
""";
            check.Parameters.AddWithValue("id", id);
            // Any reference at all raises InvalidOperationException before the delete runs.
            if (Convert.ToInt64(check.ExecuteScalar()) > 0)
            {
                throw new InvalidOperationException("Strategy is currently in use by bots or global customer settings.");
            }
        }

        using var command = connection.CreateCommand();
        // The owner filter makes deleting another user's strategy a no-op.
        command.CommandText = "DELETE FROM strategies WHERE id=@id AND user_id=@user_id";
        command.Parameters.AddWithValue("id", id);
        command.Parameters.AddWithValue("user_id", userId);
        // True only when a row was actually removed; false for a missing or unowned id.
        return command.ExecuteNonQuery() > 0;
    }

    /// <summary>
    /// All bots of every user in ascending id order; the inner join drops no rows because
    /// bots.strategy_id is a NOT NULL foreign key.
    /// </summary>
    public List<BotRecord> ListBots()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
SELECT b.id, b.name, b.symbol, b.timeframe, b.enabled, b.strategy_id, s.name AS strategy_name, b.order_quote_amount, b.poll_seconds,
b.sandbox, b.live_trading, b.leverage, b.margin_mode, b.stop_loss_pct, b.take_profit_pct, b.api_key_encrypted, b.api_secret_encrypted, b.updated_at, COALESCE(b.user_id, 0),
b.entry_candle_open_time, b.entry_price, b.entry_side, b.entry_notional
FROM bots b JOIN strategies s ON s.id = b.strategy_id ORDER BY b.id
""";
        return ReadBots(command);
    }

    /// <summary>
    /// Same query as above, restricted to one owner; ownerless bots are never returned here.
    /// </summary>
    public List<BotRecord> ListBots(long userId)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
SELECT b.id, b.name, b.symbol, b.timeframe, b.enabled, b.strategy_id, s.name AS strategy_name, b.order_quote_amount, b.poll_seconds,
b.sandbox, b.live_trading, b.leverage, b.margin_mode, b.stop_loss_pct, b.take_profit_pct, b.api_key_encrypted, b.api_secret_encrypted, b.updated_at, COALESCE(b.user_id, 0),
b.entry_candle_open_time, b.entry_price, b.entry_side, b.entry_notional
FROM bots b JOIN strategies s ON s.id = b.strategy_id WHERE b.user_id=@user_id ORDER BY b.id
""";
        command.Parameters.AddWithValue("user_id", userId);
        return ReadBots(command);
    }

    /// <summary>
    /// Owner-scoped lookup; a bot owned by another user returns null.
    /// </summary>
    public BotRecord? GetBot(long id, long userId)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
SELECT b.id, b.name, b.symbol, b.timeframe, b.enabled, b.strategy_id, s.name AS strategy_name, b.order_quote_amount, b.poll_seconds,
b.sandbox, b.live_trading, b.leverage, b.margin_mode, b.stop_loss_pct, b.take_profit_pct, b.api_key_encrypted, b.api_secret_encrypted, b.updated_at, COALESCE(b.user_id, 0),
b.entry_candle_open_time, b.entry_price, b.entry_side, b.entry_notional
FROM bots b JOIN strategies s ON s.id = b.strategy_id WHERE b.id=@id AND b.user_id=@user_id
""";
        command.Parameters.AddWithValue("id", id);
        command.Parameters.AddWithValue("user_id", userId);
        return ReadBots(command).FirstOrDefault();
    }

    /// <summary>
    /// Lookup by id alone, regardless of owner.
    /// </summary>
    public BotRecord? GetBotById(long id)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
SELECT b.id, b.name, b.symbol, b.timeframe, b.enabled, b.strategy_id, s.name AS strategy_name, b.order_quote_amount, b.poll_seconds,
b.sandbox, b.live_trading, b.leverage, b.margin_mode, b.stop_loss_pct, b.take_profit_pct, b.api_key_encrypted, b.api_secret_encrypted, b.updated_at, COALESCE(b.user_id, 0),
b.entry_candle_open_time, b.entry_price, b.entry_side, b.entry_notional
FROM bots b JOIN strategies s ON s.id = b.strategy_id WHERE b.id=@id
""";
        command.Parameters.AddWithValue("id", id);
        return ReadBots(command).FirstOrDefault();
    }

    /// <summary>
    /// Picks the first free name in the sequence "Trading Bot", "Trading Bot 2", "Trading Bot 3"
    /// and so on among the user's own bots, ignoring case.
    /// </summary>
    public string GenerateUniqueCustomerBotName(long userId)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT name FROM bots WHERE user_id=@user_id";
        command.Parameters.AddWithValue("user_id", userId);
        // Case-insensitive set, so an existing "trading bot" counts as taken for "Trading Bot".
        var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // The reader is disposed at the end of this block, before any further work on the
        // connection.
        using (var reader = command.ExecuteReader())
        {
            while (reader.Read())
            {
                existing.Add(reader.GetString(0));
            }
        }

        const string baseName = "Trading Bot";
        if (!existing.Contains(baseName))
        {
            return baseName;
        }

        // Numbering starts at 2, because the bare base name plays the role of number 1. With
        // "Trading Bot" and "Trading Bot 2" taken, the result is "Trading Bot 3".
        for (var suffix = 2; suffix <= 1000; suffix++)
        {
            var candidate = $"{baseName} {suffix}";
            if (!existing.Contains(candidate))
            {
                return candidate;
            }
        }

        // Used only when names 2 through 1000 are all taken; the current Unix time in seconds
        // becomes the suffix.
        return $"{baseName} {DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
    }

    /// <summary>
    /// Validates and normalizes the bot, checks that its strategy exists, inserts it, then reads it
    /// back through GetBot to get the joined strategy name and the masking fields.
    /// </summary>
    public BotRecord InsertBot(BotRecord bot, long userId, bool requireOwnedStrategy = true)
    {
        // ValidateBot rewrites MarginMode and Symbol on the record, so "eth/usdt" is stored as
        // "ETHUSDT".
        ValidateBot(bot);
        // With requireOwnedStrategy true the strategy must belong to the same user; with false,
        // any existing strategy id is accepted.
        if (requireOwnedStrategy ? GetStrategy(bot.StrategyId, userId) == null : GetStrategyById(bot.StrategyId) == null)
        {
            throw new ArgumentException("Strategy not found.");
        }

        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
INSERT INTO bots (name, symbol, timeframe, enabled, strategy_id, order_quote_amount, poll_seconds, sandbox, live_trading, leverage, margin_mode, stop_loss_pct, take_profit_pct, api_key_encrypted, api_secret_encrypted, user_id)
VALUES (@name, @symbol, @timeframe, @enabled, @strategy_id, @order_quote_amount, @poll_seconds, @sandbox, @live_trading, @leverage, @margin_mode, @stop_loss_pct, @take_profit_pct, @api_key_encrypted, @api_secret_encrypted, @user_id)
RETURNING id
""";
        // BindBot always binds both percentage columns to NULL, so a new bot never stores a
        // stop-loss or take-profit value from the record.
        BindBot(command, bot);
        command.Parameters.AddWithValue("user_id", userId);
        var id = Convert.ToInt64(command.ExecuteScalar());
        // The row was just inserted with this owner, so the re-read is expected to find it.
        return GetBot(id, userId)!;
    }

    /// <summary>
    /// Updates one owned bot. With updateKeys false the stored encrypted API key and secret are
    /// left untouched, because those columns are absent from the SQL and their parameters are never
    /// bound.
    /// </summary>
    public BotRecord? UpdateBot(long id, BotRecord bot, long userId, bool updateKeys, bool requireOwnedStrategy = true)
    {
        ValidateBot(bot);
        if (requireOwnedStrategy ? GetStrategy(bot.StrategyId, userId) == null : GetStrategyById(bot.StrategyId) == null)
        {
            throw new ArgumentException("Strategy not found.");
        }

        using var connection = Open();
        using var command = connection.CreateCommand();
        // The two statements differ only in whether the key and secret columns are written;
        // updated_at is refreshed in both.
        command.CommandText = updateKeys ? """
UPDATE bots SET name=@name, symbol=@symbol, timeframe=@timeframe, enabled=@enabled, strategy_id=@strategy_id, order_quote_amount=@order_quote_amount,
poll_seconds=@poll_seconds, sandbox=@sandbox, live_trading=@live_trading, leverage=@leverage, margin_mode=@margin_mode, stop_loss_pct=@stop_loss_pct,
take_profit_pct=@take_profit_pct, api_key_encrypted=@api_key_encrypted, api_secret_encrypted=@api_secret_encrypted, updated_at=now()
WHERE id=@id AND user_id=@user_id
""" : """
UPDATE bots SET name=@name, symbol=@symbol, timeframe=@timeframe, enabled=@enabled, strategy_id=@strategy_id, order_quote_amount=@order_quote_amount,
poll_seconds=@poll_seconds, sandbox=@sandbox, live_trading=@live_trading, leverage=@leverage, margin_mode=@margin_mode, stop_loss_pct=@stop_loss_pct,
take_profit_pct=@take_profit_pct, updated_at=now()
WHERE id=@id AND user_id=@user_id
""";
        command.Parameters.AddWithValue("id", id);
        command.Parameters.AddWithValue("user_id", userId);
        BindBot(command, bot, updateKeys);
        // Zero affected rows means the bot is missing or owned by someone else, which yields null;
        // otherwise the fresh row is read back.
        return command.ExecuteNonQuery() == 0 ? null : GetBot(id, userId);
    }

    /// <summary>
    /// Owner-scoped enable or disable; null when no owned bot matched.
    /// </summary>
    public BotRecord? SetBotEnabled(long id, long userId, bool enabled)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "UPDATE bots SET enabled=@enabled, updated_at=now() WHERE id=@id AND user_id=@user_id";
        command.Parameters.AddWithValue("id", id);
        command.Parameters.AddWithValue("user_id", userId);
        command.Parameters.AddWithValue("enabled", enabled);
        return command.ExecuteNonQuery() == 0 ? null : GetBot(id, userId);
    }

    /// <summary>
    /// Toggles a bot without any owner check. RETURNING user_id lets the fresh row be read back
    /// through the owner-scoped GetBot.
    /// </summary>
    public BotRecord? SetBotEnabledSystem(long id, bool enabled)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "UPDATE bots SET enabled=@enabled, updated_at=now() WHERE id=@id RETURNING user_id";
        command.Parameters.AddWithValue("id", id);
        command.Parameters.AddWithValue("enabled", enabled);
        var result = command.ExecuteScalar();
        // Null when no bot matched. Null is also returned when the bot exists but has no owner,
        // since the returned user_id is DBNull, even though the update itself was applied.
        return result is null || result is DBNull ? null : GetBot(id, Convert.ToInt64(result));
    }

    /// <summary>
    /// Owner-scoped delete. Per the schema, the bot's trade events keep their rows with bot_id set
    /// to NULL, and its api_key_audits rows are removed by cascade.
    /// </summary>
    public bool DeleteBot(long id, long userId)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "DELETE FROM bots WHERE id=@id AND user_id=@user_id";
        command.Parameters.AddWithValue("id", id);
        command.Parameters.AddWithValue("user_id", userId);
        return command.ExecuteNonQuery() > 0;
    }

    /// <summary>
    /// Appends one trade event; event_time is filled by the database default.
    /// </summary>
    public void InsertTradeEvent(TradeEventRecord trade)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
INSERT INTO trade_events (bot_id, strategy_id, symbol, side, amount, mode, status, position_side, pnl, remark)
VALUES (@bot_id, @strategy_id, @symbol, @side, @amount, @mode, @status, @position_side, @pnl, @remark)
""";
        // Nullable fields are sent as DBNull, because ADO.NET parameters need DBNull rather than
        // null to store SQL NULL.
        command.Parameters.AddWithValue("bot_id", trade.BotId ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("strategy_id", trade.StrategyId ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("symbol", trade.Symbol);
        command.Parameters.AddWithValue("side", trade.Side);
        command.Parameters.AddWithValue("amount", trade.Amount);
        command.Parameters.AddWithValue("mode", trade.Mode);
        command.Parameters.AddWithValue("status", trade.Status);
        command.Parameters.AddWithValue("position_side", trade.PositionSide ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("pnl", trade.Pnl ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("remark", trade.Remark ?? (object)DBNull.Value);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Returns the number of deleted trade events.
    /// </summary>
    public int DeleteTradeEventsForUser(long userId, bool isAdmin = false)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        if (isAdmin)
        {
            // Admin mode deletes every trade event, including those from other users and those no
            // longer linked to any bot.
            command.CommandText = "DELETE FROM trade_events";
        }
        else
        {
            // Non-admin mode deletes only events whose bot belongs to the user; events with a NULL
            // bot_id are never matched by IN.
            command.CommandText = """
DELETE FROM trade_events
WHERE bot_id IN (SELECT id FROM bots WHERE user_id = @user_id)
""";
            command.Parameters.AddWithValue("user_id", userId);
        }
        return command.ExecuteNonQuery();
    }

    /// <summary>
    /// Newest first. An event is visible when its bot belongs to the user; events with no bot are
    /// visible only to users whose role is 'admin'. An admin does not see other users' bot events
    /// here.
    /// </summary>
    public List<TradeEventRecord> ListTradeEvents(long userId, int limit = 50)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
SELECT t.id, t.event_time, t.bot_id, t.strategy_id, t.symbol, t.side, t.amount, t.mode, t.status, t.position_side, t.pnl, t.remark
FROM trade_events t
LEFT JOIN bots b ON b.id = t.bot_id
WHERE b.user_id = @user_id OR (t.bot_id IS NULL AND EXISTS (SELECT 1 FROM users u WHERE u.id=@user_id AND u.role='admin'))
ORDER BY t.id DESC LIMIT @limit
""";
        command.Parameters.AddWithValue("user_id", userId);
        command.Parameters.AddWithValue("limit", limit);
        using var reader = command.ExecuteReader();
        var records = new List<TradeEventRecord>();
        while (reader.Read())
        {
            // amount and pnl are numeric columns, converted to double through GetValue; the
            // FieldCount check on remark always holds for this twelve-column query.
            records.Add(new TradeEventRecord
            {
                Id = reader.GetInt64(0),
                EventTime = reader.GetFieldValue<DateTimeOffset>(1),
                BotId = reader.IsDBNull(2) ? null : reader.GetInt64(2),
                StrategyId = reader.IsDBNull(3) ? null : reader.GetInt64(3),
                Symbol = reader.GetString(4),
                Side = reader.GetString(5),
                Amount = Convert.ToDouble(reader.GetValue(6)),
                Mode = reader.GetString(7),
                Status = reader.GetString(8),
                PositionSide = reader.IsDBNull(9) ? null : reader.GetString(9),
                Pnl = reader.IsDBNull(10) ? null : Convert.ToDouble(reader.GetValue(10)),
                Remark = reader.FieldCount > 11 && !reader.IsDBNull(11) ? reader.GetString(11) : null
            });
        }
        return records;
    }

    /// <summary>
    /// Counts the user's bots regardless of enabled or live state.
    /// </summary>
    public int CountBots(long userId)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT COUNT(*) FROM bots WHERE user_id=@user_id";
        command.Parameters.AddWithValue("user_id", userId);
        return Convert.ToInt32(command.ExecuteScalar());
    }

    /// <summary>
    /// Switches off live trading for all of the user's live bots and also disables each of them. In
    /// PostgreSQL, CASE reads the row's old live_trading value, which the WHERE guarantees is true,
    /// so every affected bot ends with enabled = false.
    /// </summary>
    public void DisableLiveBots(long userId)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
UPDATE bots SET live_trading=false, enabled=CASE WHEN live_trading THEN false ELSE enabled END, updated_at=now()
WHERE user_id=@user_id AND live_trading=true
""";
        command.Parameters.AddWithValue("user_id", userId);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Exact, case-sensitive code match with no trimming or lowercasing; null when the plan does
    /// not exist.
    /// </summary>
    public PlanSnapshot? GetPlanByCode(string code)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT code, max_bots, live_trading_allowed FROM plans WHERE code=@code";
        command.Parameters.AddWithValue("code", code);
        using var reader = command.ExecuteReader();
        if (!reader.Read())
        {
            return null;
        }
        return new PlanSnapshot(reader.GetString(0), reader.GetInt32(1), reader.GetBoolean(2));
    }

    /// <summary>
    /// Same lookup as GetPlanByCode with the id and prices added; COALESCE turns a NULL price into
    /// 0.
    /// </summary>
    public PlanRow? GetPlanRow(string code)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT id, code, max_bots, live_trading_allowed, COALESCE(price_month, 0), COALESCE(price_year, 0) FROM plans WHERE code=@code";
        command.Parameters.AddWithValue("code", code);
        using var reader = command.ExecuteReader();
        if (!reader.Read())
        {
            return null;
        }
        return new PlanRow(
            reader.GetInt64(0), 
            reader.GetString(1), 
            reader.GetInt32(2), 
            reader.GetBoolean(3),
            reader.GetDecimal(4),
            reader.GetDecimal(5));
    }

    /// <summary>
    /// Ordering places 'free' first, then the other plans by monthly price, then by id to break
    /// ties.
    /// </summary>
    public List<PlanRow> ListPlanRows()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
SELECT id, code, max_bots, live_trading_allowed, COALESCE(price_month, 0), COALESCE(price_year, 0)
FROM plans
ORDER BY CASE WHEN code = 'free' THEN 0 ELSE 1 END, price_month ASC, id ASC
""";
        using var reader = command.ExecuteReader();
        var records = new List<PlanRow>();
        while (reader.Read())
        {
            records.Add(new PlanRow(
                reader.GetInt64(0),
                reader.GetString(1),
                reader.GetInt32(2),
                reader.GetBoolean(3),
                reader.GetDecimal(4),
                reader.GetDecimal(5)));
        }
        return records;
    }

    /// <summary>
    /// Creates a plan with its code trimmed and lowercased, so " Pro " is stored as "pro"; a
    /// duplicate code becomes an ArgumentException.
    /// </summary>
    public PlanRow CreatePlan(string code, decimal priceMonth, decimal priceYear, int maxBots, bool liveAllowed)
    {
        var normalizedCode = code.Trim().ToLowerInvariant();
        using var connection = Open();
        try
        {
            using var command = connection.CreateCommand();
            command.CommandText = """
INSERT INTO plans (code, max_bots, live_trading_allowed, price_month, price_year)
VALUES (@code, @max_bots, @live_allowed, @price_month, @price_year)
RETURNING id, code, max_bots, live_trading_allowed, COALESCE(price_month, 0), COALESCE(price_year, 0)
""";
            command.Parameters.AddWithValue("code", normalizedCode);
            command.Parameters.AddWithValue("max_bots", maxBots);
            command.Parameters.AddWithValue("live_allowed", liveAllowed);
            command.Parameters.AddWithValue("price_month", priceMonth);
            command.Parameters.AddWithValue("price_year", priceYear);
            using var reader = command.ExecuteReader();
            // An INSERT ... RETURNING that succeeds always yields one row, so the result of Read
            // is not checked.
            reader.Read();
            var plan = new PlanRow(
                reader.GetInt64(0),
                reader.GetString(1),
                reader.GetInt32(2),
                reader.GetBoolean(3),
                reader.GetDecimal(4),
                reader.GetDecimal(5));
            // Closes the reader once the single row has been mapped, before logging and returning.
            reader.Close();
            // InsertSystemLog opens its own connection and swallows its own errors, so logging
            // cannot turn a successful insert into a failure.
            InsertSystemLog("INFO", "Admin", $"Plan '{normalizedCode}' created: ${priceMonth}/mo, ${priceYear}/yr (max bots: {maxBots}, live: {liveAllowed}).");
            return plan;
        }
        catch (PostgresException exception) when (exception.SqlState == "23505")
        {
            throw new ArgumentException($"Plan '{normalizedCode}' already exists.");
        }
    }

    /// <summary>
    /// Removes a plan and moves its subscribers back to 'free'; the result and message report what
    /// happened instead of throwing for expected cases.
    /// </summary>
    public bool DeletePlan(string code, out string message)
    {
        var normalizedCode = code.Trim().ToLowerInvariant();
        // The 'free' plan is the fallback target for reassignment, so it can never be removed.
        if (string.Equals(normalizedCode, "free", StringComparison.OrdinalIgnoreCase))
        {
            message = "The default 'free' plan cannot be removed.";
            return false;
        }

        using var connection = Open();
        // All steps below share one transaction. Returning early or throwing before Commit
        // disposes the transaction uncommitted, which rolls it back and leaves the plan,
        // subscriptions and bots unchanged.
        using var transaction = connection.BeginTransaction();
        long planId;
        long freePlanId;
        int reassigned;

        using (var select = connection.CreateCommand())
        {
            select.Transaction = transaction;
            select.CommandText = "SELECT id FROM plans WHERE code = @code";
            select.Parameters.AddWithValue("code", normalizedCode);
            var result = select.ExecuteScalar();
            if (result is null || result is DBNull)
            {
                message = $"Plan '{normalizedCode}' was not found.";
                return false;
            }
            planId = Convert.ToInt64(result);
        }

        using (var selectFree = connection.CreateCommand())
        {
            selectFree.Transaction = transaction;
            selectFree.CommandText = "SELECT id FROM plans WHERE code = @free_code";
            selectFree.Parameters.AddWithValue("free_code", "free");
            var result = selectFree.ExecuteScalar();
            if (result is null || result is DBNull)
            {
                // Without the free plan there is nothing to reassign subscribers to; the exception
                // rolls back through the disposed transaction.
                throw new InvalidOperationException("Default 'free' plan is missing from database.");
            }
            freePlanId = Convert.ToInt64(result);
        }

        using (var disableLive = connection.CreateCommand())
        {
            disableLive.Transaction = transaction;
            // Must run before subscriptions are reassigned, because it finds the affected users
            // through subscriptions.plan_id; after the revert, the subquery would match nobody.
            // Each live bot also gets disabled, as in DisableLiveBots.
            disableLive.CommandText = """
UPDATE bots SET
	live_trading = false,
	enabled = CASE WHEN live_trading THEN false ELSE enabled END,
	updated_at = now()
WHERE user_id IN (SELECT user_id FROM subscriptions WHERE plan_id = @plan_id)
	AND live_trading = true
""";
            disableLive.Parameters.AddWithValue("plan_id", planId);
            disableLive.ExecuteNonQuery();
        }

        using (var revert = connection.CreateCommand())
        {
            revert.Transaction = transaction;
            // Moves every subscriber to free with status 'none' and no period end. This must run
            // before the plan row is deleted, since subscriptions.plan_id references plans.
            revert.CommandText = """
UPDATE subscriptions SET
	plan_id = @free_id,
	status = 'none',
	current_period_end = NULL,
	updated_at = now()
WHERE plan_id = @plan_id
""";
            revert.Parameters.AddWithValue("free_id", freePlanId);
            revert.Parameters.AddWithValue("plan_id", planId);
            // The number of reassigned subscriptions feeds the log and the user message.
            reassigned = revert.ExecuteNonQuery();
        }

        using (var delete = connection.CreateCommand())
        {
            delete.Transaction = transaction;
            delete.CommandText = "DELETE FROM plans WHERE id = @plan_id";
            delete.Parameters.AddWithValue("plan_id", planId);
            delete.ExecuteNonQuery();
        }

        // Logging happens only after the commit, so a failed deletion writes no log entry.
        transaction.Commit();
        InsertSystemLog("INFO", "Admin", $"Plan '{normalizedCode}' removed. Reassigned {reassigned} subscription(s) to 'free'.");
        // For example, deleting a plan with 3 subscribers yields "removed and 3 subscription(s)
        // reverted to Free."
        message = reassigned > 0
            ? $"Plan '{normalizedCode}' removed and {reassigned} subscription(s) reverted to Free."
            : $"Plan '{normalizedCode}' removed successfully.";
        return true;
    }

    /// <summary>
    /// Both prices are always overwritten, while max_bots and live_trading_allowed keep their
    /// stored values when the argument is null. Returns the number of rows updated, 0 when the code
    /// is unknown.
    /// </summary>
    public int UpdatePlanPricing(string code, decimal priceMonth, decimal priceYear, int? maxBots = null, bool? liveAllowed = null)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
UPDATE plans SET
	price_month = @price_month,
	price_year = @price_year,
	max_bots = COALESCE(@max_bots, max_bots),
	live_trading_allowed = COALESCE(@live_allowed, live_trading_allowed)
WHERE code = @code
""";
        // The code is trimmed and lowercased here, while the log message below shows the code
        // exactly as passed.
        command.Parameters.AddWithValue("code", code.Trim().ToLowerInvariant());
        command.Parameters.AddWithValue("price_month", priceMonth);
        command.Parameters.AddWithValue("price_year", priceYear);
        command.Parameters.AddWithValue("max_bots", (object?)maxBots ?? DBNull.Value);
        command.Parameters.AddWithValue("live_allowed", (object?)liveAllowed ?? DBNull.Value);
        var affected = command.ExecuteNonQuery();
        // Null limits are shown as "keep" in the log; the message is written even when no row was
        // updated.
        InsertSystemLog("INFO", "Admin", $"Plan '{code}' updated: ${priceMonth}/mo, ${priceYear}/yr (max bots: {maxBots?.ToString() ?? "keep"}, live: {liveAllowed?.ToString() ?? "keep"}). Rows affected: {affected}");
        return affected;
    }

    /// <summary>
    /// Reads the user's single subscription joined to its plan code; null when the user has none.
    /// </summary>
    public SubscriptionRow? GetSubscription(long userId)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
SELECT s.user_id, s.plan_id, p.code, s.status, s.current_period_end, s.billing_country, s.payment_provider, s.nowpayments_invoice_id
FROM subscriptions s JOIN plans p ON p.id = s.plan_id
WHERE s.user_id=@user_id
""";
        command.Parameters.AddWithValue("user_id", userId);
        using var reader = command.ExecuteReader();
        if (!reader.Read())
        {
            return null;
        }

        var uid = reader.GetInt64(0);
        var planId = reader.GetInt64(1);
        var planCode = reader.GetString(2);
        var status = reader.GetString(3);
        DateTimeOffset? end = reader.IsDBNull(4) ? null : reader.GetFieldValue<DateTimeOffset>(4);
        var country = reader.IsDBNull(5) ? null : reader.GetString(5);
        // A NULL provider reads as the same default string the schema and UpsertSubscription use.
        var paymentProvider = reader.IsDBNull(6) ? "nowpayments" : reader.GetString(6);
        var npInvoiceId = reader.IsDBNull(7) ? null : reader.GetString(7);
        return new SubscriptionRow(uid, planId, planCode, status, end, country, paymentProvider, npInvoiceId);
    }

    /// <summary>
    /// Creates or replaces the user's single subscription row; subscriptions.user_id is unique, so
    /// ON CONFLICT (user_id) always targets that row.
    /// </summary>
    public void UpsertSubscription(
        long userId,
        long planId,
        string status,
        DateTimeOffset? periodEnd,
        string? billingCountry,
        string paymentProvider = "nowpayments",
        string? nowpaymentsInvoiceId = null)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // On conflict, plan, status, period end and provider are replaced, but billing_country and
        // the invoice id keep their stored values when the new value is NULL, so callers can pass
        // null to leave them unchanged.
        command.CommandText = """
INSERT INTO subscriptions (user_id, plan_id, status, current_period_end, billing_country, payment_provider, nowpayments_invoice_id, updated_at)
VALUES (@user_id, @plan_id, @status, @period_end, @country, @provider, @np_invoice_id, now())
ON CONFLICT (user_id) DO UPDATE SET
	plan_id=EXCLUDED.plan_id,
	status=EXCLUDED.status,
	current_period_end=EXCLUDED.current_period_end,
	billing_country=COALESCE(EXCLUDED.billing_country, subscriptions.billing_country),
	payment_provider=EXCLUDED.payment_provider,
	nowpayments_invoice_id=COALESCE(EXCLUDED.nowpayments_invoice_id, subscriptions.nowpayments_invoice_id),
	updated_at=now()
""";
        command.Parameters.AddWithValue("user_id", userId);
        command.Parameters.AddWithValue("plan_id", planId);
        command.Parameters.AddWithValue("status", status);
        // The period end is converted to UTC before binding; null stores no end date.
        command.Parameters.AddWithValue("period_end", (object?)periodEnd?.ToUniversalTime() ?? DBNull.Value);
        command.Parameters.AddWithValue("country", (object?)billingCountry ?? DBNull.Value);
        command.Parameters.AddWithValue("provider", paymentProvider);
        command.Parameters.AddWithValue("np_invoice_id", (object?)nowpaymentsInvoiceId ?? DBNull.Value);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Issues a single-use or reusable token and returns the raw value for the caller to deliver;
    /// only its hash is stored.
    /// </summary>
    public string CreateAuthToken(long userId, string purpose, TimeSpan ttl)
    {
        // 32 random bytes from the cryptographic generator, as 64 lowercase hex characters.
        var raw = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
INSERT INTO auth_tokens (user_id, purpose, token_hash, expires_at)
VALUES (@user_id, @purpose, @hash, @expires)
""";
        command.Parameters.AddWithValue("user_id", userId);
        command.Parameters.AddWithValue("purpose", purpose);
        // Storing HashToken(raw) means a lookup only needs to hash the presented token the same
        // way, and the stored value alone does not reveal it.
        command.Parameters.AddWithValue("hash", HashToken(raw));
        // Expiry is computed in UTC from the current time plus the given lifetime.
        command.Parameters.AddWithValue("expires", DateTimeOffset.UtcNow.Add(ttl));
        command.ExecuteNonQuery();
        return raw;
    }

    /// <summary>
    /// Validates and consumes a token in one UPDATE, returning its owner and purpose, or null when
    /// the token is unknown, expired or already used.
    /// </summary>
    public (long UserId, string Purpose)? ConsumeAuthToken(string token)
    {
        var hash = HashToken(token);
        using var connection = Open();
        using var command = connection.CreateCommand();
        // Only unexpired tokens match. used_at records the first use and COALESCE keeps that first
        // time on later calls. Tokens with purpose 'verify' stay usable until they expire; any
        // other purpose matches only while used_at is still NULL, so it works once.
        command.CommandText = """
UPDATE auth_tokens SET used_at=COALESCE(used_at, now())
WHERE token_hash=@hash AND expires_at > now()
	AND (used_at IS NULL OR purpose = 'verify')
RETURNING user_id, purpose
""";
        command.Parameters.AddWithValue("hash", hash);
        using var reader = command.ExecuteReader();
        if (!reader.Read())
        {
            return null;
        }
        return (reader.GetInt64(0), reader.GetString(1));
    }

    /// <summary>
    /// Levels in ascending order; after Initialize this includes levels 1 to 5.
    /// </summary>
    public List<CommissionLevelRow> ListCommissionLevels()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT level, percent, is_enabled FROM commission_levels ORDER BY level";
        using var reader = command.ExecuteReader();
        var records = new List<CommissionLevelRow>();
        while (reader.Read())
        {
            records.Add(new CommissionLevelRow(reader.GetInt32(0), reader.GetDecimal(1), reader.GetBoolean(2)));
        }
        return records;
    }

    /// <summary>
    /// Inserts a level or overwrites both its percent and its enabled flag.
    /// </summary>
    public void UpsertCommissionLevel(int level, decimal percent, bool isEnabled)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
INSERT INTO commission_levels (level, percent, is_enabled) VALUES (@level, @percent, @enabled)
ON CONFLICT (level) DO UPDATE SET percent=EXCLUDED.percent, is_enabled=EXCLUDED.is_enabled
""";
        command.Parameters.AddWithValue("level", level);
        command.Parameters.AddWithValue("percent", percent);
        command.Parameters.AddWithValue("enabled", isEnabled);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Returns everyone below the user in the referral tree, with depth 1 for direct referrals, 2
    /// for their referrals, and so on, ordered by depth and then id.
    /// </summary>
    public List<ReferralNode> ListDownline(long userId)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // The recursion stops once a row reaches depth 64, which also bounds the walk if referral
        // links ever form a cycle. For example, A referred B and B referred C gives B at depth 1
        // and C at depth 2.
        command.CommandText = """
WITH RECURSIVE tree AS (
	SELECT id, email, referral_code, referred_by_user_id, 1 AS depth
	FROM users WHERE referred_by_user_id=@id
	UNION ALL
	SELECT u.id, u.email, u.referral_code, u.referred_by_user_id, t.depth + 1
	FROM users u JOIN tree t ON u.referred_by_user_id = t.id
	WHERE t.depth < 64
)
SELECT id, email, referral_code, referred_by_user_id, depth FROM tree ORDER BY depth, id
""";
        command.Parameters.AddWithValue("id", userId);
        using var reader = command.ExecuteReader();
        var records = new List<ReferralNode>();
        while (reader.Read())
        {
            // A NULL referral code is mapped to an empty string; referred_by_user_id is never NULL
            // here, because every row was found through that column.
            records.Add(new ReferralNode(
                reader.GetInt64(0),
                reader.GetString(1),
                reader.IsDBNull(2) ? "" : reader.GetString(2),
                reader.GetInt64(3),
                reader.GetInt32(4)));
        }
        return records;
    }

    /// <summary>
    /// Counts only direct referrals, the same users as depth 1 in ListDownline.
    /// </summary>
    public int CountDirectReferrals(long userId)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT COUNT(*) FROM users WHERE referred_by_user_id=@id";
        command.Parameters.AddWithValue("id", userId);
        return Convert.ToInt32(command.ExecuteScalar());
    }

    /// <summary>
    /// Records a new payment attempt as unprocessed, with created and updated times set by the
    /// database. A duplicate order id violates the unique constraint, and the exception propagates.
    /// </summary>
    public PaymentTransactionRecord CreatePaymentTransaction(
        long userId,
        string orderId,
        string provider,
        string planCode,
        string interval,
        decimal priceAmount,
        string priceCurrency,
        string? invoiceId,
        string? invoiceUrl,
        string paymentStatus = "waiting")
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
INSERT INTO payment_transactions (user_id, order_id, provider, plan_code, interval, price_amount, price_currency, invoice_id, invoice_url, payment_status, is_processed, created_at, updated_at)
VALUES (@user_id, @order_id, @provider, @plan_code, @interval, @price_amount, @price_currency, @invoice_id, @invoice_url, @payment_status, false, now(), now())
RETURNING id, user_id, order_id, provider, plan_code, interval, price_amount, price_currency, pay_amount, pay_currency, actually_paid, payment_id, invoice_id, invoice_url, payment_status, is_processed, raw_payload, created_at, updated_at, processed_at
""";
        command.Parameters.AddWithValue("user_id", userId);
        command.Parameters.AddWithValue("order_id", orderId);
        command.Parameters.AddWithValue("provider", provider);
        command.Parameters.AddWithValue("plan_code", planCode);
        command.Parameters.AddWithValue("interval", interval);
        command.Parameters.AddWithValue("price_amount", priceAmount);
        command.Parameters.AddWithValue("price_currency", priceCurrency);
        command.Parameters.AddWithValue("invoice_id", (object?)invoiceId ?? DBNull.Value);
        command.Parameters.AddWithValue("invoice_url", (object?)invoiceUrl ?? DBNull.Value);
        command.Parameters.AddWithValue("payment_status", paymentStatus);

        // RETURNING yields the full row, mapped by the shared payment reader.
        return ReadPaymentTransactions(command).Single();
    }

    /// <summary>
    /// order_id is unique, so at most one row matches.
    /// </summary>
    public PaymentTransactionRecord? GetPaymentTransactionByOrderId(string orderId)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
SELECT id, user_id, order_id, provider, plan_code, interval, price_amount, price_currency, pay_amount, pay_currency, actually_paid, payment_id, invoice_id, invoice_url, payment_status, is_processed, raw_payload, created_at, updated_at, processed_at
FROM payment_transactions
WHERE order_id=@order_id
""";
        command.Parameters.AddWithValue("order_id", orderId);
        return ReadPaymentTransactions(command).FirstOrDefault();
    }

    /// <summary>
    /// payment_id has no unique constraint; if several rows share a value, the first row the
    /// database returns is used.
    /// </summary>
    public PaymentTransactionRecord? GetPaymentTransactionByPaymentId(string paymentId)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
SELECT id, user_id, order_id, provider, plan_code, interval, price_amount, price_currency, pay_amount, pay_currency, actually_paid, payment_id, invoice_id, invoice_url, payment_status, is_processed, raw_payload, created_at, updated_at, processed_at
FROM payment_transactions
WHERE payment_id=@payment_id
""";
        command.Parameters.AddWithValue("payment_id", paymentId);
        return ReadPaymentTransactions(command).FirstOrDefault();
    }

    /// <summary>
    /// Applies a provider status update: the status is always replaced, while each other field
    /// changes only when a non-null value is supplied. is_processed is not touched.
    /// </summary>
    public void UpdatePaymentTransactionStatus(
        long id,
        string paymentStatus,
        string? paymentId,
        string? invoiceId,
        decimal? payAmount,
        string? payCurrency,
        decimal? actuallyPaid,
        string? rawPayload)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // COALESCE(@x, column) keeps the stored value when the parameter is NULL, so a partial
        // update does not erase data from earlier ones.
        command.CommandText = """
UPDATE payment_transactions SET
	payment_status=@payment_status,
	payment_id=COALESCE(@payment_id, payment_id),
	invoice_id=COALESCE(@invoice_id, invoice_id),
	pay_amount=COALESCE(@pay_amount, pay_amount),
	pay_currency=COALESCE(@pay_currency, pay_currency),
	actually_paid=COALESCE(@actually_paid, actually_paid),
	raw_payload=COALESCE(@raw_payload, raw_payload),
	updated_at=now()
WHERE id=@id
""";
        command.Parameters.AddWithValue("id", id);
        command.Parameters.AddWithValue("payment_status", paymentStatus);
        command.Parameters.AddWithValue("payment_id", (object?)paymentId ?? DBNull.Value);
        command.Parameters.AddWithValue("invoice_id", (object?)invoiceId ?? DBNull.Value);
        command.Parameters.AddWithValue("pay_amount", (object?)payAmount ?? DBNull.Value);
        command.Parameters.AddWithValue("pay_currency", (object?)payCurrency ?? DBNull.Value);
        command.Parameters.AddWithValue("actually_paid", (object?)actuallyPaid ?? DBNull.Value);
        command.Parameters.AddWithValue("raw_payload", (object?)rawPayload ?? DBNull.Value);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Marks the transaction as processed at the caller-supplied time; updated_at uses the database
    /// clock.
    /// </summary>
    public void MarkPaymentTransactionProcessed(long id, DateTimeOffset processedAt)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
UPDATE payment_transactions SET is_processed=true, processed_at=@processed_at, updated_at=now() WHERE id=@id
""";
        command.Parameters.AddWithValue("id", id);
        command.Parameters.AddWithValue("processed_at", processedAt);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// The user's transactions, newest first by creation time; this limit is not capped.
    /// </summary>
    public List<PaymentTransactionRecord> ListPaymentTransactions(long userId, int limit = 20)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
SELECT id, user_id, order_id, provider, plan_code, interval, price_amount, price_currency, pay_amount, pay_currency, actually_paid, payment_id, invoice_id, invoice_url, payment_status, is_processed, raw_payload, created_at, updated_at, processed_at
FROM payment_transactions
WHERE user_id=@user_id
ORDER BY created_at DESC
LIMIT @limit
""";
        command.Parameters.AddWithValue("user_id", userId);
        command.Parameters.AddWithValue("limit", limit);
        return ReadPaymentTransactions(command);
    }

    /// <summary>
    /// Every recorded payout is stored with status 'completed'.
    /// </summary>
    public void RecordAffiliatePayout(long userId, decimal amount, string currency, string? txHash, string? note)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
INSERT INTO affiliate_payouts (user_id, amount, currency, tx_hash, note, status, created_at)
VALUES (@user_id, @amount, @currency, @tx_hash, @note, 'completed', now())
""";
        command.Parameters.AddWithValue("user_id", userId);
        command.Parameters.AddWithValue("amount", amount);
        command.Parameters.AddWithValue("currency", currency);
        command.Parameters.AddWithValue("tx_hash", (object?)txHash ?? DBNull.Value);
        command.Parameters.AddWithValue("note", (object?)note ?? DBNull.Value);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Newest payouts first with the recipient's email; the limit is capped at 500.
    /// </summary>
    public List<AffiliatePayoutRecord> ListAffiliatePayouts(int limit = 100)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
SELECT p.id, p.user_id, u.email, p.amount, p.currency, p.tx_hash, p.note, p.status, p.created_at
FROM affiliate_payouts p
JOIN users u ON u.id = p.user_id
ORDER BY p.id DESC
LIMIT @limit
""";
        command.Parameters.AddWithValue("limit", Math.Min(limit, 500));
        using var reader = command.ExecuteReader();
        var records = new List<AffiliatePayoutRecord>();
        while (reader.Read())
        {
            records.Add(new AffiliatePayoutRecord(
                reader.GetInt64(0),
                reader.GetInt64(1),
                reader.GetString(2),
                reader.GetDecimal(3),
                reader.GetString(4),
                reader.IsDBNull(5) ? null : reader.GetString(5),
                reader.IsDBNull(6) ? null : reader.GetString(6),
                reader.GetString(7),
                reader.GetFieldValue<DateTimeOffset>(8)));
        }
        return records;
    }

    /// <summary>
    /// Lists users who have referred anyone or received any payout, with their number of direct
    /// referrals and the sum of their payouts, ordered by referral count descending.
    /// </summary>
    public List<AdminAffiliateSummaryRow> ListAdminAffiliatesSummary()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // COUNT(DISTINCT r.id) counts each referred user once even with the join, and the
        // correlated subquery sums payouts separately so they are not multiplied by the number of
        // referral rows.
        command.CommandText = """
SELECT
	u.id,
	u.email,
	COALESCE(u.referral_code, ''),
	COUNT(DISTINCT r.id) AS referred_count,
	COALESCE((SELECT SUM(amount) FROM affiliate_payouts ap WHERE ap.user_id = u.id), 0) AS paid_commission
FROM users u
LEFT JOIN users r ON r.referred_by_user_id = u.id
GROUP BY u.id, u.email, u.referral_code
HAVING COUNT(DISTINCT r.id) > 0 OR EXISTS (SELECT 1 FROM affiliate_payouts ap WHERE ap.user_id = u.id)
ORDER BY referred_count DESC, u.id
""";
        using var reader = command.ExecuteReader();
        var records = new List<AdminAffiliateSummaryRow>();
        while (reader.Read())
        {
            var uid = reader.GetInt64(0);
            var email = reader.GetString(1);
            var code = reader.GetString(2);
            // COUNT returns a 64-bit value, which is narrowed to int.
            var referredCount = Convert.ToInt32(reader.GetInt64(3));
            var paidCommission = reader.GetDecimal(4);

            records.Add(new AdminAffiliateSummaryRow(
                uid,
                email,
                code,
                referredCount,
                paidCommission,
                paidCommission,
                0m
            ));
        }
        return records;
    }

    /// <summary>
    /// One row per user, newest first, with referrer email, plan, subscription state and bot count.
    /// </summary>
    public List<AdminUserRow> ListAdminUsers()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // Every join is LEFT, so users without a subscription still appear, reported with plan
        // 'free' and status 'none', and users without bots get a count of 0 from the grouped
        // subquery.
        command.CommandText = """
SELECT
	u.id,
	u.email,
	u.role,
	u.is_active,
	u.created_at,
	u.email_verified,
	u.referral_code,
	u.referred_by_user_id,
	ref.email AS referred_by_email,
	COALESCE(p.code, 'free') AS plan_code,
	COALESCE(s.status, 'none') AS subscription_status,
	s.current_period_end,
	COALESCE(b.bot_count, 0) AS bot_count
FROM users u
LEFT JOIN users ref ON ref.id = u.referred_by_user_id
LEFT JOIN subscriptions s ON s.user_id = u.id
LEFT JOIN plans p ON p.id = s.plan_id
LEFT JOIN (SELECT user_id, COUNT(*) AS bot_count FROM bots GROUP BY user_id) b ON b.user_id = u.id
ORDER BY u.id DESC
""";
        using var reader = command.ExecuteReader();
        var records = new List<AdminUserRow>();
        while (reader.Read())
        {
            var id = reader.GetInt64(0);
            var email = reader.GetString(1);
            var role = reader.GetString(2);
            var isActive = reader.GetBoolean(3);
            var createdAt = reader.GetFieldValue<DateTimeOffset>(4);
            var emailVerified = reader.GetBoolean(5);
            var referralCode = reader.IsDBNull(6) ? null : reader.GetString(6);
            long? referredByUserId = reader.IsDBNull(7) ? null : reader.GetInt64(7);
            var referredByEmail = reader.IsDBNull(8) ? null : reader.GetString(8);
            var planCode = reader.GetString(9);
            var subscriptionStatus = reader.GetString(10);
            var periodEnd = reader.IsDBNull(11) ? (DateTimeOffset?)null : reader.GetFieldValue<DateTimeOffset>(11);
            var botCount = Convert.ToInt32(reader.GetInt64(12));

            records.Add(new AdminUserRow(
                id, email, role, isActive, createdAt, emailVerified,
                referralCode, referredByUserId, referredByEmail,
                planCode, subscriptionStatus, periodEnd, botCount));
        }
        return records;
    }

    /// <summary>
    /// Sets a user's plan by admin action. The status is 'none' for the free plan and 'active' for
    /// any other, and the provider is recorded as a manual override.
    /// </summary>
    public void AdminUpdateUserPlan(long userId, string planCode, DateTimeOffset? currentPeriodEnd)
    {
        // The plan code must match exactly, since GetPlanRow does not normalize it.
        var plan = GetPlanRow(planCode);
        if (plan == null)
        {
            throw new ArgumentException($"Plan '{planCode}' does not exist.");
        }

        var status = string.Equals(planCode, "free", StringComparison.OrdinalIgnoreCase) ? "none" : "active";
        // Passing null for billing country and invoice id keeps the stored values, through the
        // COALESCE in UpsertSubscription.
        UpsertSubscription(userId, plan.Id, status, currentPeriodEnd, null, "manual_override", null);

        // Moving to a plan without live trading immediately turns off and disables the user's live
        // bots.
        if (!plan.LiveTradingAllowed)
        {
            DisableLiveBots(userId);
        }
        
        // A null period end formats as an empty string in the log message.
        InsertSystemLog("INFO", "Admin", $"Updated user #{userId} plan to '{planCode}' expiring {currentPeriodEnd:yyyy-MM-dd HH:mm:ss}");
    }

    /// <summary>
    /// Sets the active flag and, when a non-blank role is given, also stores that role trimmed and
    /// lowercased.
    /// </summary>
    public void AdminUpdateUserStatus(long userId, bool isActive, string? role = null)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        if (!string.IsNullOrWhiteSpace(role))
        {
            command.CommandText = "UPDATE users SET is_active=@active, role=@role WHERE id=@id";
            command.Parameters.AddWithValue("role", role.Trim().ToLowerInvariant());
        }
        else
        {
            command.CommandText = "UPDATE users SET is_active=@active WHERE id=@id";
        }
        command.Parameters.AddWithValue("id", userId);
        command.Parameters.AddWithValue("active", isActive);
        command.ExecuteNonQuery();
        
        // The log shows the role exactly as passed, or "(unchanged)" when it was null.
        InsertSystemLog("INFO", "Admin", $"Updated user #{userId} status: active={isActive}, role={role ?? "(unchanged)"}");
    }

    /// <summary>
    /// Admin transaction list, filterable by status and a free-text search, newest first, capped at
    /// 500 rows.
    /// </summary>
    public List<AdminTransactionRow> ListAdminPaymentTransactions(int limit = 100, string? status = null, string? search = null)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        var conditions = new List<string>();
        if (!string.IsNullOrWhiteSpace(status))
        {
            conditions.Add("t.payment_status = @status");
            // Statuses are stored in lowercase, so "Finished" is lowercased to match.
            command.Parameters.AddWithValue("status", status.Trim().ToLowerInvariant());
        }
        if (!string.IsNullOrWhiteSpace(search))
        {
            conditions.Add("(u.email ILIKE @search OR t.order_id ILIKE @search OR t.payment_id ILIKE @search)");
            // The search text is wrapped in % for a case-insensitive substring match; "abc"
            // becomes "%abc%" and matches email, order id or payment id. A % or _ typed by the
            // user acts as a wildcard.
            command.Parameters.AddWithValue("search", $"%{search.Trim()}%");
        }

        // Filters are joined with AND; with status "finished" and search "abc" both must hold.
        // Only fixed fragments enter the SQL text, and the values stay in parameters.
        var whereClause = conditions.Count > 0 ? "WHERE " + string.Join(" AND ", conditions) : "";
        command.CommandText = $"""
SELECT
	t.id, t.user_id, u.email, t.order_id, t.provider, t.plan_code, t.interval,
	t.price_amount, t.price_currency, t.pay_amount, t.pay_currency, t.actually_paid,
	t.payment_id, t.invoice_id, t.invoice_url, t.payment_status, t.is_processed,
	t.raw_payload, t.created_at, t.updated_at, t.processed_at
FROM payment_transactions t
JOIN users u ON u.id = t.user_id
{whereClause}
ORDER BY t.created_at DESC
LIMIT @limit
""";
        command.Parameters.AddWithValue("limit", Math.Min(limit, 500));

        using var reader = command.ExecuteReader();
        var records = new List<AdminTransactionRow>();
        while (reader.Read())
        {
            // Columns 0 to 20 are mapped in SELECT order, with the user's email inserted at
            // ordinal 2.
            records.Add(new AdminTransactionRow(
                reader.GetInt64(0),
                reader.GetInt64(1),
                reader.GetString(2),
                reader.GetString(3),
                reader.GetString(4),
                reader.GetString(5),
                reader.GetString(6),
                reader.GetDecimal(7),
                reader.GetString(8),
                reader.IsDBNull(9) ? null : reader.GetDecimal(9),
                reader.IsDBNull(10) ? null : reader.GetString(10),
                reader.IsDBNull(11) ? null : reader.GetDecimal(11),
                reader.IsDBNull(12) ? null : reader.GetString(12),
                reader.IsDBNull(13) ? null : reader.GetString(13),
                reader.IsDBNull(14) ? null : reader.GetString(14),
                reader.GetString(15),
                reader.GetBoolean(16),
                reader.IsDBNull(17) ? null : reader.GetString(17),
                reader.GetFieldValue<DateTimeOffset>(18),
                reader.GetFieldValue<DateTimeOffset>(19),
                reader.IsDBNull(20) ? null : reader.GetFieldValue<DateTimeOffset>(20)));
        }
        return records;
    }

    /// <summary>
    /// Manually grants what a completed payment would: extends the user's subscription on the
    /// transaction's plan and marks the transaction finished and processed.
    /// </summary>
    public bool AdminForceActivateTransaction(string orderId, out string message)
    {
        var tx = GetPaymentTransactionByOrderId(orderId);
        if (tx is null)
        {
            message = $"Transaction with order ID '{orderId}' was not found.";
            return false;
        }

        // A processed transaction has already extended the subscription, so it is not applied
        // twice.
        if (tx.IsProcessed)
        {
            message = $"Transaction '{orderId}' is already processed and active.";
            return false;
        }

        // When the transaction's plan code no longer exists, the 'trader' plan is used instead.
        var plan = GetPlanRow(tx.PlanCode) ?? GetPlanRow("trader");
        if (plan is null)
        {
            message = "Target subscription plan could not be located.";
            return false;
        }

        var current = GetSubscription(tx.UserId);
        // The extension stacks on any time still left: if the current period ends in the future,
        // the new period starts there, otherwise it starts now.
        var baseDate = current is not null && current.CurrentPeriodEnd.HasValue && current.CurrentPeriodEnd.Value > DateTimeOffset.UtcNow
            ? current.CurrentPeriodEnd.Value
            : DateTimeOffset.UtcNow;

        // A "year" interval, in any letter case, adds 365 days and any other interval adds 30. For
        // example, with 10 days left on a monthly plan, the new end is 40 days from now.
        var extension = string.Equals(tx.Interval, "year", StringComparison.OrdinalIgnoreCase)
            ? TimeSpan.FromDays(365)
            : TimeSpan.FromDays(30);

        var nextEnd = baseDate.Add(extension);

        // Billing country comes from the existing subscription, and provider and invoice id come
        // from the transaction.
        UpsertSubscription(
            tx.UserId,
            plan.Id,
            "active",
            nextEnd,
            current?.BillingCountry,
            tx.Provider,
            tx.InvoiceId);

        using (var connection = Open())
        using (var command = connection.CreateCommand())
        {
            // actually_paid falls back to the listed price when the provider never reported a paid
            // amount.
            command.CommandText = """
UPDATE payment_transactions SET
	payment_status='finished',
	actually_paid=COALESCE(actually_paid, price_amount),
	is_processed=true,
	processed_at=now(),
	updated_at=now()
WHERE id=@id
""";
            command.Parameters.AddWithValue("id", tx.Id);
            command.ExecuteNonQuery();
        }

        InsertSystemLog("INFO", "Admin", $"Force activated transaction {orderId} for user #{tx.UserId}. Plan '{plan.Code}' granted until {nextEnd:yyyy-MM-dd HH:mm:ss}");
        message = $"Order {orderId} activated successfully. Plan '{plan.Code}' extended until {nextEnd:yyyy-MM-dd}.";
        return true;
    }

    /// <summary>
    /// Cancels a pending transaction; processed, finished, canceled, expired and failed
    /// transactions are refused with an explanatory message.
    /// </summary>
    public bool AdminCancelTransaction(string orderId, out string message)
    {
        var tx = GetPaymentTransactionByOrderId(orderId);
        if (tx is null)
        {
            message = $"Transaction with order ID '{orderId}' was not found.";
            return false;
        }

        // A finished payment cannot be canceled even if it was not yet processed.
        if (tx.IsProcessed || string.Equals(tx.PaymentStatus, "finished", StringComparison.OrdinalIgnoreCase))
        {
            message = $"Transaction '{orderId}' is already finished and cannot be canceled.";
            return false;
        }

        if (string.Equals(tx.PaymentStatus, "canceled", StringComparison.OrdinalIgnoreCase)
            || string.Equals(tx.PaymentStatus, "expired", StringComparison.OrdinalIgnoreCase)
            || string.Equals(tx.PaymentStatus, "failed", StringComparison.OrdinalIgnoreCase))
        {
            message = $"Transaction '{orderId}' is already {tx.PaymentStatus}.";
            return false;
        }

        using (var connection = Open())
        using (var command = connection.CreateCommand())
        {
            // The is_processed = false condition leaves the row alone if it was processed after
            // the checks above read it.
            command.CommandText = """
UPDATE payment_transactions SET
	payment_status='canceled',
	updated_at=now()
WHERE id=@id AND is_processed=false
""";
            command.Parameters.AddWithValue("id", tx.Id);
            command.ExecuteNonQuery();
        }

        InsertSystemLog("INFO", "Admin", $"Canceled pending transaction {orderId} for user #{tx.UserId}.");
        message = $"Order {orderId} canceled.";
        return true;
    }

    /// <summary>
    /// Billing totals for the admin dashboard, computed in one query over payment_transactions.
    /// </summary>
    public AdminBillingStats GetAdminBillingStats()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // Revenue sums the listed price_amount of finished transactions; the monthly figure covers
        // those created in the last 30 days. The active-subscription count includes subscriptions
        // with no end date, and pending covers 'waiting' and 'partially_paid'.
        command.CommandText = """
SELECT
	COALESCE(SUM(CASE WHEN payment_status = 'finished' THEN price_amount ELSE 0 END), 0) AS total_revenue,
	COALESCE(SUM(CASE WHEN payment_status = 'finished' AND created_at >= (now() - interval '30 days') THEN price_amount ELSE 0 END), 0) AS monthly_revenue,
	(SELECT COUNT(*) FROM subscriptions WHERE status = 'active' AND (current_period_end IS NULL OR current_period_end > now())) AS active_subs,
	COUNT(*) AS total_txs,
	COUNT(CASE WHEN payment_status = 'waiting' OR payment_status = 'partially_paid' THEN 1 END) AS pending_txs
FROM payment_transactions
""";
        using var reader = command.ExecuteReader();
        // An aggregate without GROUP BY returns exactly one row, even over an empty table, where
        // every total is 0.
        if (reader.Read())
        {
            return new AdminBillingStats(
                reader.GetDecimal(0),
                reader.GetDecimal(1),
                Convert.ToInt32(reader.GetInt64(2)),
                Convert.ToInt32(reader.GetInt64(3)),
                Convert.ToInt32(reader.GetInt64(4)));
        }
        return new AdminBillingStats(0, 0, 0, 0, 0);
    }

    /// <summary>
    /// All bots, newest first, with strategy name, owner email and last signal.
    /// </summary>
    public List<AdminBotRow> ListAdminBots()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // An ownerless bot, or one whose owner no longer matches a user, shows the email 'unknown'
        // from the LEFT JOIN.
        command.CommandText = """
SELECT
	b.id, b.name, b.symbol, b.timeframe, b.enabled, b.live_trading, b.sandbox,
	b.leverage, b.margin_mode, b.stop_loss_pct, b.take_profit_pct,
	s.name AS strategy_name, b.user_id, COALESCE(u.email, 'unknown') AS user_email,
	b.last_signal, b.updated_at
FROM bots b
JOIN strategies s ON s.id = b.strategy_id
LEFT JOIN users u ON u.id = b.user_id
ORDER BY b.id DESC
""";
        using var reader = command.ExecuteReader();
        var records = new List<AdminBotRow>();
        while (reader.Read())
        {
            // A NULL user_id maps to 0, and nullable percentages and signal map to null.
            records.Add(new AdminBotRow(
                reader.GetInt64(0),
                reader.GetString(1),
                reader.GetString(2),
                reader.GetString(3),
                reader.GetBoolean(4),
                reader.GetBoolean(5),
                reader.GetBoolean(6),
                reader.GetInt32(7),
                reader.GetString(8),
                reader.IsDBNull(9) ? null : reader.GetDouble(9),
                reader.IsDBNull(10) ? null : reader.GetDouble(10),
                reader.GetString(11),
                reader.IsDBNull(12) ? 0 : reader.GetInt64(12),
                reader.GetString(13),
                reader.IsDBNull(14) ? null : reader.GetString(14),
                reader.GetFieldValue<DateTimeOffset>(15)));
        }
        return records;
    }

    /// <summary>
    /// Enables or disables any bot without an owner check; the log entry is written whether or not
    /// the id exists.
    /// </summary>
    public void AdminToggleBot(long botId, bool enabled)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "UPDATE bots SET enabled=@enabled, updated_at=now() WHERE id=@id";
        command.Parameters.AddWithValue("id", botId);
        command.Parameters.AddWithValue("enabled", enabled);
        command.ExecuteNonQuery();
        
        InsertSystemLog("INFO", "Admin", $"Bot #{botId} enabled status changed to {enabled}");
    }

    /// <summary>
    /// Disables every enabled bot of every user in one statement and returns how many were switched
    /// off.
    /// </summary>
    public int AdminEmergencyHaltAllBots()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "UPDATE bots SET enabled=false, updated_at=now() WHERE enabled=true";
        var affected = command.ExecuteNonQuery();
        
        // Logged at WARNING so the halt stands out among INFO admin entries.
        InsertSystemLog("WARNING", "Admin", $"EMERGENCY HALT executed. {affected} active bots were paused.");
        return affected;
    }

    /// <summary>
    /// Admin trade-event list, filterable by symbol and status, newest first, capped at 500 rows.
    /// </summary>
    public List<AdminTradeEventRow> ListAdminTradeEvents(int limit = 100, string? symbol = null, string? status = null)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        var conditions = new List<string>();
        if (!string.IsNullOrWhiteSpace(symbol))
        {
            conditions.Add("t.symbol = @symbol");
            // Symbol and status are upper-cased to match the stored form, so "btcusdt" matches
            // "BTCUSDT".
            command.Parameters.AddWithValue("symbol", symbol.Trim().ToUpperInvariant());
        }
        if (!string.IsNullOrWhiteSpace(status))
        {
            conditions.Add("t.status = @status");
            command.Parameters.AddWithValue("status", status.Trim().ToUpperInvariant());
        }

        var whereClause = conditions.Count > 0 ? "WHERE " + string.Join(" AND ", conditions) : "";
        // LEFT JOINs keep events whose bot was deleted; for them bot name and user email come back
        // NULL.
        command.CommandText = $"""
SELECT
	t.id, t.event_time, t.bot_id, b.name AS bot_name, u.email AS user_email,
	t.strategy_id, t.symbol, t.side, t.amount, t.mode, t.status,
	t.position_side, t.pnl, t.remark
FROM trade_events t
LEFT JOIN bots b ON b.id = t.bot_id
LEFT JOIN users u ON u.id = b.user_id
{whereClause}
ORDER BY t.id DESC
LIMIT @limit
""";
        command.Parameters.AddWithValue("limit", Math.Min(limit, 500));

        using var reader = command.ExecuteReader();
        var records = new List<AdminTradeEventRow>();
        while (reader.Read())
        {
            records.Add(new AdminTradeEventRow(
                reader.GetInt64(0),
                reader.GetFieldValue<DateTimeOffset>(1),
                reader.IsDBNull(2) ? null : reader.GetInt64(2),
                reader.IsDBNull(3) ? null : reader.GetString(3),
                reader.IsDBNull(4) ? null : reader.GetString(4),
                reader.IsDBNull(5) ? null : reader.GetInt64(5),
                reader.GetString(6),
                reader.GetString(7),
                Convert.ToDouble(reader.GetValue(8)),
                reader.GetString(9),
                reader.GetString(10),
                reader.IsDBNull(11) ? null : reader.GetString(11),
                reader.IsDBNull(12) ? null : Convert.ToDouble(reader.GetValue(12)),
                reader.IsDBNull(13) ? null : reader.GetString(13)));
        }
        return records;
    }

    /// <summary>
    /// Platform metrics for the last 24 hours, 7 days, 30 days and all time, plus the number of
    /// users with an enabled bot; the unrealized PnL argument is passed through unchanged.
    /// </summary>
    public AdminGlobalMetricsResponse GetGlobalPnlAndVolumeMetrics(decimal unrealizedPnl = 0m)
    {
        // One connection is shared by the local QueryPeriod function and the active-user query;
        // each QueryPeriod disposes its reader before returning, since an Npgsql connection allows
        // only one open reader at a time.
        using var connection = Open();
        var now = DateTimeOffset.UtcNow;
        var last24Hours = QueryPeriod(now.AddHours(-24));
        var last7Days = QueryPeriod(now.AddDays(-7));
        var last30Days = QueryPeriod(now.AddDays(-30));
        // A null start date removes the time filter and yields all-time totals.
        var allTime = QueryPeriod(null);

        var activeUsers = 0;
        using (var command = connection.CreateCommand())
        {
            // Distinct owners of at least one enabled bot; ownerless bots are excluded.
            command.CommandText = """
SELECT COUNT(DISTINCT user_id) 
FROM bots 
WHERE enabled = true AND user_id IS NOT NULL
""";
            var result = command.ExecuteScalar();
            activeUsers = result is not null && result is not DBNull ? Convert.ToInt32(result) : 0;
        }

        return new AdminGlobalMetricsResponse(last24Hours, last7Days, last30Days, allTime, unrealizedPnl, activeUsers);

        // Local function that captures the shared connection; it runs two SELECTs in one command
        // and reads their results in order.
        GlobalMetricPeriod QueryPeriod(DateTimeOffset? since)
        {
            using var command = connection.CreateCommand();
            var tradeFilter = since.HasValue ? "AND event_time >= @since" : "";
            var paymentFilter = since.HasValue ? "AND created_at >= @since" : "";
            // The first result set totals volume, count and realized PnL of 'FILLED' trade events;
            // SUM skips NULL pnl values. The second totals the listed price of finished payments.
            // The same @since bound applies to event_time and created_at.
            command.CommandText = $"""
SELECT 
	COALESCE(SUM(amount), 0) AS volume,
	COUNT(*) AS trade_count,
	COALESCE(SUM(pnl), 0) AS realized_pnl
FROM trade_events
WHERE status = 'FILLED' {tradeFilter};

SELECT 
	COALESCE(SUM(price_amount), 0) AS platform_revenue
FROM payment_transactions
WHERE payment_status = 'finished' {paymentFilter};
""";
            if (since.HasValue)
            {
                command.Parameters.AddWithValue("since", since.Value);
            }

            decimal volume = 0;
            decimal realizedPnl = 0;
            decimal platformRevenue = 0;
            var tradeCount = 0;
            using var reader = command.ExecuteReader();
            if (reader.Read())
            {
                volume = Convert.ToDecimal(reader.GetValue(0));
                tradeCount = Convert.ToInt32(reader.GetValue(1));
                realizedPnl = Convert.ToDecimal(reader.GetValue(2));
            }
            // NextResult moves from the trade totals to the payment result set; either total stays
            // 0 if its set has no row.
            if (reader.NextResult() && reader.Read())
            {
                platformRevenue = Convert.ToDecimal(reader.GetValue(0));
            }
            return new GlobalMetricPeriod(volume, tradeCount, realizedPnl, platformRevenue);
        }
    }

    /// <summary>
    /// Per-bot API-key audit view for admins, newest bot first, taking the latest audit when one
    /// exists.
    /// </summary>
    public List<AdminApiKeyAuditRow> ListUserApiKeyAudits()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // The LATERAL subquery picks the highest-id audit for each bot. For a bot with no audit,
        // the masked key shows dots when a key is stored and 'None' otherwise, the status is
        // 'unverified' or 'no_key', and the flags default to no futures, withdrawals disabled and
        // no spot.
        command.CommandText = """
SELECT 
	b.id,
	b.name,
	b.user_id,
	COALESCE(u.email, 'unknown') AS user_email,
	b.live_trading,
	b.sandbox,
	b.symbol,
	COALESCE(a.key_masked, CASE WHEN b.api_key_encrypted IS NOT NULL AND LENGTH(b.api_key_encrypted) > 0 THEN '••••••••••••' ELSE 'None' END) AS key_masked,
	COALESCE(a.permits_futures, false) AS permits_futures,
	COALESCE(a.withdrawals_disabled, true) AS withdrawals_disabled,
	COALESCE(a.spot_enabled, false) AS spot_enabled,
	COALESCE(a.status, CASE WHEN b.api_key_encrypted IS NOT NULL AND LENGTH(b.api_key_encrypted) > 0 THEN 'unverified' ELSE 'no_key' END) AS status,
	a.error_message,
	a.last_verified_at,
	b.api_key_encrypted
FROM bots b
LEFT JOIN users u ON u.id = b.user_id
LEFT JOIN LATERAL (
	SELECT key_masked, permits_futures, withdrawals_disabled, spot_enabled, status, error_message, last_verified_at
	FROM api_key_audits
	WHERE bot_id = b.id
	ORDER BY id DESC
	LIMIT 1
) a ON true
ORDER BY b.id DESC
""";
        using var reader = command.ExecuteReader();
        var records = new List<AdminApiKeyAuditRow>();
        while (reader.Read())
        {
            // The encrypted key is read only to derive the final has-key flag and is not placed in
            // the returned row.
            var encryptedKey = reader.IsDBNull(14) ? null : reader.GetString(14);
            records.Add(new AdminApiKeyAuditRow(
                reader.GetInt64(0),
                reader.GetString(1),
                reader.IsDBNull(2) ? 0 : reader.GetInt64(2),
                reader.GetString(3),
                reader.GetBoolean(4),
                reader.GetBoolean(5),
                reader.GetString(6),
                reader.GetString(7),
                reader.GetBoolean(8),
                reader.GetBoolean(9),
                reader.GetBoolean(10),
                reader.GetString(11),
                reader.IsDBNull(12) ? null : reader.GetString(12),
                reader.IsDBNull(13) ? null : reader.GetFieldValue<DateTimeOffset>(13),
                !string.IsNullOrWhiteSpace(encryptedKey)));
        }
        return records;
    }

    /// <summary>
    /// Appends an audit row for each verification, so history is kept and readers take the latest
    /// by id, then writes a system log entry.
    /// </summary>
    public void RecordApiKeyAudit(long botId, long userId, string keyMasked, bool permitsFutures, bool withdrawalsDisabled, bool spotEnabled, string status, string? errorMessage)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
INSERT INTO api_key_audits (bot_id, user_id, key_masked, permits_futures, withdrawals_disabled, spot_enabled, status, error_message, last_verified_at)
VALUES (@bot_id, @user_id, @key_masked, @permits_futures, @withdrawals_disabled, @spot_enabled, @status, @error_message, now())
""";
        command.Parameters.AddWithValue("bot_id", botId);
        command.Parameters.AddWithValue("user_id", userId);
        command.Parameters.AddWithValue("key_masked", keyMasked);
        command.Parameters.AddWithValue("permits_futures", permitsFutures);
        command.Parameters.AddWithValue("withdrawals_disabled", withdrawalsDisabled);
        command.Parameters.AddWithValue("spot_enabled", spotEnabled);
        command.Parameters.AddWithValue("status", status);
        command.Parameters.AddWithValue("error_message", (object?)errorMessage ?? DBNull.Value);
        command.ExecuteNonQuery();

        // The level is INFO when the status is "valid", otherwise WARNING if withdrawals are
        // disabled and CRITICAL if they are not. For example, status "invalid" with withdrawals
        // enabled logs CRITICAL.
        var level = status == "valid" ? "INFO" : withdrawalsDisabled ? "WARNING" : "CRITICAL";
        InsertSystemLog(level, "AdminSecurity", $"API Key audit recorded for Bot #{botId} (User #{userId}). Status: {status}. Withdrawals disabled: {withdrawalsDisabled}. Permits futures: {permitsFutures}.");
    }

    /// <summary>
    /// Reads the single global config row with its strategy name; the strategy fields are null when
    /// no strategy is set or the strategy was deleted.
    /// </summary>
    public GlobalBotConfig GetGlobalBotConfig()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
SELECT g.strategy_id, s.name, g.symbol, g.timeframe, g.leverage, g.margin_mode, g.updated_at
FROM global_bot_config g
LEFT JOIN strategies s ON s.id = g.strategy_id
WHERE g.id = 1
""";
        using var reader = command.ExecuteReader();
        if (reader.Read())
        {
            return new GlobalBotConfig(
                reader.IsDBNull(0) ? null : reader.GetInt64(0),
                reader.IsDBNull(1) ? null : reader.GetString(1),
                reader.GetString(2),
                reader.GetString(3),
                reader.GetInt32(4),
                reader.GetString(5),
                reader.GetFieldValue<DateTimeOffset>(6));
        }
        // Fallback when the row is missing, using the same values as the table defaults.
        return new GlobalBotConfig(null, null, "BTCUSDT", "1m", 5, "ISOLATED", DateTimeOffset.UtcNow);
    }

    /// <summary>
    /// Saves the global customer bot settings and pushes them onto every bot owned by a non-admin
    /// user, returning the saved config and the updated bots.
    /// </summary>
    public (GlobalBotConfig, List<BotRecord>) SaveGlobalBotConfigAndSyncCustomerBots(long strategyId, string symbol, string timeframe, int leverage, string marginMode)
    {
        // The strategy may belong to any user; GlobalBotConfig.ValidateAndNormalize checks and
        // normalizes the other settings before anything is written.
        var strategy = GetStrategyById(strategyId) ?? throw new ArgumentException("Selected strategy was not found.");
        var (normalizedSymbol, normalizedTimeframe, normalizedLeverage, normalizedMarginMode) = GlobalBotConfig.ValidateAndNormalize(symbol, timeframe, leverage, marginMode);
        var botIds = new List<long>();

        // The config upsert and the bot sync commit together or not at all.
        using (var connection = Open())
        using (var transaction = connection.BeginTransaction())
        {
            using (var upsert = connection.CreateCommand())
            {
                upsert.Transaction = transaction;
                upsert.CommandText = """
INSERT INTO global_bot_config (id, strategy_id, symbol, timeframe, leverage, margin_mode, updated_at)
VALUES (1, @strategy_id, @symbol, @timeframe, @leverage, @margin_mode, now())
ON CONFLICT (id) DO UPDATE SET
	strategy_id = EXCLUDED.strategy_id,
	symbol = EXCLUDED.symbol,
	timeframe = EXCLUDED.timeframe,
	leverage = EXCLUDED.leverage,
	margin_mode = EXCLUDED.margin_mode,
	updated_at = now()
""";
                upsert.Parameters.AddWithValue("strategy_id", strategy.Id);
                upsert.Parameters.AddWithValue("symbol", normalizedSymbol);
                upsert.Parameters.AddWithValue("timeframe", normalizedTimeframe);
                upsert.Parameters.AddWithValue("leverage", normalizedLeverage);
                upsert.Parameters.AddWithValue("margin_mode", normalizedMarginMode);
                upsert.ExecuteNonQuery();
            }

            using (var sync = connection.CreateCommand())
            {
                sync.Transaction = transaction;
                // Joining users limits the sync to bots with an existing owner whose role,
                // compared in lowercase, is not 'admin'; ownerless and admin-owned bots keep their
                // settings. RETURNING collects the ids of the changed bots.
                sync.CommandText = """
UPDATE bots b
SET strategy_id = @strategy_id,
	symbol = @symbol,
	timeframe = @timeframe,
	leverage = @leverage,
	margin_mode = @margin_mode,
	updated_at = now()
FROM users u
WHERE b.user_id = u.id AND lower(u.role) <> 'admin'
RETURNING b.id
""";
                sync.Parameters.AddWithValue("strategy_id", strategy.Id);
                sync.Parameters.AddWithValue("symbol", normalizedSymbol);
                sync.Parameters.AddWithValue("timeframe", normalizedTimeframe);
                sync.Parameters.AddWithValue("leverage", normalizedLeverage);
                sync.Parameters.AddWithValue("margin_mode", normalizedMarginMode);
                // The reader is disposed at the end of this block, before Commit, as Npgsql
                // requires.
                using var reader = sync.ExecuteReader();
                while (reader.Read())
                {
                    botIds.Add(reader.GetInt64(0));
                }
            }

            transaction.Commit();
        }

        // Each changed bot is re-read after the commit, one lookup per id; a bot deleted in the
        // meantime is skipped.
        var bots = new List<BotRecord>(botIds.Count);
        foreach (var botId in botIds)
        {
            var bot = GetBotById(botId);
            if (bot is not null)
            {
                bots.Add(bot);
            }
        }

        InsertSystemLog("INFO", "Admin", $"Global customer strategy updated to '{strategy.Name}' ({normalizedSymbol} {normalizedTimeframe}, {normalizedLeverage}x {normalizedMarginMode}). Synced {bots.Count} customer bot(s).");
        // The config is read back fresh, including its database-set updated_at.
        return (GetGlobalBotConfig(), bots);
    }

    /// <summary>
    /// Opens a new connection on each call; the caller owns it and disposes it through using.
    /// </summary>
    private NpgsqlConnection Open()
    {
        var connection = new NpgsqlConnection(connectionString);
        connection.Open();
        return connection;
    }

    /// <summary>
    /// Checks a strategy and normalizes it in place, so later binding stores the canonical values.
    /// </summary>
    private static void ValidateStrategy(StrategyRecord strategy)
    {
        if (string.IsNullOrWhiteSpace(strategy.Name))
        {
            throw new ArgumentException("Strategy name is required.");
        }
        // Trimmed and upper-cased, so " and " is accepted and stored as "AND"; null or anything
        // else is rejected.
        var combine = strategy.CombineMode?.Trim().ToUpperInvariant();
        if (combine is not ("AND" or "OR"))
        {
            throw new ArgumentException("Combine mode must be AND or OR.");
        }
        strategy.CombineMode = combine!;
        // Indicator rules apply only to enabled indicators; a disabled SMA may keep fast 20 and
        // slow 5.
        if (strategy.SmaEnabled && strategy.SmaFast >= strategy.SmaSlow)
        {
            throw new ArgumentException("SMA fast must be less than slow.");
        }
        if (strategy.AlmaEnabled && strategy.AlmaLength < 1)
        {
            throw new ArgumentException("ALMA length must be positive.");
        }
        if (strategy.RsiEnabled && (strategy.RsiPeriod < 1 || strategy.RsiOversold >= strategy.RsiOverbought))
        {
            throw new ArgumentException("RSI period must be positive and oversold < overbought.");
        }
        if (strategy.RsiSmaEnabled && strategy.RsiSmaPeriod < 1)
        {
            throw new ArgumentException("RSI SMA period must be positive.");
        }

        // The exit mode is normalized by the backtest engine first, so the fixed-candle check
        // below compares against its canonical form.
        strategy.ExitMode = Trading.BacktestEngine.NormalizeExitMode(strategy.ExitMode);
        if (strategy.ExitMode == "fixed_candles" && strategy.ExitCandles < 1)
        {
            throw new ArgumentException("Exit candles must be at least 1.");
        }

        // For any other exit mode, a candle count below 1 is quietly replaced by 3 instead of
        // rejected; 0 is stored as 3.
        if (strategy.ExitCandles < 1)
        {
            strategy.ExitCandles = 3;
        }
    }

    /// <summary>
    /// Checks a bot and normalizes margin mode and symbol in place; the timeframe is not checked
    /// here.
    /// </summary>
    private static void ValidateBot(BotRecord bot)
    {
        if (string.IsNullOrWhiteSpace(bot.Name))
        {
            throw new ArgumentException("Bot name is required.");
        }
        if (string.IsNullOrWhiteSpace(bot.Symbol))
        {
            throw new ArgumentException("Symbol is required.");
        }
        // Ids start at 1, so 0 or a negative value means no strategy was chosen.
        if (bot.StrategyId < 1)
        {
            throw new ArgumentException("Strategy is required.");
        }
        if (bot.OrderQuoteAmount <= 0 || bot.PollSeconds < 1)
        {
            throw new ArgumentException("Order size and poll interval must be positive.");
        }
        if (bot.Leverage < 1)
        {
            throw new ArgumentException("Leverage must be at least 1.");
        }
        // Trimmed and upper-cased, so "isolated" becomes "ISOLATED"; only ISOLATED and CROSSED
        // pass.
        var marginMode = bot.MarginMode?.Trim().ToUpperInvariant();
        if (marginMode is not ("ISOLATED" or "CROSSED"))
        {
            throw new ArgumentException("Margin mode must be ISOLATED or CROSSED.");
        }
        bot.MarginMode = marginMode!;
        // Slashes are removed and letters upper-cased, so "eth/usdt" is stored as "ETHUSDT".
        bot.Symbol = bot.Symbol.Replace("/", "").ToUpperInvariant();
    }

    /// <summary>
    /// Binds the shared strategy parameters for insert and update; the name is trimmed on the way
    /// in.
    /// </summary>
    private static void BindStrategy(NpgsqlCommand command, StrategyRecord strategy)
    {
        command.Parameters.AddWithValue("name", strategy.Name.Trim());
        command.Parameters.AddWithValue("combine_mode", strategy.CombineMode);
        command.Parameters.AddWithValue("sma_enabled", strategy.SmaEnabled);
        command.Parameters.AddWithValue("sma_fast", strategy.SmaFast);
        command.Parameters.AddWithValue("sma_slow", strategy.SmaSlow);
        // EMA is always written as disabled with periods 5 and 20, whatever the record holds,
        // matching the startup reset in Initialize.
        command.Parameters.AddWithValue("ema_enabled", false);
        command.Parameters.AddWithValue("ema_fast", 5);
        command.Parameters.AddWithValue("ema_slow", 20);
        command.Parameters.AddWithValue("alma_enabled", strategy.AlmaEnabled);
        command.Parameters.AddWithValue("alma_length", strategy.AlmaLength);
        command.Parameters.AddWithValue("alma_offset", strategy.AlmaOffset);
        command.Parameters.AddWithValue("alma_sigma", strategy.AlmaSigma);
        command.Parameters.AddWithValue("rsi_enabled", strategy.RsiEnabled);
        command.Parameters.AddWithValue("rsi_period", strategy.RsiPeriod);
        command.Parameters.AddWithValue("rsi_oversold", strategy.RsiOversold);
        command.Parameters.AddWithValue("rsi_overbought", strategy.RsiOverbought);
        command.Parameters.AddWithValue("rsi_sma_enabled", strategy.RsiSmaEnabled);
        command.Parameters.AddWithValue("rsi_sma_period", strategy.RsiSmaPeriod);
        command.Parameters.AddWithValue("exit_mode", strategy.ExitMode);
        command.Parameters.AddWithValue("exit_candles", strategy.ExitCandles);
    }

    /// <summary>
    /// Binds the shared bot parameters. With includeKeys false, the key parameters are omitted to
    /// match the UpdateBot statement that leaves the stored keys alone.
    /// </summary>
    private static void BindBot(NpgsqlCommand command, BotRecord bot, bool includeKeys = true)
    {
        command.Parameters.AddWithValue("name", bot.Name.Trim());
        command.Parameters.AddWithValue("symbol", bot.Symbol);
        command.Parameters.AddWithValue("timeframe", bot.Timeframe);
        command.Parameters.AddWithValue("enabled", bot.Enabled);
        command.Parameters.AddWithValue("strategy_id", bot.StrategyId);
        command.Parameters.AddWithValue("order_quote_amount", bot.OrderQuoteAmount);
        command.Parameters.AddWithValue("poll_seconds", bot.PollSeconds);
        command.Parameters.AddWithValue("sandbox", bot.Sandbox);
        command.Parameters.AddWithValue("live_trading", bot.LiveTrading);
        command.Parameters.AddWithValue("leverage", bot.Leverage);
        command.Parameters.AddWithValue("margin_mode", bot.MarginMode);
        // Both percentage columns are always bound as NULL, regardless of the record's values.
        command.Parameters.AddWithValue("stop_loss_pct", DBNull.Value);
        command.Parameters.AddWithValue("take_profit_pct", DBNull.Value);
        if (includeKeys)
        {
            command.Parameters.AddWithValue("api_key_encrypted", (object?)bot.ApiKeyEncrypted ?? DBNull.Value);
            command.Parameters.AddWithValue("api_secret_encrypted", (object?)bot.ApiSecretEncrypted ?? DBNull.Value);
        }
    }

    /// <summary>
    /// Maps the shared ten-column user SELECT, from id through referred_by_user_id; every caller
    /// must list those columns in this order.
    /// </summary>
    private static List<UserRecord> ReadUsers(NpgsqlCommand command)
    {
        using var reader = command.ExecuteReader();
        var records = new List<UserRecord>();
        while (reader.Read())
        {
            records.Add(new UserRecord
            {
                Id = reader.GetInt64(0),
                Email = reader.GetString(1),
                PasswordHash = reader.GetString(2),
                Role = reader.GetString(3),
                IsActive = reader.GetBoolean(4),
                CreatedAt = reader.GetFieldValue<DateTimeOffset>(5),
                EmailVerified = reader.GetBoolean(6),
                AcceptedTermsAt = reader.IsDBNull(7) ? null : reader.GetFieldValue<DateTimeOffset>(7),
                ReferralCode = reader.IsDBNull(8) ? "" : reader.GetString(8),
                ReferredByUserId = reader.IsDBNull(9) ? null : reader.GetInt64(9)
            });
        }
        return records;
    }

    /// <summary>
    /// Maps the strategy column order; ordinals 6 to 8 (the EMA columns) are skipped, so the
    /// record's EMA properties keep their defaults.
    /// </summary>
    private static List<StrategyRecord> ReadStrategies(NpgsqlCommand command)
    {
        using var reader = command.ExecuteReader();
        var records = new List<StrategyRecord>();
        while (reader.Read())
        {
            records.Add(new StrategyRecord
            {
                Id = reader.GetInt64(0),
                Name = reader.GetString(1),
                CombineMode = reader.GetString(2),
                SmaEnabled = reader.GetBoolean(3),
                SmaFast = reader.GetInt32(4),
                SmaSlow = reader.GetInt32(5),
                AlmaEnabled = reader.GetBoolean(9),
                AlmaLength = reader.GetInt32(10),
                AlmaOffset = reader.GetDouble(11),
                AlmaSigma = reader.GetDouble(12),
                RsiEnabled = reader.GetBoolean(13),
                RsiPeriod = reader.GetInt32(14),
                RsiOversold = reader.GetDouble(15),
                RsiOverbought = reader.GetDouble(16),
                RsiSmaEnabled = reader.GetBoolean(17),
                RsiSmaPeriod = reader.GetInt32(18),
                UpdatedAt = reader.GetFieldValue<DateTimeOffset>(19),
                UserId = reader.FieldCount > 20 && !reader.IsDBNull(20) ? reader.GetInt64(20) : 0,
                ExitMode = reader.FieldCount > 21 && !reader.IsDBNull(21) ? reader.GetString(21) : "atr_ladder",
                ExitCandles = reader.FieldCount > 22 && !reader.IsDBNull(22) ? reader.GetInt32(22) : 3
            });
        }
        return records;
    }

    /// <summary>
    /// Maps the bot column order; ordinals 13 and 14, the stop-loss and take-profit percentages,
    /// are not read.
    /// </summary>
    private static List<BotRecord> ReadBots(NpgsqlCommand command)
    {
        using var reader = command.ExecuteReader();
        var records = new List<BotRecord>();
        while (reader.Read())
        {
            var encrypted = reader.IsDBNull(15) ? null : reader.GetString(15);
            var secret = reader.IsDBNull(16) ? null : reader.GetString(16);
            records.Add(new BotRecord
            {
                Id = reader.GetInt64(0),
                Name = reader.GetString(1),
                Symbol = reader.GetString(2),
                Timeframe = reader.GetString(3),
                Enabled = reader.GetBoolean(4),
                StrategyId = reader.GetInt64(5),
                StrategyName = reader.IsDBNull(6) ? null : reader.GetString(6),
                OrderQuoteAmount = Convert.ToDouble(reader.GetValue(7)),
                PollSeconds = reader.GetInt32(8),
                Sandbox = reader.GetBoolean(9),
                LiveTrading = reader.GetBoolean(10),
                Leverage = reader.GetInt32(11),
                MarginMode = reader.GetString(12),
                ApiKeyEncrypted = encrypted,
                ApiSecretEncrypted = secret,
                HasApiKeys = !string.IsNullOrWhiteSpace(encrypted) && !string.IsNullOrWhiteSpace(secret),
                ApiKeyMasked = MaskKey(encrypted),
                UpdatedAt = reader.GetFieldValue<DateTimeOffset>(17),
                UserId = reader.FieldCount > 18 && !reader.IsDBNull(18) ? reader.GetInt64(18) : 0,
                EntryCandleOpenTime = reader.FieldCount > 19 && !reader.IsDBNull(19) ? reader.GetFieldValue<DateTimeOffset>(19) : null,
                EntryPrice = reader.FieldCount > 20 && !reader.IsDBNull(20) ? reader.GetDouble(20) : null,
                EntrySide = reader.FieldCount > 21 && !reader.IsDBNull(21) ? reader.GetString(21) : null,
                EntryNotional = reader.FieldCount > 22 && !reader.IsDBNull(22) ? reader.GetDouble(22) : null
            });
        }
        return records;
    }

    /// <summary>
    /// Maps the 20 payment-transaction columns, id through processed_at, in the order every payment
    /// SELECT and RETURNING list uses.
    /// </summary>
    private static List<PaymentTransactionRecord> ReadPaymentTransactions(NpgsqlCommand command)
    {
        using var reader = command.ExecuteReader();
        var records = new List<PaymentTransactionRecord>();
        while (reader.Read())
        {
            records.Add(new PaymentTransactionRecord(
                reader.GetInt64(0),
                reader.GetInt64(1),
                reader.GetString(2),
                reader.GetString(3),
                reader.GetString(4),
                reader.GetString(5),
                reader.GetDecimal(6),
                reader.GetString(7),
                reader.IsDBNull(8) ? null : reader.GetDecimal(8),
                reader.IsDBNull(9) ? null : reader.GetString(9),
                reader.IsDBNull(10) ? null : reader.GetDecimal(10),
                reader.IsDBNull(11) ? null : reader.GetString(11),
                reader.IsDBNull(12) ? null : reader.GetString(12),
                reader.IsDBNull(13) ? null : reader.GetString(13),
                reader.GetString(14),
                reader.GetBoolean(15),
                reader.IsDBNull(16) ? null : reader.GetString(16),
                reader.GetFieldValue<DateTimeOffset>(17),
                reader.GetFieldValue<DateTimeOffset>(18),
                reader.IsDBNull(19) ? null : reader.GetFieldValue<DateTimeOffset>(19)));
        }
        return records;
    }

    /// <summary>
    /// SHA-256 over the UTF-8 bytes, as 64 lowercase hex characters; CreateAuthToken and
    /// ConsumeAuthToken must both hash through this so lookups match.
    /// </summary>
    private static string HashToken(string raw)
    {
        var bytes = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(raw));
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }

    /// <summary>
    /// Returns a fixed run of dots when any value is present and null otherwise, so the length of
    /// the stored value is not revealed.
    /// </summary>
    private static string? MaskKey(string? encryptedOrUnused)
    {
        return string.IsNullOrWhiteSpace(encryptedOrUnused) ? null : "••••••••";
    }

    /// <summary>
    /// Gives every user without a referral code a new one; called at the end of Initialize, once
    /// the unique referral index exists.
    /// </summary>
    private void EnsureReferralCodes()
    {
        using var connection = Open();
        List<long> ids;
        // All ids are collected and the reader disposed before any update runs, because the
        // connection cannot run updates while a reader is open.
        using (var select = connection.CreateCommand())
        {
            select.CommandText = "SELECT id FROM users WHERE referral_code IS NULL OR referral_code = ''";
            ids = new List<long>();
            using var reader = select.ExecuteReader();
            while (reader.Read())
            {
                ids.Add(reader.GetInt64(0));
            }
        }

        foreach (var id in ids)
        {
            // Each user gets up to eight attempts; if all eight codes collide, that user is left
            // without a code and the loop moves on without an error.
            for (var attempt = 0; attempt < 8; attempt++)
            {
                try
                {
                    using var update = connection.CreateCommand();
                    update.CommandText = "UPDATE users SET referral_code=@code WHERE id=@id";
                    update.Parameters.AddWithValue("code", ReferralCodes.NewCode());
                    update.Parameters.AddWithValue("id", id);
                    update.ExecuteNonQuery();
                    break;
                }
                catch (PostgresException exception) when (exception.SqlState == "23505")
                {
                    continue;
                }
            }
        }
    }
}
