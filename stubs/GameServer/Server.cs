// Stand-in for the game backend's HTTP servers (auth, api, gamer, gameinfo, social, post hosts):
// one HttpListener on loopback that the SDK reaches through BackendCustomSetting.serverAddress.
// It serves one app (client app id and signature key given at start), checks the signatures it
// can rebuild, keeps accounts, sessions and every service's data in memory while it runs and
// answers each request from what it holds, in the shape the SDK's return objects read. What an
// operator would set up in the console (charts, notices, coupons, ...) is read at start from
// console.json beside this file. Paths it does not know get a 404 error body.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GameServer;

/// <summary>One request as the handlers see it: the session it was signed with, if any.</summary>
public sealed record Call(string Method, string Path, System.Collections.Specialized.NameValueCollection Query, string Body, JsonNode Json, Account Player);

public sealed partial class Server : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly string appId, signatureKey;
    private readonly List<(string Method, Regex Path, bool Signed, Func<Call, Match, (int, string)> Handle)> routes = new();
    private readonly object gate = new();
    internal readonly JsonObject Console;
    public string Address { get; }
    /// <summary>Status that every request gets instead of its answer while set (503 maintenance, 429 ...).</summary>
    public int ForcedStatus { get; set; }

    public Server(int port, string appId, string signatureKey, string consolePath = null)
    {
        this.appId = appId;
        this.signatureKey = signatureKey;
        consolePath ??= Path.Combine(AppContext.BaseDirectory, "console.json");
        Console = JsonNode.Parse(File.ReadAllText(consolePath)).AsObject();
        if (port == 0)
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        Address = $"http://127.0.0.1:{port}";
        MapAccounts();
        MapPlayerData();
        MapContent();
        MapSocial();
        MapShop();
        MapOperations();
        MapGuilds();
        MapLeaderboards();
        MapCharacters();
        MapCloudSave();
        MapChat();
        listener.Prefixes.Add(Address + "/");
    }

    public Task Run()
    {
        listener.Start();
        return Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                var request = context.Request;
                string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                int status; string reply;
                lock (gate)
                {
                    responseHeaders.Clear();
                    try { (status, reply) = Answer(request, body); }
                    catch (Exception e) { (status, reply) = Error(400, "BadParameterException", e.Message); }
                    foreach (var (name, value) in responseHeaders)
                        context.Response.Headers[name] = value;
                }
                Log?.Invoke($"{request.HttpMethod} {request.Url.PathAndQuery} -> {status}");
                if (Environment.GetEnvironmentVariable("GAMESERVER_TRACE") == "1")
                    Log?.Invoke($"  {body}\n  => {reply}");
                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes);
                context.Response.Close();
            }
        });
    }

    public Action<string> Log;

    /// <summary>Headers a handler adds to its answer.</summary>
    private readonly Dictionary<string, string> responseHeaders = new();

    public void Dispose() => listener.Close();

    /// <summary>Adds a route; a signed one needs a signed-in session.</summary>
    private void On(string method, string pattern, Func<Call, Match, (int, string)> handle, bool signed = true) =>
        routes.Add((method, new Regex("^" + pattern + "$"), signed, handle));

    private (int, string) Answer(HttpListenerRequest request, string body)
    {
        if (ForcedStatus != 0)
            return Error(ForcedStatus, ForcedStatus == 503 ? "ServiceUnavailableException" : "TooManyRequestsException", "forced by the stand-in");
        string path = request.Url.AbsolutePath;
        string url = Address + request.Url.PathAndQuery;
        // Files on the CDN are public; everything else is asked for by the app.
        if (request.Headers["client_app_id"] != appId && !path.StartsWith("/cdn/"))
            return Error(401, "BadUnauthorizedException", "bad clientAppId");
        // The initialize request signs app id, method, address and an empty body with the key.
        if (path == "/game/setting/v1" && request.Headers["signature"] != Hmac(signatureKey, string.Join("&", Encode(appId), request.HttpMethod, Encode(url), "", "")))
            return Error(401, "BadUnauthorizedException", "bad signature");
        JsonNode json = string.IsNullOrEmpty(body) ? null : JsonNode.Parse(body);
        foreach (var route in routes)
        {
            var match = route.Path.Match(path);
            if (route.Method != request.HttpMethod || !match.Success)
                continue;
            Account player = null;
            if (route.Signed)
            {
                if (!sessions.TryGetValue(request.Headers["access_token"] ?? "", out var session))
                    return Error(401, "BadUnauthorizedException", "bad accessToken");
                // Requests of a signed-in player are signed with the session's secret over the
                // body sent (an empty object when none is). A GET may have signed a body it does
                // not send: that one can not be rebuilt and passes.
                string signature = request.Headers["signature_v3"];
                string content = string.IsNullOrEmpty(body) ? "{}" : body;
                if (signature != Signed(session.Secret, request, url, content) && request.HttpMethod != "GET")
                    return Error(401, "BadUnauthorizedException", "bad signature");
                player = session.Account;
            }
            else if (request.Headers["signature"] is string signature && request.Headers["client_date"] != null
                && signature != Signed(signatureKey, request, url, QueryString(json as JsonObject)) && request.HttpMethod != "GET")
                return Error(401, "BadUnauthorizedException", "bad signature");
            return route.Handle(new Call(request.HttpMethod, path, request.QueryString, body, json, player), match);
        }
        return Error(404, "NotFoundException", "no such resource: " + request.HttpMethod + " " + path);
    }

    // Date, app id, package name and hash key (empty off Android), method, address and content.
    private string Signed(string key, HttpListenerRequest request, string url, string content) =>
        Hmac(key, string.Join("&", Encode(request.Headers["client_date"] ?? ""), Encode(appId), "", "", request.HttpMethod, Encode(url), Encode(content)));

    /// <summary>The body's fields as the SDK signs them: sorted key=value, non-strings as JSON.</summary>
    private static string QueryString(JsonObject body) => body == null ? "" : string.Join("&", body
        .OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase)
        .Select(p => p.Key + "=" + (p.Value is JsonValue v && v.TryGetValue(out string s) ? s : p.Value?.ToJsonString() ?? "")));

    internal static string Hmac(string key, string data)
    {
        using var hmac = new HMACSHA256(Encoding.ASCII.GetBytes(key));
        return Convert.ToHexString(hmac.ComputeHash(Encoding.ASCII.GetBytes(data))).ToLowerInvariant();
    }

    private static string Encode(string value) => Uri.EscapeDataString(value);

    internal static (int, string) Error(int status, string code, string message) =>
        (status, JsonSerializer.Serialize(new { statusCode = status, errorCode = code, message }));

    internal static (int, string) Ok(object reply) => (200, reply is JsonNode node ? node.ToJsonString() : JsonSerializer.Serialize(reply));

    internal static (int, string) NoContent() => (204, "");

    internal static string Now() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

    private int sequence;

    /// <summary>A fresh inDate: the time now, kept unique by a millisecond step per call.</summary>
    internal string NewInDate() => DateTime.UtcNow.AddMilliseconds(++sequence).ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

    /// <summary>A plain value in the typed form the SDK unmarshals: S, N, BOOL, L, M, NULL.</summary>
    internal static JsonNode Typed(JsonNode value) => value switch
    {
        null => new JsonObject { ["NULL"] = true },
        JsonObject o => new JsonObject { ["M"] = new JsonObject(o.Select(p => KeyValuePair.Create(p.Key, Typed(p.Value)))) },
        JsonArray a => new JsonObject { ["L"] = new JsonArray(a.Select(Typed).ToArray()) },
        JsonValue v when v.GetValueKind() == JsonValueKind.String => new JsonObject { ["S"] = v.GetValue<string>() },
        JsonValue v when v.GetValueKind() is JsonValueKind.True or JsonValueKind.False => new JsonObject { ["BOOL"] = v.GetValue<bool>() },
        _ => new JsonObject { ["N"] = value.ToJsonString() },
    };

    /// <summary>Each field of a row typed.</summary>
    internal static JsonObject TypedRow(JsonObject row) => new(row.Select(p => KeyValuePair.Create(p.Key, Typed(p.Value))));

    internal static JsonArray Rows(IEnumerable<JsonObject> rows, bool typed = true) =>
        new(rows.Select(r => (JsonNode)(typed ? TypedRow(r) : r.DeepClone())).ToArray());

    internal static int Int(string text, int fallback) => int.TryParse(text, out int n) ? n : fallback;
}
