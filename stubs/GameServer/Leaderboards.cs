// Game-server stand-in (see Server.cs): groups and user leaderboards. A player joins one of the
// console's groups. Each leaderboard ranks the players by one column of a player-data table (the
// console's leaderboards name the table, column and order); a player enters with the row the
// update names, and the row is updated on the way.
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    /// <summary>Leaderboard uuid to player inDate to the row the player entered with.</summary>
    private readonly Dictionary<string, Dictionary<string, string>> entries = new();

    private readonly Dictionary<string, string> groupOf = new();

    private void MapLeaderboards()
    {
        const string group = "/data/gamer/property";
        On("GET", group + "/list", (call, _) => Ok(new JsonObject { ["rows"] = new JsonArray(Section("groups").Take(Int(call.Query["limit"], 10)).Select(g => g.DeepClone()).ToArray()) }));
        On("PUT", group + "/v1\\.1", (call, _) =>
        {
            var g = Section("groups").FirstOrDefault(x => (string)x["groupUuid"] == (string)call.Json["groupUuid"] && (string)x["groupName"] == (string)call.Json["groupName"]);
            if (g == null)
                return Error(404, "NotFoundException", "no such group");
            groupOf[call.Player.InDate] = (string)g["groupName"];
            return NoContent();
        });
        On("GET", group + "/user", (call, _) => groupOf.TryGetValue(call.Player.InDate, out var name)
            ? Ok(new JsonObject { ["row"] = Section("groups").First(g => (string)g["groupName"] == name).DeepClone() }) : Error(404, "NotFoundException", "not in a group"));
        On("GET", group + "/user/(?<name>[^/]+)", (call, m) =>
        {
            string name = Uri.UnescapeDataString(m.Groups["name"].Value);
            if (!Section("groups").Any(g => (string)g["groupName"] == name))
                return Error(404, "NotFoundException", "no such group");
            var members = groupOf.Where(p => p.Value == name).Select(p => p.Key).OrderBy(p => p)
                .SkipWhile(p => call.Query["LastEvaluatedKey"] != null && string.CompareOrdinal(p, call.Query["LastEvaluatedKey"]) <= 0).ToList();
            var page = members.Take(Int(call.Query["limit"], 10)).ToList();
            return Ok(new JsonObject
            {
                ["rows"] = new JsonArray(page.Select(p => (JsonNode)new JsonObject { ["gamerInDate"] = p, ["nickname"] = AccountByInDate(p)?.Nickname ?? "" }).ToArray()),
                ["LastEvaluatedKey"] = page.Count < members.Count ? page[^1] : null,
            });
        });

        const string board = "/data/property/leaderboard";
        On("GET", board, (call, _) => Ok(new JsonObject { ["rows"] = new JsonArray(Section("leaderboards")
            .Where(l => (string)l["rankType"] == (call.Query["rankType"] ?? "user")).Select(l => l.DeepClone()).ToArray()) }));
        On("POST", board + "/v1\\.1/(?<uuid>[^/]+)", (call, m) =>
        {
            var lb = Leaderboard(m.Groups["uuid"].Value);
            if (lb == null)
                return Error(404, "NotFoundException", "no such leaderboard");
            var body = call.Json["rankData"].DeepClone();
            if ((string)body["table"] != (string)lb["table"])
                return Error(400, "BadParameterException", "the leaderboard ranks table " + lb["table"]);
            body["tableName"] = (string)body["table"];
            body["ownerInDate"] = call.Player.InDate;
            var (status, reply) = Update(call.Player, body);
            if (status >= 300)
                return (status, reply);
            if (!entries.TryGetValue((string)lb["uuid"], out var players))
                entries[(string)lb["uuid"]] = players = new();
            players[call.Player.InDate] = (string)body["inDate"];
            return NoContent();
        });
        On("GET", board + "/(?<uuid>[^/]+)", (call, m) =>
        {
            var ranked = (string)Leaderboard(m.Groups["uuid"].Value)?["rankType"] == "guild" ? RankedGuilds(m.Groups["uuid"].Value) : Ranked(m.Groups["uuid"].Value);
            if (ranked == null)
                return Error(404, "NotFoundException", "no such leaderboard");
            var page = ranked.Skip(Int(call.Query["offset"], 0)).Take(Int(call.Query["limit"], 10));
            return (string)Leaderboard(m.Groups["uuid"].Value)["rankType"] == "guild"
                ? Ok(new JsonObject { ["rows"] = Rows(page), ["totalCount"] = Typed(ranked.Count) })
                : Ok(new JsonObject { ["rows"] = new JsonArray(page.ToArray<JsonNode>()), ["totalCount"] = ranked.Count });
        });
        // A guild member gives (or the master uses) goods, or the master sets a guild value,
        // and the guild leaderboard that ranks it is refreshed.
        On("POST", board + "/(?<uuid>[^/]+)", (call, m) =>
        {
            var lb = Leaderboard(m.Groups["uuid"].Value);
            var data = call.Json["rankData"];
            var g = GuildOf(call.Player.InDate);
            if (lb == null || (string)lb["rankType"] != "guild")
                return Error(404, "NotFoundException", "no such guild leaderboard");
            if (g == null)
                return Error(404, "NotFoundException", "not in a guild");
            foreach (var (key, value) in data["params"].AsObject())
            {
                double amount = double.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                if ((string)data["table"] == "meta")
                {
                    if (g.Master != call.Player.InDate)
                        return Error(403, "ForbiddenException", "only the master sets guild values");
                    g.Fields[key] = amount;
                }
                else if (!g.Goods.ContainsKey(key))
                    return Error(404, "NotFoundException", "no such guild goods");
                else if (amount < 0 && (g.Master != call.Player.InDate || g.Goods[key] < -amount))
                    return Error(403, "ForbiddenException", "only the master uses goods, and no more than the guild has");
                else
                    g.Goods[key] += amount;
            }
            return NoContent();
        });
        On("GET", board + "/(?<uuid>[^/]+)/gamer(/(?<who>[^/]+))?", (call, m) =>
        {
            var ranked = Ranked(m.Groups["uuid"].Value);
            if (ranked == null)
                return Error(404, "NotFoundException", "no such leaderboard");
            string who = m.Groups["who"].Success ? m.Groups["who"].Value : call.Player.InDate;
            int at = ranked.FindIndex(r => (string)r["gamerInDate"] == who), gap = Int(call.Query["gap"], 0);
            if (at < 0)
                return Error(404, "NotFoundException", "not on the leaderboard");
            // The player's place with gap places above and below it.
            var near = ranked.Skip(Math.Max(0, at - gap)).Take(Math.Min(gap, at) + 1 + gap).Select(r => r.DeepClone()).ToArray();
            return Ok(new JsonObject { ["rows"] = new JsonArray(near), ["totalCount"] = ranked.Count });
        });
    }

    /// <summary>The guilds by the goods or value the leaderboard's column names, best first.</summary>
    private List<JsonObject> RankedGuilds(string uuid)
    {
        var lb = Leaderboard(uuid);
        string column = (string)lb["column"];
        var scored = guilds.Select(g => (Guild: g, Score: g.Goods.TryGetValue(column, out double goods) ? goods : (double?)g.Fields[column])).Where(e => e.Score != null).ToList();
        scored = ((string)lb["order"] == "asc" ? scored.OrderBy(e => e.Score) : scored.OrderByDescending(e => e.Score)).ToList();
        return scored.Select((e, i) => new JsonObject
        {
            ["guildInDate"] = e.Guild.InDate, ["guildName"] = e.Guild.Name, ["score"] = e.Score.ToString(), ["index"] = i,
            ["rank"] = scored.FindIndex(x => x.Score == e.Score) + 1,
        }).ToList();
    }

    private JsonNode Leaderboard(string uuid) => Section("leaderboards").FirstOrDefault(l => (string)l["uuid"] == uuid);

    /// <summary>The entered players with their row's column as the score, best first, ranked (ties share a rank).</summary>
    private List<JsonObject> Ranked(string uuid)
    {
        var lb = Leaderboard(uuid);
        if (lb == null)
            return null;
        var rows = TableRows[(string)lb["table"]];
        var scored = entries.GetValueOrDefault(uuid, new()).Select(e => (Player: e.Key, Row: rows.FirstOrDefault(r => (string)r["inDate"] == e.Value)))
            .Where(e => e.Row?[(string)lb["column"]] != null).Select(e => (e.Player, e.Row, Score: (double)e.Row[(string)lb["column"]])).ToList();
        scored = ((string)lb["order"] == "asc" ? scored.OrderBy(e => e.Score) : scored.OrderByDescending(e => e.Score)).ToList();
        var ranked = new List<JsonObject>();
        for (int i = 0; i < scored.Count; i++)
        {
            var row = new JsonObject
            {
                ["gamerInDate"] = scored[i].Player, ["nickname"] = AccountByInDate(scored[i].Player)?.Nickname ?? "", ["score"] = scored[i].Score.ToString(),
                ["index"] = i, ["rank"] = i > 0 && scored[i].Score == scored[i - 1].Score ? ranked[i - 1]["rank"].DeepClone() : i + 1,
            };
            if (lb["extraDataColumn"] is JsonNode extra && scored[i].Row[(string)extra] is JsonNode value)
                row[(string)extra] = value.ToString();
            ranked.Add(row);
        }
        return ranked;
    }
}
