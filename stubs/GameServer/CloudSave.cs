// Game-server stand-in (see Server.cs): cloud save. Each player's JSON objects by collection name:
// upload, the list of names, download (through an address handed out for one download, served as
// the storage would) and delete.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GameServer;

public sealed partial class Server
{
    private readonly Dictionary<(string Player, string Name), JsonObject> cloudSaves = new();
    private readonly Dictionary<string, (string Player, string Name)> downloads = new();

    private void MapCloudSave()
    {
        const string folders = "/object-storage/folders";
        static (string, string) Key(Call call, Match m) => (call.Player.InDate, Uri.UnescapeDataString(m.Groups["name"].Value));

        On("POST", folders + "/(?<name>[^/]+)", (call, m) =>
        {
            if (call.Json?["contents"] is not JsonObject contents || contents.Count == 0)
                return Error(400, "BadParameterException", "contents must be an object with fields");
            cloudSaves[Key(call, m)] = (JsonObject)contents.DeepClone();
            return NoContent();
        });
        On("GET", folders, (call, _) => Ok(new JsonObject
        {
            ["result"] = new JsonArray(cloudSaves.Keys.Where(k => k.Player == call.Player.InDate).OrderBy(k => k.Name, StringComparer.Ordinal)
                .Select(k => (JsonNode)new JsonObject { ["name"] = k.Name }).ToArray()),
        }));
        On("GET", folders + "/(?<name>[^/]+)/presigned", (call, m) =>
        {
            if (!cloudSaves.ContainsKey(Key(call, m)))
                return Error(404, "NotFoundException", "no such collection");
            string token = Guid.NewGuid().ToString("N");
            downloads[token] = Key(call, m);
            return Ok(new { result = $"{Address}/cdn/cloud-save/{token}" });
        });
        On("GET", "/cdn/cloud-save/(?<token>[^/]+)", (call, m) =>
            downloads.Remove(m.Groups["token"].Value, out var key) && cloudSaves.TryGetValue(key, out var contents)
                ? Ok(contents) : Error(404, "NotFoundException", "no such download"), false);
        On("DELETE", folders + "/(?<name>[^/]+)", (call, m) =>
            cloudSaves.Remove(Key(call, m)) ? NoContent() : Error(404, "NotFoundException", "no such collection"));
    }
}
