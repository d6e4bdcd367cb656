using Xunit;
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;

namespace Backend.Tests;

/// <summary>The web app from its own Startup, on a database of its own, with the seeded admin.</summary>
public class AppFactory : WebApplicationFactory<Backend.Startup>
{
    /// <summary>
    /// One database per factory, and xUnit shares the factory across a whole test class, so every
    /// test in that class runs on the same data and must use its own tags and names.
    /// </summary>
    public TestDatabase Db { get; } = new();

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseEnvironment("Development");
        // These keys are added after the app's own sources, so they override any keys of the same
        // name.
        builder.ConfigureAppConfiguration((_, c) => c.AddInMemoryCollection(Settings));
    }

    /// <summary>
    /// This is virtual so a derived factory can supply other settings.
    /// </summary>
    protected virtual Dictionary<string, string?> Settings => Db.Settings;

    public HttpClient Client(bool redirects = true) =>
        CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = redirects });

    public async Task<HttpClient> Admin()
    {
        // Redirects are off so the login's 302 can be asserted. The client's cookie handling keeps
        // the session for later calls.
        var client = Client(false);
        var login = await client.PostAsync("/Login/Index", Form(("Account", "admin"), ("Password", "admin123")));
        Assert.Equal(HttpStatusCode.Redirect, login.StatusCode);
        return client;
    }

    public static FormUrlEncodedContent Form(params (string Key, string Value)[] fields) =>
        new(fields.Select(f => new KeyValuePair<string, string>(f.Key, f.Value)));

    public static async Task<JsonElement> Json(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The status is asserted first, so an error page fails here rather than as a JSON parse
        // error.
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    public static async Task<JsonElement> Post(HttpClient client, string url, params (string Key, string Value)[] fields) =>
        await Json(await client.PostAsync(url, Form(fields)));

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // The host is disposed first, so the app stops before its database goes.
        if (disposing) Db.Dispose();
    }
}
