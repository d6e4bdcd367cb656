// Stand-in for the NOWPayments API as the trading bot service calls it
// (001_BackEnd/src/TradingBot/Billing/NowPaymentsBillingService.cs): POST /v1/invoice creates an
// invoice, GET /v1/payment/{id} reports a payment. Calls must carry the x-api-key it was started
// with. Nothing is ever paid by itself: only POST /test/invoices/{id}/pay (a test's or operator's
// own call) records a finished payment for an invoice and returns it, the body the IPN carries.
// Start: dotnet run --project stubs/NowPayments -- --urls http://127.0.0.1:5111 --ApiKey K
using System.Globalization;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace Stubs.NowPayments;

public sealed class NowPaymentsStub : IAsyncDisposable
{
    private readonly object gate = new();
    private readonly WebApplication app;
    private readonly string apiKey;
    private readonly Dictionary<string, JsonObject> invoices = [];
    private readonly Dictionary<string, JsonObject> payments = [];
    private long nextId = 5_000_000;

    public static async Task Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        await using var stub = new NowPaymentsStub(builder, builder.Configuration["ApiKey"] ?? "stub-np-key");
        await stub.app.StartAsync();
        Console.WriteLine($"NOWPayments stand-in on {stub.Url}/v1/");
        await stub.app.WaitForShutdownAsync();
    }

    public static async Task<NowPaymentsStub> StartAsync(string apiKey)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var stub = new NowPaymentsStub(builder, apiKey);
        await stub.app.StartAsync();
        return stub;
    }

    private NowPaymentsStub(WebApplicationBuilder builder, string apiKey)
    {
        this.apiKey = apiKey;
        builder.Logging.ClearProviders();
        app = builder.Build();

        app.MapPost("/v1/invoice", async (HttpRequest request) =>
        {
            if (request.Headers["x-api-key"] != apiKey) return Results.Json(new { statusCode = 403, message = "Invalid api key" }, statusCode: 403);
            var body = (await JsonNode.ParseAsync(request.Body))!.AsObject();
            if (body["price_amount"] is null || body["price_currency"] is null)
                return Results.Json(new { statusCode = 400, message = "price_amount and price_currency are required" }, statusCode: 400);
            lock (gate)
            {
                var id = (nextId++).ToString(CultureInfo.InvariantCulture);
                var invoice = body.DeepClone().AsObject();
                invoice["id"] = id;
                invoice["invoice_url"] = $"{Url}/invoice/{id}";
                invoice["created_at"] = DateTimeOffset.UtcNow.ToString("O");
                invoices[id] = invoice;
                return Results.Text(invoice.ToJsonString(), "application/json");
            }
        });

        app.MapGet("/v1/payment/{id}", (string id, HttpRequest request) =>
        {
            if (request.Headers["x-api-key"] != apiKey) return Results.Json(new { statusCode = 403, message = "Invalid api key" }, statusCode: 403);
            lock (gate)
                return payments.TryGetValue(id, out var payment) ? Results.Text(payment.ToJsonString(), "application/json") : Results.NotFound(new { message = "Payment not found" });
        });

        app.MapGet("/invoice/{id}", (string id) =>
        {
            lock (gate)
                return invoices.TryGetValue(id, out var invoice)
                    ? Results.Text($"Invoice {id}: {invoice["price_amount"]} {invoice["price_currency"]} for order {invoice["order_id"]} (unpaid until marked paid).")
                    : Results.NotFound();
        });

        app.MapPost("/test/invoices/{id}/pay", (string id) =>
        {
            lock (gate)
            {
                if (!invoices.TryGetValue(id, out var invoice)) return Results.NotFound(new { message = "Invoice not found" });
                var paymentId = (nextId++).ToString(CultureInfo.InvariantCulture);
                // pay_amount and actually_paid copy price_amount, and pay_currency is fixed in
                // this stub. The NOWPayments service converts the price into the currency the
                // payer chose.
                var payment = new JsonObject
                {
                    ["payment_id"] = paymentId, ["invoice_id"] = id, ["order_id"] = invoice["order_id"]?.DeepClone(),
                    ["payment_status"] = "finished", ["price_amount"] = invoice["price_amount"]?.DeepClone(),
                    ["price_currency"] = invoice["price_currency"]?.DeepClone(), ["pay_amount"] = invoice["price_amount"]?.DeepClone(),
                    ["actually_paid"] = invoice["price_amount"]?.DeepClone(), ["pay_currency"] = "usdttrc20",
                };
                payments[paymentId] = payment;
                return Results.Text(payment.ToJsonString(), "application/json");
            }
        });
    }

    public string Url => app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();

    public async ValueTask DisposeAsync() => await app.DisposeAsync();
}
