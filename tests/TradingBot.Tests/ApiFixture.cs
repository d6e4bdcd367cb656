using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Npgsql;
using Xunit;

namespace TradingBot.Tests;

/// <summary>
/// The service as Program.cs starts it, on its own PostgreSQL database (TEST_PG, from
/// .ci/services), with a seeded admin.
/// </summary>
public sealed class ApiFixture : IDisposable
{
    public const string AdminEmail = "admin@tests.example";
    public const string AdminPassword = "admin-pass-1";
    private readonly string database = "tradingbot_tests_" + Guid.NewGuid().ToString("N")[..10];
    private readonly WebApplicationFactory<Program> factory;

    public ApiFixture()
    {
        var server = Environment.GetEnvironmentVariable("TEST_PG") ?? "Host=127.0.0.1;Port=55432;Username=postgres;Database=postgres";
        using (var connection = new NpgsqlConnection(server))
        {
            connection.Open();
            using var create = new NpgsqlCommand($"CREATE DATABASE {database}", connection);
            create.ExecuteNonQuery();
        }

        Environment.SetEnvironmentVariable("DATABASE_CONNECTION_STRING", new NpgsqlConnectionStringBuilder(server) { Database = database }.ConnectionString);
        Environment.SetEnvironmentVariable("JWT_SECRET", "tests-jwt-secret-0123456789abcdef0123");
        Environment.SetEnvironmentVariable("APP_DATA_PROTECTION_KEY", "tests-protection-key");
        Environment.SetEnvironmentVariable("ADMIN_EMAIL", AdminEmail);
        Environment.SetEnvironmentVariable("ADMIN_PASSWORD", AdminPassword);
        factory = new WebApplicationFactory<Program>();
    }

    public IServiceProvider Services => factory.Services;

    public HttpClient Client(string? token = null)
    {
        var client = factory.CreateClient();
        if (token is not null)
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    public async Task<JsonElement> Send(HttpClient client, HttpMethod method, string path, object? body = null, int expect = 200)
    {
        using var request = new HttpRequestMessage(method, path) { Content = body is null ? null : JsonContent.Create(body) };
        using var response = await client.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(expect == (int)response.StatusCode, $"{method} {path}: {(int)response.StatusCode} {text}");
        return text.Length == 0 ? default : JsonDocument.Parse(text).RootElement.Clone();
    }

    public async Task<string> Login(string email, string password)
        => (await Send(Client(), HttpMethod.Post, "/api/auth/login", new { email, password })).GetProperty("token").GetString()!;

    /// <summary>Registers and verifies a new user through the routes and returns its token.</summary>
    public async Task<string> NewUser()
    {
        var email = $"u{Guid.NewGuid():N}@tests.example";
        var registered = await Send(Client(), HttpMethod.Post, "/api/auth/register", new { email, password = "password-1", acceptedTerms = true, acceptedRisk = true });
        await Send(Client(), HttpMethod.Post, "/api/auth/verify-email", new { token = registered.GetProperty("devVerifyUrl").GetString() });
        return await Login(email, "password-1");
    }

    public void Dispose()
    {
        factory.Dispose();
        NpgsqlConnection.ClearAllPools();
        using var connection = new NpgsqlConnection(Environment.GetEnvironmentVariable("TEST_PG") ?? "Host=127.0.0.1;Port=55432;Username=postgres;Database=postgres");
        connection.Open();
        using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS {database} WITH (FORCE)", connection);
        drop.ExecuteNonQuery();
    }
}

[CollectionDefinition("api")]
public sealed class ApiCollection : ICollectionFixture<ApiFixture>;
