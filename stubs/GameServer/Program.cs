// Stand-in for the game backend's HTTP servers (auth, api, gamer, ... hosts): one HttpListener
// that the SDK reaches through BackendCustomSetting.serverAddress. It knows one app (client app
// id and signature key from its arguments), checks the signature of the requests signed with the
// signature key and answers the initialize and server-time requests from what it holds; any other
// path gets a 404 error body.
// Usage: dotnet run --project stubs/GameServer -- <port> <clientAppId> <signatureKey>
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

int port = args.Length > 0 ? int.Parse(args[0]) : 5300;
string appId = args.Length > 1 ? args[1] : "example-app";
string signatureKey = args.Length > 2 ? args[2] : "example-key";
string address = $"http://127.0.0.1:{port}";

var listener = new HttpListener();
listener.Prefixes.Add(address + "/");
listener.Start();
Console.WriteLine($"game server stand-in on {address} for app {appId}");

while (true)
{
    var context = await listener.GetContextAsync();
    var request = context.Request;
    var (status, body) = Answer(request);
    Console.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} -> {status}");
    var bytes = Encoding.UTF8.GetBytes(body);
    context.Response.StatusCode = status;
    context.Response.ContentType = "application/json";
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}

(int, string) Answer(HttpListenerRequest request)
{
    string path = request.Url.AbsolutePath;
    if (path == "/game/setting/v1")
    {
        if (request.Headers["client_app_id"] != appId)
            return Error(401, "BadUnauthorizedException", "bad clientAppId");
        // The initialize request signs app id, method, address and an empty body.
        string data = string.Join("&", Encode(appId), request.HttpMethod, Encode(address + path), "", "");
        if (request.Headers["signature"] != Hmac(signatureKey, data))
            return Error(401, "BadUnauthorizedException", "bad signature");
        return (200, JsonSerializer.Serialize(new
        {
            clientAppId = appId,
            deviceUniqueId = request.Headers["device_unique_id"],
            sdkVersion = request.Headers["sdk_version"],
            serverStatus = "0",
        }));
    }
    if (path == "/data/time/v1")
        return (200, JsonSerializer.Serialize(new { utcTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") }));
    return Error(404, "NotFoundException", "no such resource: " + path);
}

static (int, string) Error(int status, string code, string message) =>
    (status, JsonSerializer.Serialize(new { statusCode = status, errorCode = code, message }));

static string Encode(string value) => Uri.EscapeDataString(value);

static string Hmac(string key, string data)
{
    using var hmac = new HMACSHA256(Encoding.ASCII.GetBytes(key));
    return Convert.ToHexString(hmac.ComputeHash(Encoding.ASCII.GetBytes(data))).ToLowerInvariant();
}
