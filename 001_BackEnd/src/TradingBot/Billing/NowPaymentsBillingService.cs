/*
 * Sells subscription plans through NOWPayments crypto invoices and applies the payment results to
 * the database. CreateInvoiceUrlAsync records a waiting transaction under a generated order id,
 * then posts an invoice request and stores the returned invoice id and raw response on that row.
 * Results reach the same row by two routes. HandleIpnAsync accepts callbacks only after
 * VerifySignature recomputes their HMAC over key-sorted JSON, and SyncAndGetOrderStatusAsync polls
 * the payment endpoint for the caller's own orders. Both routes extend the subscription when the
 * status is finished and the row is not yet marked processed, then mark it. ReferralCodes is a
 * separate helper that generates referral codes and checks parent chains for cycles.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using TradingBot.Data;

namespace TradingBot.Billing
{
    /// <summary>
    /// NOWPayments (crypto invoice) helper:
    /// signed invoice POST + IPN verification (sort keys -> compact JSON -> HMAC-SHA512 with the
    /// UTF-8 secret -> case-insensitive constant-time compare).
    ///
    /// Reads (configuration section first, then env vars; for prices the env var wins):
    ///   - NowPaymentsSettings:ApiKey           (NOWPAYMENTS_API_KEY)
    ///   - NowPaymentsSettings:IpnSecret        (NOWPAYMENTS_IPN_SECRET)
    ///   - NowPaymentsSettings:IsSandbox        (NOWPAYMENTS_SANDBOX)   true => api-sandbox.nowpayments.io
    ///   - NowPaymentsSettings:BaseUrl          (NOWPAYMENTS_BASE_URL)  replaces either address
    ///   - NowPaymentsSettings:PriceMonth       (NOWPAYMENTS_PRICE_MONTH, default 39.00 USD)
    ///   - NowPaymentsSettings:PriceYear        (NOWPAYMENTS_PRICE_YEAR,  default 390.00 USD)
    ///
    /// Two-step flow:
    ///   1. CreateInvoiceUrlAsync -> persists a waiting payment transaction, calls /v1/invoice
    ///      and returns the NP-hosted invoice_url for the browser to redirect to.
    ///   2. HandleIpnAsync -> NP posts to /api/billing/nowpayments/ipn after the user pays the
    ///      invoice. We update the persisted transaction row + activate the subscription only on
    ///      status=finished.
    /// </summary>
    public sealed class NowPaymentsBillingService
    {
        /// <summary>
        /// The service holds no payment state in memory; a transaction's progress lives in rows
        /// reached through this database.
        /// </summary>
        private readonly TradingDatabase database;
        private readonly HttpClient httpClient;
        private readonly string apiKey;
        private readonly string ipnSecret;
        private readonly bool isSandbox;
        /// <summary>
        /// Null unless a base address is configured; when set, it takes precedence over isSandbox
        /// in BaseUrl.
        /// </summary>
        private readonly string? baseUrl;
        private readonly decimal priceMonth;
        private readonly decimal priceYear;
        /// <summary>
        /// appUrl builds the browser success and cancel links and apiUrl builds the IPN callback
        /// address; both are stored without a trailing slash so paths starting with '/' can be
        /// appended.
        /// </summary>
        private readonly string appUrl;
        private readonly string apiUrl;

        public NowPaymentsBillingService(TradingDatabase database, IConfiguration? configuration = null, HttpClient? client = null)
        {
            this.database = database;
            // When no client is passed, this instance creates its own HttpClient.
            this.httpClient = client ?? new HttpClient();

            var section = configuration?.GetSection("NowPaymentsSettings");
            // Settings-section values are passed before environment variables here, whereas the
            // price lookups below pass the environment variable first.
            this.apiKey    = EnvFile.FirstNonEmpty(section?["ApiKey"],    Environment.GetEnvironmentVariable("NOWPAYMENTS_API_KEY"));
            this.ipnSecret = EnvFile.FirstNonEmpty(section?["IpnSecret"], Environment.GetEnvironmentVariable("NOWPAYMENTS_IPN_SECRET"));
            var sandboxRaw = EnvFile.FirstNonEmpty(section?["IsSandbox"], Environment.GetEnvironmentVariable("NOWPAYMENTS_SANDBOX"));
            // Only the text 'true', in any letter case, enables the sandbox; '1' or 'yes' leave it
            // off.
            this.isSandbox = string.Equals(sandboxRaw, "true", StringComparison.OrdinalIgnoreCase);
            // A set base address (ending in /v1/) replaces the production and sandbox ones.
            var baseRaw = EnvFile.FirstNonEmpty(section?["BaseUrl"], Environment.GetEnvironmentVariable("NOWPAYMENTS_BASE_URL"));
            // Trailing slashes are collapsed to exactly one, e.g. a value ending 'v1//' becomes
            // 'v1/', so BaseUrl + "invoice" forms a valid path.
            this.baseUrl = baseRaw is null ? null : baseRaw.TrimEnd('/') + "/";

            var priceMRaw = EnvFile.FirstNonEmpty(Environment.GetEnvironmentVariable("NOWPAYMENTS_PRICE_MONTH"), section?["PriceMonth"]);
            // A missing, unparsable or non-positive value falls back to the default, e.g. "0" or
            // "abc" yields 39.00; parsing follows the current culture. Invoice amounts come from
            // the plan row, so within this class these prices are only exposed through the
            // PriceMonth and PriceYear properties.
            this.priceMonth = decimal.TryParse(priceMRaw, out var pm) && pm > 0 ? pm : 39.00m;
            var priceYRaw = EnvFile.FirstNonEmpty(Environment.GetEnvironmentVariable("NOWPAYMENTS_PRICE_YEAR"), section?["PriceYear"]);
            this.priceYear = decimal.TryParse(priceYRaw, out var py) && py > 0 ? py : 390.00m;

            // Configuration keys are tried in the listed order before the environment variable;
            // with none set, the local development default is used.
            this.appUrl = (EnvFile.FirstNonEmpty(
                                    configuration?["PUBLIC_APP_URL"],
                                    configuration?["App:FrontendUrl"],
                                    configuration?["EmailSettings:FrontendUrl"],
                                    configuration?["FrontendUrl"],
                                    Environment.GetEnvironmentVariable("PUBLIC_APP_URL"))
                         ?? "http://localhost:5173").TrimEnd('/');
            // With no API-specific value set, the PUBLIC_APP_URL environment variable is tried
            // before the local default.
            this.apiUrl = (EnvFile.FirstNonEmpty(
                                    configuration?["PUBLIC_API_URL"],
                                    configuration?["App:BackendUrl"],
                                    configuration?["BackendUrl"],
                                    Environment.GetEnvironmentVariable("PUBLIC_API_URL"),
                                    Environment.GetEnvironmentVariable("PUBLIC_APP_URL"))
                         ?? "http://localhost:5000").TrimEnd('/');
        }

        /// <summary>
        /// Only the API key is checked here; VerifySignature checks the IPN secret separately and
        /// throws when it is empty.
        /// </summary>
        public bool IsConfigured => !string.IsNullOrWhiteSpace(this.apiKey);
        public decimal PriceMonth => this.priceMonth;
        public decimal PriceYear => this.priceYear;

        /// <summary>
        /// Always ends with a slash, so callers append relative paths such as "invoice" or
        /// "payment/" plus an id.
        /// </summary>
        private string BaseUrl => this.baseUrl ?? (this.isSandbox ? "https://api-sandbox.nowpayments.io/v1/" : "https://api.nowpayments.io/v1/");

        /// <summary>Create an NP invoice and persist the transaction. planCode defaults to "trader".</summary>
        public async Task<NowPaymentsInvoiceResult> CreateInvoiceUrlAsync(long userId, string email, string interval, CancellationToken ct, string? planCode = null)
        {
            // Checked before any database write, so an unconfigured service creates no transaction
            // rows.
            if (!this.IsConfigured)
                throw new InvalidOperationException("NOWPayments is not configured (NOWPAYMENTS_API_KEY is missing).");

            // Null or blank selects "trader"; other codes are trimmed and lower-cased before the
            // lookup, e.g. " Pro " becomes "pro".
            var requestedPlan = string.IsNullOrWhiteSpace(planCode) ? "trader" : planCode.Trim().ToLowerInvariant();
            if (string.Equals(requestedPlan, "free", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Free plan does not require payment checkout.");

            var plan = this.database.GetPlanRow(requestedPlan)
                       ?? throw new InvalidOperationException($"Plan '{requestedPlan}' is missing from database.");

            // Anything other than "year" in any case, including null or "annual", is billed
            // monthly.
            var useYear = string.Equals(interval, "year", StringComparison.OrdinalIgnoreCase);
            var interval2 = useYear ? "year" : "month";
            var amount = useYear ? plan.PriceYear : plan.PriceMonth;
            // A zero or negative price on the plan row marks that interval as unavailable for the
            // plan.
            if (amount <= 0)
                throw new InvalidOperationException((useYear ? "Annual" : "Monthly") + $" billing is not available for plan '{plan.Code}'.");

            // Shape is np_{user}_{interval}_{unix seconds}_{4 lowercase hex chars}, e.g. user 42
            // buying yearly gives np_42_year_<seconds>_<hex>. The random suffix makes collisions
            // within one second unlikely, and this id is the key that HandleIpnAsync and the
            // status methods use to find the row.
            var orderId = $"np_{userId}_{interval2}_{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}_{RandomNumberGenerator.GetHexString(4, false).ToLowerInvariant()}";

            // Persist a waiting transaction before the invoice is requested.
            var tx = this.database.CreatePaymentTransaction(userId, orderId, "nowpayments", plan.Code, interval2, amount, "usd", null, null, "waiting");

            // The IPN callback targets this service's API address, and the success link carries
            // the order id back to the frontend in its query string.
            var invoiceRequest = new
            {
                price_amount = amount,
                price_currency = "usd",
                order_id = orderId,
                order_description = $"PelvoVo {plan.Code.ToUpperInvariant()} Plan ({interval2}) - User #{userId}",
                ipn_callback_url = this.apiUrl + "/api/billing/nowpayments/ipn",
                success_url = this.appUrl + "/app/billing?nowpayments=success&order_id=" + orderId,
                cancel_url = this.appUrl + "/app/billing?nowpayments=cancel"
            };

            using var message = new HttpRequestMessage(HttpMethod.Post, BaseUrl + "invoice");
            message.Headers.Add("x-api-key", this.apiKey);
            message.Content = new StringContent(JsonSerializer.Serialize(invoiceRequest), Encoding.UTF8, "application/json");

            // A network failure or non-success status throws after the row already exists, leaving
            // it in waiting with no invoice id.
            var response = await httpClient.SendAsync(message, ct);
            var responseText = await response.Content.ReadAsStringAsync(ct);
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException($"NOWPayments invoice creation failed ({response.StatusCode}): {responseText}");

            using var document = JsonDocument.Parse(responseText);
            var root = document.RootElement;
            // ToString rather than GetString keeps a numeric id as its digits; a missing id
            // becomes null, and the result then carries an empty string.
            var invoiceId = root.TryGetProperty("id", out var idElement) ? idElement.ToString() : null;
            var invoiceUrl = root.TryGetProperty("invoice_url", out var urlElement) ? urlElement.GetString() : null;
            if (string.IsNullOrWhiteSpace(invoiceUrl))
                throw new InvalidOperationException("NOWPayments did not return an invoice URL.");

            // Saves the invoice id and full response on the row; later IPNs without invoice_id
            // reuse this stored value.
            this.database.UpdatePaymentTransactionStatus(tx.Id, "waiting", null, invoiceId, null, null, null, responseText);
            return new NowPaymentsInvoiceResult(orderId, invoiceUrl, invoiceId ?? "");
        }

        /// <summary>
        /// Verify an incoming IPN's x-nowpayments-sig header:
        /// parse JSON -> sort all keys recursively -> compact JSON (no whitespace) -> HMAC-SHA512
        /// keyed on the raw UTF-8 secret -> case-insensitive constant-time hex compare. Throws when
        /// the secret is not configured; returns false on an empty body or signature.
        /// </summary>
        public bool VerifySignature(string? rawJson, string? receivedSignature)
        {
            // A missing secret throws instead of returning false, so HandleIpnAsync reports a
            // configuration error rather than an authorization failure.
            if (string.IsNullOrWhiteSpace(this.ipnSecret))
                throw new InvalidOperationException("NOWPAYMENTS_IPN_SECRET is not configured.");
            if (string.IsNullOrWhiteSpace(rawJson) || string.IsNullOrWhiteSpace(receivedSignature))
                return false;

            try
            {
                var root = JsonNode.Parse(rawJson);
                if (root is null) return false;
                // Sorting mutates the parsed tree in place; only the compact string serialized
                // from it is used afterward.
                SortJsonNodeKeys(root);
                var canonicalJson = root.ToJsonString(new JsonSerializerOptions { WriteIndented = false });

                // The secret's UTF-8 bytes are used as the key directly, not hex- or
                // base64-decoded.
                var keyBytes = Encoding.UTF8.GetBytes(this.ipnSecret);
                var bodyBytes = Encoding.UTF8.GetBytes(canonicalJson);
                var signatureBytes = HMACSHA512.HashData(keyBytes, bodyBytes);
                var computedHex = Convert.ToHexString(signatureBytes).ToLowerInvariant();
                // The received hex is trimmed and lower-cased, so an upper-case signature still
                // matches; FixedTimeEquals returns false when lengths differ, e.g. for a truncated
                // header.
                var receivedHex = receivedSignature.Trim().ToLowerInvariant();
                return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(computedHex), Encoding.UTF8.GetBytes(receivedHex));
            }
            catch
            {
                // Malformed JSON or any other failure while hashing counts as an invalid
                // signature.
                return false;
            }
        }

        // Skips processing when neither order_id nor payment_id is present or no matching
        // transaction row exists.
        public async Task HandleIpnAsync(string? rawJson, string? signature)
        {
            // Verification runs first, and it returns true only for a non-blank rawJson, which the
            // parse below relies on.
            if (!this.VerifySignature(rawJson, signature))
                throw new UnauthorizedAccessException("Invalid NOWPayments IPN signature.");

            using var doc = JsonDocument.Parse(rawJson!);
            var root = doc.RootElement;
            var orderId = GetStringOrNull(root, "order_id");
            var paymentId = GetStringOrNull(root, "payment_id");
            var invoiceId = GetStringOrNull(root, "invoice_id");
            // A missing payment_status is recorded as waiting.
            var status = GetStringOrNull(root, "payment_status") ?? "waiting";
            var payCurrency = GetStringOrNull(root, "pay_currency");
            var payAmount = GetDecimalOrNull(root, "pay_amount");
            var actuallyPaid = GetDecimalOrNull(root, "actually_paid");

            if (string.IsNullOrWhiteSpace(orderId) && string.IsNullOrWhiteSpace(paymentId)) return;
            // order_id wins when both ids are present; payment_id is used for the lookup only when
            // order_id is blank.
            var row =!string.IsNullOrWhiteSpace(orderId)
                            ? this.database.GetPaymentTransactionByOrderId(orderId!)
                            : this.database.GetPaymentTransactionByPaymentId(paymentId!);
            if (row is null) return;

            // Passes the stored invoice id when the IPN carries none.
            this.database.UpdatePaymentTransactionStatus(row.Id, status, paymentId: paymentId, invoiceId: invoiceId ?? row.InvoiceId,
                payAmount: payAmount, payCurrency: payCurrency, actuallyPaid: actuallyPaid, rawPayload: rawJson);

            // Only flip the subscription once. "finished" is the NP-documented terminal
            // success status; anything else (partially_paid, confirming, failed, expired,
            // waiting, confirmed) leaves the subscription unchanged until the next IPN arrives.
            if (string.Equals(status, "finished", StringComparison.OrdinalIgnoreCase) && !row.IsProcessed)
            {
                // If the stored plan code no longer exists, the trader plan is activated instead;
                // only when both are missing does this throw, after the status update above has
                // already been saved.
                var plan = this.database.GetPlanRow(row.PlanCode) ?? this.database.GetPlanRow("trader") ?? throw new InvalidOperationException($"Plan '{row.PlanCode}' is missing.");
                var existingSub = this.database.GetSubscription(row.UserId);
                var now = DateTimeOffset.UtcNow;
                // Paid time stacks on an unexpired period: with 10 days left, a yearly payment
                // ends 375 days from now, while an expired or missing period starts counting from
                // now.
                var baseline = existingSub is { CurrentPeriodEnd: not null } && existingSub.CurrentPeriodEnd.Value > now ? existingSub.CurrentPeriodEnd.Value : now;
                var durationDays = string.Equals(row.Interval, "year", StringComparison.OrdinalIgnoreCase) ? 365 : 30;
                var periodEnd = baseline.AddDays(durationDays);
                // The billing country is carried over from the existing subscription.
                this.database.UpsertSubscription(row.UserId, plan.Id, "active", periodEnd, existingSub?.BillingCountry, "nowpayments", row.InvoiceId ?? invoiceId);
                // Marked after the upsert, so if activation throws, the row stays unprocessed and
                // a later IPN or poll with status finished retries it.
                this.database.MarkPaymentTransactionProcessed(row.Id, DateTimeOffset.UtcNow);
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// UI poll helper. Re-queries NP /payment/{id} for the freshest status, falling back to
        /// the locally persisted row when NP is unreachable. Restricts lookups to userId-owned
        /// rows so a guessed orderId can't leak another user's data.
        /// </summary>
        public async Task<PaymentTransactionRecord?> SyncAndGetOrderStatusAsync(long userId, string orderId, string? npPaymentId = null, CancellationToken ct = default)
        {
            // Ownership is checked before any remote call, so another user's order id returns null
            // without contacting the payment service.
            var localRow = this.database.GetPaymentTransactionByOrderId(orderId);
            if (localRow is null || localRow.UserId != userId) return null;

            // A payment id passed by the caller takes precedence over the stored one; without
            // either, no remote query is possible.
            var effectiveId = !string.IsNullOrWhiteSpace(npPaymentId) ? npPaymentId : localRow.PaymentId;
            // Processed rows, rows without a payment id, and unconfigured services return the
            // stored row unchanged.
            if (localRow.IsProcessed || string.IsNullOrWhiteSpace(effectiveId) || !this.IsConfigured) return localRow;

            try
            {
                using var message = new HttpRequestMessage(HttpMethod.Get, BaseUrl + "payment/" + effectiveId);
                message.Headers.Add("x-api-key", this.apiKey);
                var response = await httpClient.SendAsync(message, ct);
                if (!response.IsSuccessStatusCode) return localRow;
                var text = await response.Content.ReadAsStringAsync(ct);
                using var doc = JsonDocument.Parse(text);
                var root = doc.RootElement;
                var remoteOrderId = GetStringOrNull(root, "order_id");
                // The remote payment must belong to this order; otherwise a caller-supplied
                // payment id could copy another order's status onto this row.
                if (!string.Equals(remoteOrderId, orderId, StringComparison.Ordinal)) return localRow;
                // Each field missing from the response keeps its stored value instead of being
                // cleared.
                var status = GetStringOrNull(root, "payment_status") ?? localRow.PaymentStatus;
                var payCurrency = GetStringOrNull(root, "pay_currency") ?? localRow.PayCurrency;
                var payAmount = GetDecimalOrNull(root, "pay_amount") ?? localRow.PayAmount;
                var actuallyPaid = GetDecimalOrNull(root, "actually_paid") ?? localRow.ActuallyPaid;
                var paymentId2 = GetStringOrNull(root, "payment_id") ?? effectiveId;
                this.database.UpdatePaymentTransactionStatus(localRow.Id, status, paymentId2, localRow.InvoiceId, payAmount, payCurrency, actuallyPaid, text);

                // Same activation as HandleIpnAsync: extend from the later of now and the current
                // period end by 365 or 30 days, then mark the row processed.
                if (string.Equals(status, "finished", StringComparison.OrdinalIgnoreCase) && !localRow.IsProcessed)
                {
                    var plan = this.database.GetPlanRow(localRow.PlanCode) ?? this.database.GetPlanRow("trader") ?? throw new InvalidOperationException($"Plan '{localRow.PlanCode}' is missing.");
                    var existingSub = this.database.GetSubscription(localRow.UserId);
                    var now = DateTimeOffset.UtcNow;
                    var baseline = existingSub is { CurrentPeriodEnd: not null } && existingSub.CurrentPeriodEnd.Value > now ? existingSub.CurrentPeriodEnd.Value : now;
                    var durationDays = string.Equals(localRow.Interval, "year", StringComparison.OrdinalIgnoreCase) ? 365 : 30;
                    var periodEnd = baseline.AddDays(durationDays);
                    this.database.UpsertSubscription(localRow.UserId, plan.Id, "active", periodEnd, existingSub?.BillingCountry, "nowpayments", localRow.InvoiceId);
                    this.database.MarkPaymentTransactionProcessed(localRow.Id, DateTimeOffset.UtcNow);
                }

                // Re-read so the caller sees the status and processed flag just written.
                return this.database.GetPaymentTransactionByOrderId(orderId);
            }
            catch
            {
                // Any exception, including cancellation, a network error, unparsable JSON or a
                // missing plan, returns the stored row instead of propagating.
                return localRow;
            }
        }

        /// <summary>Owner-scoped read of a single transaction.</summary>
        public PaymentTransactionRecord? GetOrderStatus(long userId, string orderId)
        {
            // Same ownership rule as SyncAndGetOrderStatusAsync, without contacting the payment
            // service.
            var row = this.database.GetPaymentTransactionByOrderId(orderId);
            return row is not null && row.UserId == userId ? row : null;
        }

        // Walk JsonObject nodes and re-insert their properties in ordinal key order so the
        // canonical form that is HMAC'd is sorted. JsonNode.ToJsonString() preserves insertion
        // order, so the sort has to mutate the parsed tree before we serialize.
        public static void SortJsonNodeKeys(JsonNode node)
        {
            switch (node)
            {
                case JsonObject obj:
                    // ToList copies the pairs before Clear. Clear also detaches each child, which
                    // System.Text.Json requires before a node can be added to a parent again.
                    var sortedKeys = obj.OrderBy(p => p.Key, StringComparer.Ordinal).ToList();
                    obj.Clear();
                    foreach (var pair in sortedKeys)
                    {
                        // Null values match no case in the switch and are left as they are; nested
                        // objects are sorted before being re-inserted.
                        SortJsonNodeKeys(pair.Value!);
                        obj[pair.Key] = pair.Value;
                    }
                    break;
                case JsonArray arr:
                    // Array element order is kept; only objects inside arrays are reordered.
                    foreach (var item in arr) SortJsonNodeKeys(item!);
                    break;
            }
        }

        private static string? GetStringOrNull(JsonElement elem, string prop)
        {
            if (!elem.TryGetProperty(prop, out var value)) return null;
            // Numbers and other kinds come back as their raw JSON text, e.g. a numeric payment_id
            // 123 becomes "123".
            return value.ValueKind switch
            {
                JsonValueKind.String => value.GetString(),
                JsonValueKind.Number => value.ToString(),
                _ => value.ToString()
            };
        }

        private static decimal? GetDecimalOrNull(JsonElement elem, string prop)
        {
            if (!elem.TryGetProperty(prop, out var value)) return null;
            if (value.ValueKind == JsonValueKind.Number && value.TryGetDecimal(out var dec)) return dec;
            // String amounts are parsed with the current culture; any other kind, including JSON
            // null, yields null.
            if (value.ValueKind == JsonValueKind.String && decimal.TryParse(value.GetString(), out var dec2)) return dec2;
            return null;
        }
    }

    /// <summary>
    /// InvoiceId is empty when the invoice response had no id.
    /// </summary>
    public sealed record NowPaymentsInvoiceResult(string OrderId, string InvoiceUrl, string InvoiceId);

    /// <summary>Generates random URL-safe referral codes (no ambiguous glyphs).</summary>
    public static class ReferralCodes
    {
        /// <summary>
        /// 32 symbols without I, O, 0 or 1; eight uniform picks give 32^8, about 1.1 trillion
        /// possible codes.
        /// </summary>
        private const string Alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        public static string NewCode()
        {
            Span<char> buffer = stackalloc char[8];
            for (var i = 0; i < buffer.Length; i++)
                buffer[i] = Alphabet[RandomNumberGenerator.GetInt32(Alphabet.Length)];
            return new string(buffer);
        }

        /// <summary>
        /// Null becomes empty, and e.g. " ab12cd34 " becomes "AB12CD34", matching the upper-case
        /// form that NewCode produces.
        /// </summary>
        public static string Normalize(string? code)
            => (code ?? "").Trim().ToUpperInvariant();

        /// <summary>Ancestor walk from the proposed parent upward, capped at 64 hops to defend against pathological data.</summary>
        public static bool WouldCreateCycle(long userId, long proposedParentId, Func<long, long?> getParent)
        {
            if (userId == proposedParentId) return true;
            const int maxDepth = 64;
            var cursor = (long?)proposedParentId;
            var depth = 0;
            // At most 64 ancestors are inspected; a chain that ends because getParent returns
            // null, or that runs past that depth, reports no cycle. Example: user 5 with proposed
            // parent 7 and parents 7 -> 3 -> 5 returns true on the third check.
            while (cursor.HasValue && depth++ < maxDepth)
            {
                if (cursor.Value == userId) return true;
                cursor = getParent(cursor.Value);
            }
            return false;
        }
    }
}
