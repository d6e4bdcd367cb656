// Game-server stand-in (see Server.cs): what the console publishes. Charts and probability
// tables (their lists, the file addresses and the files themselves, served as the CDN would;
// draws from a probability table), notices, events and the policy.
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    private readonly Random draw = new();

    private JsonArray Section(string name) => Console[name]?.AsArray() ?? new JsonArray();

    private void MapContent()
    {
        // Charts: list (all or one folder), file addresses for {chartId: fileId} and the files.
        On("GET", "/data/chart/v4/list", (call, _) => Ok(new JsonObject { ["rows"] = Rows(Section("charts")
            .Where(c => call.Query["folderId"] == null || (string)c["folderId"] == call.Query["folderId"])
            .Select(c => new JsonObject { ["chartId"] = (string)c["chartId"], ["chartName"] = (string)c["chartName"], ["chartExplain"] = (string)c["chartExplain"],
                ["selectedChartFileId"] = (string)c["selectedChartFileId"], ["createdDate"] = (string)c["createdDate"] })) }));
        On("GET", "/data/chart/v4/url", (call, _) => FileAddresses(call.Query["fileData"], "charts", "chartId", "selectedChartFileId", "chart"));
        On("GET", "/cdn/chart/(?<file>[^/]+)", (call, m) => CdnFile("charts", "selectedChartFileId", m.Groups["file"].Value), false);
        // Probability tables: the same, and draws of one or more items by their percent.
        On("GET", "/data/probability/storage/v1", (call, _) => Ok(new JsonObject { ["rows"] = Rows(Section("probabilities").Select(Header)) }));
        On("GET", "/data/probability/v2/list", (call, _) => Ok(new JsonObject { ["rows"] = Rows(Section("probabilities").Select(Header)) }));
        On("GET", "/data/probability/v2/url", (call, _) => FileAddresses(call.Query["fileData"], "probabilities", "probabilityId", "selectedProbabilityFileId", "probability"));
        On("GET", "/cdn/probability/(?<file>[^/]+)", (call, m) => CdnFile("probabilities", "selectedProbabilityFileId", m.Groups["file"].Value), false);
        On("GET", "/data/probability/storage/v1/(?<file>[^/]+)", (call, m) => Draw(m.Groups["file"].Value, 1, "element"));
        On("GET", "/data/probability/storage/v1/(?<count>\\d+)/(?<file>[^/]+)", (call, m) => Draw(m.Groups["file"].Value, int.Parse(m.Groups["count"].Value), "elements"));
        // Notices and events: newest first, a page of limit rows after offset (an inDate), or one.
        foreach (var (path, section) in new[] { ("notice/v2", "notices"), ("notice/branch/v1", "notices"), ("event/v2", "events"), ("event/branch/v1", "events") })
        {
            On("GET", $"/data/{path}", (call, _) =>
            {
                var rows = Section(section).Select(n => n.AsObject()).OrderByDescending(n => (string)n["inDate"])
                    .SkipWhile(n => call.Query["offset"] != null && string.CompareOrdinal((string)n["inDate"], call.Query["offset"]) >= 0).ToList();
                var page = rows.Take(Int(call.Query["limit"], 10)).ToList();
                return Ok(new JsonObject { ["rows"] = Rows(page), ["firstKey"] = page.Count < rows.Count ? Typed(page.Last()["inDate"].DeepClone()) : null });
            });
            On("GET", $"/data/{path}/(?<inDate>[^/]+)", (call, m) =>
                Section(section).FirstOrDefault(n => (string)n["inDate"] == m.Groups["inDate"].Value) is JsonObject one
                    ? Ok(new JsonObject { ["row"] = TypedRow(one) }) : Error(404, "NotFoundException", "no such " + section[..^1]));
        }
        On("GET", "/data/policy/v1.3", (call, _) => Ok(new JsonObject { ["policy"] = Console["policy"].DeepClone() }), false);
        On("GET", "/data/policy/branch/v1", (call, _) => Ok(Console["policyBranches"].DeepClone()), false);
    }

    private static JsonObject Header(JsonNode p) => new()
    {
        ["probabilityId"] = (string)p["probabilityId"], ["probabilityName"] = (string)p["probabilityName"], ["probabilityExplain"] = (string)p["probabilityExplain"],
        ["selectedProbabilityFileId"] = (string)p["selectedProbabilityFileId"], ["createdDate"] = (string)p["createdDate"],
    };

    /// <summary>For each {id: fileId} asked, the address the file is downloaded from.</summary>
    private (int, string) FileAddresses(string fileData, string section, string idKey, string fileKey, string kind)
    {
        var asked = JsonNode.Parse(fileData ?? "{}").AsObject();
        var reply = new JsonObject();
        foreach (var (id, file) in asked)
        {
            var item = Section(section).FirstOrDefault(c => (string)c[idKey] == id);
            if (item == null || item[fileKey].ToString() != file.ToString())
                return Error(404, "NotFoundException", $"no file {file} for {id}");
            reply[id] = $"{Address}/cdn/{kind}/{file}";
        }
        return Ok(reply);
    }

    private (int, string) CdnFile(string section, string fileKey, string file) =>
        Section(section).FirstOrDefault(c => c[fileKey].ToString() == file) is JsonNode item
            ? Ok(new JsonObject { ["rows"] = Rows(item["rows"].AsArray().Select(r => r.AsObject())) }) : Error(404, "NotFoundException", "no such file");

    /// <summary>Draws count rows of a probability table, each with the chance its percent gives.</summary>
    private (int, string) Draw(string file, int count, string key)
    {
        var table = Section("probabilities").FirstOrDefault(p => p["selectedProbabilityFileId"].ToString() == file || (string)p["probabilityId"] == file);
        if (table == null)
            return Error(404, "NotFoundException", "no such probability table");
        if (count < 1 || count > 100)
            return Error(400, "BadParameterException", "count must be 1 to 100");
        var rows = table["rows"].AsArray().Select(r => r.AsObject()).ToList();
        double total = rows.Sum(r => (double)r["percent"]);
        var drawn = new JsonArray();
        for (int i = 0; i < count; i++)
        {
            double at = draw.NextDouble() * total;
            var row = rows.First(r => (at -= (double)r["percent"]) < 0 || r == rows[^1]);
            drawn.Add(TypedRow(row));
        }
        return Ok(new JsonObject { [key] = count == 1 && key == "element" ? drawn[0].DeepClone() : drawn });
    }
}
