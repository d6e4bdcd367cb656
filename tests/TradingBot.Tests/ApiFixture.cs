using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Npgsql;
using Stubs.BinanceFutures;
using Stubs.NowPayments;
using Stubs.SmtpSink;
using Xunit;

namespace TradingBot.Tests;

/// <summary>
/// The service as Program.cs starts it, on its own PostgreSQL database (TEST_PG, from
/// .ci/services), with a seeded admin, pointed at the stand-ins in stubs/ (shared by every fixture).
/// </summary>
public sealed class ApiFixture : IDisposable
{
    public const string AdminEmail = "admin@tests.example";
    public const string AdminPassword = "admin-pass-1";
    public const string ExchangeKey = "tests-exchange-key";
    public const string ExchangeSecret = "tests-exchange-secret";
    public const string IpnSecret = "tests-ipn-secret";
    private static readonly string Server = Environment.GetEnvironmentVariable("TEST_PG") ?? "Host=127.0.0.1;Port=55432;Username=postgres;Database=postgres";
    /// <summary>
    /// These are static, so one set of exchange, payment and mail services serves every fixture in
    /// the process.
    /// </summary>
    public static readonly BinanceFuturesStub Exchange = BinanceFuturesStub.StartAsync(ExchangeKey, ExchangeSecret).GetAwaiter().GetResult();
    public static readonly NowPaymentsStub Payments = NowPaymentsStub.StartAsync("tests-np-key").GetAwaiter().GetResult();
    public static readonly SmtpSink Mail = new();
    /// <summary>
    /// Ten hex digits from a GUID keep the name unique per fixture and made only of lower-case
    /// letters, digits and underscores, so it can go into SQL unquoted.
    /// </summary>
    private readonly string database = "tradingbot_tests_" + Guid.NewGuid().ToString("N")[..10];
    private readonly WebApplicationFactory<Program> factory;

    /// <summary>
    /// Field initializers run before this body, so the service URLs and mail port are already
    /// known. The static constructor also finishes before any instance builds the host that reads
    /// these variables.
    /// </summary>
    static ApiFixture()
    {
        foreach (var (key, value) in new Dictionary<string, string>
        {
            ["JWT_SECRET"] = "tests-jwt-secret-0123456789abcdef0123",
            ["APP_DATA_PROTECTION_KEY"] = "tests-protection-key",
            ["ADMIN_EMAIL"] = AdminEmail, ["ADMIN_PASSWORD"] = AdminPassword,
            ["BINANCE_FUTURES_REST_URL"] = Exchange.Url, ["BINANCE_FUTURES_WS_URL"] = Exchange.WsUrl,
            ["NOWPAYMENTS_BASE_URL"] = Payments.Url + "/v1/", ["NOWPAYMENTS_API_KEY"] = "tests-np-key", ["NOWPAYMENTS_IPN_SECRET"] = IpnSecret,
            ["SMTP_SERVER"] = "127.0.0.1", ["SMTP_PORT"] = Mail.Port.ToString(), ["SMTP_USERNAME"] = "tests", ["SMTP_PASSWORD"] = "tests",
            ["SMTP_ENABLE_SSL"] = "false", ["MAIL_FROM"] = "noreply@tests.example",
        })
            Environment.SetEnvironmentVariable(key, value);
    }

    public ApiFixture()
    {
        // This connects to the server's own database, since the test database does not exist yet.
        using (var connection = new NpgsqlConnection(Server))
        {
            connection.Open();
            using var create = new NpgsqlCommand($"CREATE DATABASE {database}", connection);
            create.ExecuteNonQuery();
        }

        var connectionString = new NpgsqlConnectionStringBuilder(Server) { Database = database }.ConnectionString;
        // Environment variables are shared by all fixtures, so the per-fixture connection string
        // goes in as a host setting.
        factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.UseSetting("DATABASE_CONNECTION_STRING", connectionString));
    }

    public IServiceProvider Services => factory.Services;

    public HttpClient Client(string? token = null)
    {
        var client = factory.CreateClient();
        if (token is not null)
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    public static async Task<JsonElement> Send(HttpClient client, HttpMethod method, string path, object? body = null, int expect = 200, (string, string)? header = null)
    {
        // Ready-made HttpContent is sent as is and other bodies as JSON; null sends no body.
        using var request = new HttpRequestMessage(method, path) { Content = body as HttpContent ?? (body is null ? null : JsonContent.Create(body)) };
        if (header is var (name, value)) request.Headers.Add(name, value);
        using var response = await client.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(expect == (int)response.StatusCode, $"{method} {path}: {(int)response.StatusCode} {text}");
        // An empty body returns a default element. Clone detaches the result from the parsed
        // document.
        return text.Length == 0 ? default : JsonDocument.Parse(text).RootElement.Clone();
    }

    public async Task<string> Login(string email, string password)
        => (await Send(Client(), HttpMethod.Post, "/api/auth/login", new { email, password })).GetProperty("token").GetString()!;

    /// <summary>The token in the newest mail to the address the SMTP stand-in holds.</summary>
    public static string MailedToken(string email)
    {
        // Last picks the newest mail and throws if none went to the address.
        var mail = Mail.Messages.Last(m => m.To.Contains(email));
        // Quoted-printable bodies break long lines with "=" and write "=" as "=3D".
        var text = mail.Data.Replace("=\r\n", "").Replace("=\n", "").Replace("=3D", "=");
        // Without a match the result is an empty string.
        return Regex.Match(text, "token=([0-9a-f]{64})").Groups[1].Value;
    }

    /// <summary>Registers a new user and verifies it through the mailed link; returns its token.</summary>
    public async Task<string> NewUser(string? email = null)
    {
        // A random address keeps users from clashing, since all tests of a collection share one
        // database.
        email ??= $"u{Guid.NewGuid():N}@tests.example";
        await Send(Client(), HttpMethod.Post, "/api/auth/register", new { email, password = "password-1", acceptedTerms = true, acceptedRisk = true });
        await Send(Client(), HttpMethod.Post, "/api/auth/verify-email", new { token = MailedToken(email) });
        return await Login(email, "password-1");
    }

    public void Dispose()
    {
        // Order matters: the host stops first, then idle pooled connections are cleared, so the
        // drop can go through. FORCE ends any session still open.
        factory.Dispose();
        NpgsqlConnection.ClearAllPools();
        using var connection = new NpgsqlConnection(Server);
        connection.Open();
        using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS {database} WITH (FORCE)", connection);
        drop.ExecuteNonQuery();
    }
}

/// <summary>
/// Each collection gets its own ApiFixture and so its own database. xUnit runs collections in
/// parallel and the tests inside one collection in sequence.
/// </summary>
[CollectionDefinition("api")]
public sealed class ApiCollection : ICollectionFixture<ApiFixture>;

[CollectionDefinition("paper")]
public sealed class PaperCollection : ICollectionFixture<ApiFixture>;

[CollectionDefinition("live")]
public sealed class LiveCollection : ICollectionFixture<ApiFixture>;
