// Game-server stand-in (see Server.cs): inquiries to the operator, server functions (the
// console's functions, run here on the body they are given), the game log, push tokens and the
// player's location (served the way the CDN hands it over: in response headers).
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    private readonly List<JsonObject> inquiries = new();
    internal readonly List<JsonObject> GameLogs = new();
    internal readonly Dictionary<string, JsonObject> PushTokens = new();

    private void MapOperations()
    {
        On("GET", "/operation/authorization", (call, _) => Ok(new { authorize = Hmac(signatureKey, call.Player.InDate)[..16] }));
        On("GET", "/data/question/v1.2", (call, _) => Ok(new JsonObject { ["form"] = Console["inquiryForm"].ToJsonString() }));
        On("POST", "/data/question/v1.2/(?<player>[^/]+)", (call, m) =>
        {
            string title = (string)call.Json["title"], content = (string)call.Json["content"];
            if (m.Groups["player"].Value != call.Player.InDate)
                return Error(403, "ForbiddenException", "not your inquiry list");
            if (string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(content))
                return Error(400, "BadParameterException", "title and content are needed");
            inquiries.Add(new JsonObject
            {
                ["inDate"] = NewInDate(), ["owner"] = call.Player.InDate, ["nickname"] = call.Player.Nickname ?? "", ["type"] = (string)call.Json["type"],
                ["title"] = title, ["content"] = content, ["flag"] = "waiting",
            });
            return NoContent();
        });
        On("GET", "/data/question/v1.1/list/(?<player>[^/]+)", (call, m) => Ok(new JsonObject
        {
            ["rows"] = new JsonArray(inquiries.Where(q => (string)q["owner"] == call.Player.InDate && m.Groups["player"].Value == call.Player.InDate)
                .Where(q => call.Query["firstKey"] == null || string.CompareOrdinal((string)q["inDate"], call.Query["firstKey"]) < 0)
                .OrderByDescending(q => (string)q["inDate"]).Select(q => q.DeepClone()).ToArray()),
        }));
        On("GET", "/data/question/v1.1/list/(?<player>[^/]+)/(?<inDate>[^/]+)", (call, m) =>
            inquiries.FirstOrDefault(q => (string)q["owner"] == call.Player.InDate && (string)q["inDate"] == m.Groups["inDate"].Value) is JsonObject one
                ? Ok(new JsonObject { ["rows"] = new JsonArray(one.DeepClone()) }) : Error(404, "NotFoundException", "no such inquiry"));

        On("GET", "/backend-function/base/v1/functions", (call, _) => Ok(new JsonObject { ["function"] = Console["functions"].DeepClone() }));
        On("POST", "/backend-function/base/v1", (call, _) =>
        {
            string name = (string)call.Json["functionName"];
            var body = call.Json["functionBody"]?["body"] as JsonObject ?? new JsonObject();
            if (!Section("functions").Any(f => (string)f == name))
                return Error(404, "NotFoundException", "no such function: " + name);
            return name switch
            {
                // Adds the numbers it is given.
                "sum" => Ok(new JsonObject { ["result"] = body.Select(p => p.Value).OfType<JsonValue>().Sum(v => v.TryGetValue(out double d) ? d : 0) }),
                // Greets the calling player by nickname.
                _ => Ok(new JsonObject { ["result"] = $"hello, {call.Player.Nickname ?? call.Player.InDate}" }),
            };
        });

        On("POST", "/data/gameLog/v2/(?<type>[^/]+)/(?<days>\\d+)", (call, m) =>
        {
            if (call.Json is not JsonObject fields || fields.Count == 0)
                return Error(400, "BadParameterException", "a log needs fields");
            GameLogs.Add(new JsonObject
            {
                ["logType"] = m.Groups["type"].Value, ["gamerInDate"] = call.Player.InDate, ["inDate"] = NewInDate(),
                ["expiresAt"] = DateTime.UtcNow.AddDays(int.Parse(m.Groups["days"].Value)).ToString("o"), ["fields"] = fields.DeepClone(),
            });
            return NoContent();
        });

        On("POST", "/data/push/v1.3", (call, _) =>
        {
            if (string.IsNullOrEmpty((string)call.Json["deviceToken"]))
                return Error(400, "BadParameterException", "deviceToken is needed");
            PushTokens[call.Player.InDate] = new JsonObject { ["deviceToken"] = (string)call.Json["deviceToken"], ["os"] = (string)call.Json["os"], ["night"] = false };
            return NoContent();
        });
        On("DELETE", "/data/push/gamer/v1", (call, _) => PushTokens.Remove(call.Player.InDate) ? NoContent() : Error(404, "NotFoundException", "no push token"));
        On("POST", "/data/push/night/v1", (call, _) =>
        {
            if (!PushTokens.TryGetValue(call.Player.InDate, out var token))
                return Error(404, "NotFoundException", "no push token");
            token["night"] = call.Json["agreement"]?.DeepClone();
            return NoContent();
        });
        // The location: an address to ask, whose answer carries it in CDN viewer headers.
        On("GET", "/game/setting/location/v1", (call, _) => Ok(new { url = Address + "/cdn/location" }), false);
        On("GET", "/cdn/location", (call, _) =>
        {
            var location = Console["location"];
            responseHeaders["cloudfront-viewer-city"] = (string)location["city"];
            responseHeaders["cloudfront-viewer-country-name"] = (string)location["country"];
            responseHeaders["cloudfront-viewer-country-region-name"] = (string)location["region"];
            return NoContent();
        }, false);
    }
}
