// Stand-in for the game backend's HTTP servers (auth, api, gamer, ... hosts): one HttpListener
// that the SDK reaches through BackendCustomSetting.serverAddress. It serves one app (client app
// id and signature key from its arguments), keeps the accounts signed up and the sessions signed
// in while it runs, checks the request signatures it can rebuild and answers: initialize, custom
// sign-up and sign-in (the session secret goes back encrypted with the client's public key),
// nickname change, notices (none are held) and server time. Any other path gets a 404 error body.
// Usage: dotnet run --project stubs/GameServer -- <port> <clientAppId> <signatureKey>
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

int port = args.Length > 0 ? int.Parse(args[0]) : 5300;
string appId = args.Length > 1 ? args[1] : "example-app";
string signatureKey = args.Length > 2 ? args[2] : "example-key";
string address = $"http://127.0.0.1:{port}";
var accounts = new ConcurrentDictionary<string, Account>();
var sessions = new ConcurrentDictionary<string, (Account Account, string Secret)>();

var listener = new HttpListener();
listener.Prefixes.Add(address + "/");
listener.Start();
Console.WriteLine($"game server stand-in on {address} for app {appId}");

while (true)
{
    var context = await listener.GetContextAsync();
    var request = context.Request;
    string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
    var (status, reply) = Answer(request, body);
    Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} -> {status}");
    var bytes = Encoding.UTF8.GetBytes(reply);
    context.Response.StatusCode = status;
    context.Response.ContentType = "application/json";
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}

(int, string) Answer(HttpListenerRequest request, string body)
{
    string path = request.Url.AbsolutePath;
    string url = address + request.Url.PathAndQuery;
    if (request.Headers["client_app_id"] != appId)
        return Error(401, "BadUnauthorizedException", "bad clientAppId");
    switch (path)
    {
        case "/game/setting/v1":
            // The initialize request signs app id, method, address and an empty body.
            if (request.Headers["signature"] != Hmac(signatureKey, string.Join("&", Encode(appId), request.HttpMethod, Encode(url), "", "")))
                return Error(401, "BadUnauthorizedException", "bad signature");
            return (200, JsonSerializer.Serialize(new { clientAppId = appId, serverStatus = "0" }));
        case "/data/time/v1":
            if (request.Headers["signature"] != Signed(signatureKey, request, url, ""))
                return Error(401, "BadUnauthorizedException", "bad signature");
            return (200, JsonSerializer.Serialize(new { utcTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") }));
        case "/v2/signup":
        case "/v2/signin":
        {
            var json = JsonNode.Parse(body);
            string id = (string)json["customGamerId"], password = (string)json["customGamerPassword"];
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(password))
                return Error(400, "BadParameterException", "customGamerId and customGamerPassword are needed");
            Account account;
            if (path == "/v2/signup")
            {
                account = new Account(id, password, DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
                if (!accounts.TryAdd(id, account))
                    return Error(409, "DuplicatedParameterException", "duplicated customId");
            }
            else if (!accounts.TryGetValue(id, out account) || account.Password != password)
                return Error(401, "BadUnauthorizedException", "bad customId or customPassword");
            string secret = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24));
            string accessToken = Guid.NewGuid().ToString("N");
            sessions[accessToken] = (account, secret);
            using var rsa = RSA.Create();
            rsa.ImportFromPem((string)json["publicKey"]);
            return (200, JsonSerializer.Serialize(new
            {
                accessToken, refreshToken = Guid.NewGuid().ToString("N"), gamerType = "gamer",
                encryptedSecretKey = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(secret), RSAEncryptionPadding.OaepSHA1)),
                gamerInDate = account.InDate, nickname = account.Nickname ?? "", uid = account.Id,
            }));
        }
        case "/data/gamer/v3/nickname":
        case "/data/notice/v2":
        {
            // Requests of a signed-in player are signed with the session's secret.
            if (!sessions.TryGetValue(request.Headers["access_token"] ?? "", out var session))
                return Error(401, "BadUnauthorizedException", "bad accessToken");
            string content = request.HttpMethod == "GET" ? "{}" : body;
            if (request.Headers["signature_v3"] != Signed(session.Secret, request, url, content))
                return Error(401, "BadUnauthorizedException", "bad signature");
            if (path == "/data/notice/v2")
                return (200, "{\"rows\":[]}");
            string nickname = (string)JsonNode.Parse(body)["nickname"];
            if (accounts.Values.Any(a => a.Nickname == nickname && a != session.Account))
                return Error(409, "DuplicatedParameterException", "duplicated nickname");
            session.Account.Nickname = nickname;
            return (204, "");
        }
    }
    return Error(404, "NotFoundException", "no such resource: " + path);
}

// Date, app id, package name and hash key (empty off Android), method, address and content.
string Signed(string key, HttpListenerRequest request, string url, string content) =>
    Hmac(key, string.Join("&", Encode(request.Headers["client_date"] ?? ""), Encode(appId), "", "", request.HttpMethod, Encode(url), Encode(content)));

static (int, string) Error(int status, string code, string message) =>
    (status, JsonSerializer.Serialize(new { statusCode = status, errorCode = code, message }));

static string Encode(string value) => Uri.EscapeDataString(value);

static string Hmac(string key, string data)
{
    using var hmac = new HMACSHA256(Encoding.ASCII.GetBytes(key));
    return Convert.ToHexString(hmac.ComputeHash(Encoding.ASCII.GetBytes(data))).ToLowerInvariant();
}

sealed record Account(string Id, string Password, string InDate)
{
    public string Nickname { get; set; }
}
