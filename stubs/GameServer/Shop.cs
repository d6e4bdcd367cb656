// Game-server stand-in (see Server.cs): coupons, the game cash (products, balance, charge, use),
// receipt validation and refunds. The app stores are not here: a receipt is paid only when the
// test that runs this stand-in recorded the payment (Pay); any other receipt is answered unpaid.
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    private readonly HashSet<(string Player, string Coupon)> couponsUsed = new();
    private readonly Dictionary<string, int> cash = new();
    /// <summary>Store payments a test recorded: receipt token to product id.</summary>
    private readonly Dictionary<string, string> payments = new();
    private readonly List<JsonObject> purchases = new();

    /// <summary>For tests: records that the store was paid for the product under this receipt token.</summary>
    public void Pay(string token, string productId)
    {
        lock (gate)
            payments[token] = productId;
    }

    private void MapShop()
    {
        On("GET", "/data/coupon/v3", (call, _) => Ok(new JsonObject { ["rows"] = Rows(Section("coupons").Select(c => new JsonObject
        {
            ["uuid"] = (string)c["uuid"], ["title"] = (string)c["title"], ["type"] = (string)c["type"], ["version"] = (string)c["version"], ["redundant"] = (string)c["redundant"],
        })) }));
        On("PUT", "/data/coupon/v3", (call, _) =>
        {
            string code = (string)call.Json["id"];
            var coupon = Section("coupons").FirstOrDefault(c => c["codes"].AsArray().Any(k => (string)k == code));
            if (coupon == null)
                return Error(404, "NotFoundException", "no such coupon code");
            if (!couponsUsed.Add((call.Player.InDate, (string)coupon["uuid"])))
                return Error(409, "DuplicatedParameterException", "coupon already used");
            return Ok(new JsonObject { ["itemObject"] = coupon["items"].DeepClone(), ["uuid"] = (string)coupon["uuid"] });
        });

        On("GET", "/data/billing/product", (call, _) => Ok(new JsonObject { ["rows"] = Rows(Section("products").Select(p => p.AsObject())) }));
        On("GET", "/data/billing/tbc", (call, _) => Ok(new JsonObject { ["amountTBC"] = cash.GetValueOrDefault(call.Player.InDate) }));
        On("POST", "/data/billing/tbc/v2.1", (call, _) =>
        {
            int balance = cash.GetValueOrDefault(call.Player.InDate);
            if ((string)call.Json["type"] == "use")
            {
                var product = Section("products").FirstOrDefault(p => (string)p["uuid"] == (string)call.Json["uuid"]);
                if (product == null)
                    return Error(404, "NotFoundException", "no such product");
                if (balance < (int)product["TBC"])
                    return Error(412, "PreconditionFailed", "not enough game cash");
                cash[call.Player.InDate] = balance - (int)product["TBC"];
            }
            else
            {
                var (status, reply) = TakePayment(call, (string)call.Json["productId"], (string)call.Json["token"]);
                if (status >= 300)
                    return (status, reply);
                var product = Section("products").FirstOrDefault(p => (string)p["productId"] == (string)call.Json["productId"]);
                cash[call.Player.InDate] = balance + ((int?)product?["TBC"] ?? 0);
            }
            return Ok(new JsonObject { ["amountTBC"] = cash[call.Player.InDate] });
        });

        // Receipt validation for every store and kind (one-time, subscription, open API).
        foreach (var path in new[] { "/data/receipt/v2.5", "/data/receipt/v1.3", "/data/receipt/v2.6", "/openapi/v1/receipt/v2.6" })
            On("POST", path, (call, _) =>
            {
                string token = (string)call.Json["token"] ?? (string)call.Json["receipt"] ?? "";
                var (status, reply) = TakePayment(call, (string)call.Json["productId"] ?? payments.GetValueOrDefault(token), token);
                return status >= 300 ? (status, reply) : Ok(purchases[^1].DeepClone());
            });

        foreach (var prefix in new[] { "/data", "/openapi/v1" })
        {
            On("GET", prefix + "/refund-management", (call, _) =>
            {
                var mine = purchases.Where(p => (string)p["gamerInDate"] == call.Player.InDate && (string)p["refundStatus"] != "PURCHASED");
                mine = call.Query["orderBy"] == "ASC" ? mine.OrderBy(p => (string)p["purchaseDate"]) : mine.OrderByDescending(p => (string)p["purchaseDate"]);
                return Ok(new JsonObject { ["rows"] = Rows(mine.Skip(Int(call.Query["offset"], 0)).Take(Int(call.Query["limit"], 10))) });
            });
            On("POST", prefix + "/refund-management/(?<order>[^/]+)/change-status", (call, m) =>
            {
                var purchase = purchases.FirstOrDefault(p => (string)p["orderId"] == m.Groups["order"].Value && (string)p["gamerInDate"] == call.Player.InDate);
                if (purchase == null)
                    return Error(404, "NotFoundException", "no such order");
                purchase["refundStatus"] = (string)call.Json["refundStatus"];
                return NoContent();
            });
        }
    }

    /// <summary>For tests: the store refunded this receipt's order.</summary>
    public void Refund(string token)
    {
        lock (gate)
            foreach (var p in purchases.Where(p => (string)p["token"] == token))
                p["refundStatus"] = "REFUNDED";
    }

    /// <summary>Takes the store's payment for the receipt once; unpaid or used receipts are refused.</summary>
    private (int, string) TakePayment(Call call, string productId, string token)
    {
        if (string.IsNullOrEmpty(token) || !payments.TryGetValue(token, out var paidFor) || paidFor != productId)
            return Error(402, "PaymentRequired", "the store has no payment for this receipt");
        if (purchases.Any(p => (string)p["token"] == token))
            return Error(409, "DuplicatedParameterException", "receipt already used");
        purchases.Add(new JsonObject
        {
            ["orderId"] = "order-" + (purchases.Count + 1), ["token"] = token, ["productId"] = productId, ["gamerInDate"] = call.Player.InDate,
            ["purchaseDate"] = Now(), ["refundStatus"] = "PURCHASED", ["details"] = call.Json["details"]?.DeepClone(),
        });
        return Ok(new JsonObject());
    }
}
