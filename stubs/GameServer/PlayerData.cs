// Game-server stand-in (see Server.cs): player data tables (the tables, their compressed columns
// and rows; insert, get, update, delete and the read and write transactions).
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GameServer;

public sealed partial class Server
{
    internal readonly Dictionary<string, List<JsonObject>> TableRows = new();

    private JsonArray Tables => Console["tables"].AsArray();

    private void MapPlayerData()
    {
        foreach (var table in Tables)
            TableRows[(string)table["tableName"]] = new List<JsonObject>();
        On("GET", "/data/gameinfo/improve/v1/tables", (call, _) => Ok(new JsonObject { ["tables"] = Tables.DeepClone() }));
        On("GET", "/data/gameinfo/v3.1/union/tables", (call, _) => Ok(new JsonObject { ["tables"] = Tables.DeepClone() }));
        On("POST", "/data/gameinfo/improve/v1.2", (call, _) => Insert(call.Player, (string)call.Json["tableName"], call.Json["params"]?.AsObject()));
        // The older game-data API reaches the same tables.
        On("POST", "/data/gameinfo/v3.5/union", (call, _) => Insert(call.Player, (string)call.Json["tableName"], call.Json["params"]?.AsObject()));
        On("PUT", "/data/gameinfo/v3.5/union", (call, _) => Update(call.Player, call.Json));
        On("DELETE", "/data/gameinfo/v3.3/union", (call, _) => Delete(call.Player, call.Json));
        On("GET", "/data/gameinfo/(improve/v1|v3.3/union|v3.4/union)/(?<table>[^/]+)(?<mine>/mine)?", (call, m) =>
        {
            if (!TableRows.TryGetValue(m.Groups["table"].Value, out var rows))
                return Error(404, "NotFoundException", "table not found");
            var q = call.Query;
            if (q["inDate"] == "" || q["ownerInDate"] == "")
                return Error(400, "BadParameterException", "inDate and ownerInDate can not be empty");
            IEnumerable<JsonObject> found = Select(call.Player, rows, q["inDate"], q["ownerInDate"] ?? (m.Groups["mine"].Success ? call.Player.InDate : null),
                q["where"] is string w ? JsonNode.Parse(w) as JsonObject : null);
            found = q["order"] == "ASC" ? found.OrderBy(r => (string)r["inDate"]) : found.OrderByDescending(r => (string)r["inDate"]);
            var page = found.Take(Int(q["limit"], 10)).ToList();
            return Ok(new JsonObject { ["rows"] = Rows(page), ["firstKey"] = page.Count == found.Count() ? null : Typed(page.Last()["inDate"].DeepClone()) });
        });
        On("PUT", "/data/gameinfo/improve/v1.1", (call, _) => Update(call.Player, call.Json));
        On("DELETE", "/data/gameinfo/improve/v1", (call, _) => Delete(call.Player, call.Json));
        On("POST", "/data/gameinfo/improve/v1/transactionRead", (call, _) =>
        {
            var replies = new JsonArray();
            foreach (var entry in call.Json.AsArray())
            {
                var item = entry["Get"];
                if (!TableRows.TryGetValue((string)item["table"], out var rows))
                    return Error(404, "NotFoundException", "table not found: " + item["table"]);
                var found = Select(call.Player, rows, (string)item["inDate"], (string)item["ownerInDate"], item["where"] as JsonObject).OrderByDescending(r => (string)r["inDate"]).Take(1).ToList();
                replies.Add(found.Count == 0 ? new JsonObject() : TypedRow(found[0]));
            }
            return Ok(new JsonObject { ["Responses"] = replies });
        });
        On("POST", "/data/gameinfo/improve/v1.2/transactionWrite", (call, _) =>
        {
            // All or nothing: the rows are written to a copy that replaces the tables only when
            // every step succeeded.
            var saved = TableRows.ToDictionary(p => p.Key, p => p.Value.Select(r => (JsonObject)r.DeepClone()).ToList());
            var results = new JsonArray();
            // Each entry is {Put: step}, {Update: [step]} or {Delete: step}.
            foreach (var entry in call.Json.AsArray().Select(e => e.AsObject().First()))
            {
                var step = (entry.Value is JsonArray one ? one[0] : entry.Value).DeepClone();
                step["tableName"] = (string)step["table"];
                var (status, reply) = entry.Key switch
                {
                    "Put" => Insert(call.Player, (string)step["table"], step["params"]?.AsObject()),
                    "Update" => Update(call.Player, step),
                    "Delete" => Delete(call.Player, step),
                    _ => Error(400, "BadParameterException", "bad action: " + entry.Key),
                };
                if (status >= 300)
                {
                    foreach (var p in saved)
                        TableRows[p.Key] = p.Value;
                    return (status, reply);
                }
                results.Add(JsonNode.Parse(string.IsNullOrEmpty(reply) ? "{}" : reply));
            }
            return Ok(new JsonObject { ["putItem"] = results });
        });
    }

    /// <summary>Rows matching the row inDate, the owner and a where of column EQ value.</summary>
    private static IEnumerable<JsonObject> Select(Account player, List<JsonObject> rows, string inDate, string ownerInDate, JsonObject where) =>
        rows.Where(r => (inDate == null || (string)r["inDate"] == inDate) && (ownerInDate == null || (string)r["owner_inDate"] == ownerInDate)
            && (where == null || where.All(c => JsonNode.DeepEquals(r[c.Key], c.Value is JsonObject o && o["operator"] != null ? o["value"] : c.Value))));

    private (int, string) Insert(Account player, string table, JsonObject values)
    {
        if (!TableRows.TryGetValue(table ?? "", out var rows))
            return Error(404, "NotFoundException", "table not found");
        if (values == null || values.Count == 0)
            return Error(400, "BadParameterException", "no values to insert");
        var row = (JsonObject)values.DeepClone();
        row["inDate"] = NewInDate();
        row["owner_inDate"] = player.InDate;
        row["updatedAt"] = row["inDate"].DeepClone();
        rows.Add(row);
        return Ok(new { inDate = (string)row["inDate"] });
    }

    private (int, string) Update(Account player, JsonNode body) => OwnRow(player, body, (rows, found) =>
    {
        foreach (var p in (body["params"] ?? body["param"]).AsObject())
            found[p.Key] = p.Value?.DeepClone();
        found["updatedAt"] = NewInDate();
    });

    private (int, string) Delete(Account player, JsonNode body) => OwnRow(player, body, (rows, found) => rows.Remove(found));

    /// <summary>Changes the newest row the body names (inDate and owner, or where) when the player owns it.</summary>
    private (int, string) OwnRow(Account player, JsonNode body, Action<List<JsonObject>, JsonObject> change)
    {
        if (!TableRows.TryGetValue((string)body["tableName"] ?? "", out var rows))
            return Error(404, "NotFoundException", "table not found");
        var found = Select(player, rows, (string)body["inDate"], (string)body["ownerInDate"], body["where"] as JsonObject).OrderByDescending(r => (string)r["inDate"]).FirstOrDefault();
        if (found == null)
            return Error(404, "NotFoundException", "row not found");
        if ((string)found["owner_inDate"] != player.InDate)
            return Error(403, "ForbiddenException", "not the owner of the row");
        change(rows, found);
        return NoContent();
    }
}
