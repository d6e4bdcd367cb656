// Game-server stand-in (see Server.cs): guilds. A master creates one, players apply (joined at
// once when the guild takes everyone, else approved or rejected by the master), members leave or
// are expelled, give and use the guild's goods, and the master hands on the roles.
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    private sealed class Guild
    {
        public string InDate, Name, Master, CountryCode;
        public bool Immediate;
        public readonly List<string> ViceMasters = new(), Members = new(), Applicants = new();
        public readonly Dictionary<string, double> Goods = new();
        public readonly JsonObject Fields = new();
    }

    private readonly List<Guild> guilds = new();

    private Guild GuildOf(string player) => guilds.FirstOrDefault(g => g.Members.Contains(player));

    private JsonObject GuildRow(Guild g)
    {
        var row = new JsonObject
        {
            ["inDate"] = g.InDate, ["guildName"] = g.Name, ["masterInDate"] = g.Master, ["masterNickname"] = AccountByInDate(g.Master)?.Nickname ?? "",
            ["viceMasterList"] = new JsonArray(g.ViceMasters.Select(v => (JsonNode)v).ToArray()), ["memberCount"] = g.Members.Count,
            ["immediateRegistration"] = g.Immediate, ["countryCode"] = g.CountryCode,
        };
        foreach (var (key, value) in g.Fields)
            row[key] = value?.DeepClone();
        return row;
    }

    private void MapGuilds()
    {
        foreach (var path in new[] { "/data/social/property/guild", "/data/social/property/v1.1/guild" })
            On("POST", path, (call, _) =>
            {
                string name = (string)call.Json["guildName"];
                if (string.IsNullOrWhiteSpace(name) || name.Length > 16)
                    return Error(400, "BadParameterException", "guildName must be 1 to 16 characters");
                if (GuildOf(call.Player.InDate) != null)
                    return Error(409, "DuplicatedParameterException", "already in a guild");
                if (guilds.Any(g => g.Name == name))
                    return Error(409, "DuplicatedParameterException", "duplicated guildName");
                var guild = new Guild { InDate = NewInDate(), Name = name, Master = call.Player.InDate, Immediate = (bool?)call.Json["isOpenGuild"] ?? false, CountryCode = (string)call.Json["_countryCode"] };
                guild.Members.Add(call.Player.InDate);
                for (int i = 1; i <= ((int?)call.Json["goodsCount"] ?? 0); i++)
                    guild.Goods["goods" + i] = 0;
                foreach (var (key, value) in call.Json.AsObject().Where(p => p.Key is not ("guildName" or "goodsCount" or "isOpenGuild" or "_countryCode")))
                    guild.Fields[key] = value?.DeepClone();
                guilds.Add(guild);
                return Ok(new { inDate = guild.InDate });
            });
        const string guild = "/data/social/guild";
        On("GET", guild + "/v3(\\.5)?/guildInDate/(?<g>[^/]+)", (call, m) =>
            guilds.FirstOrDefault(g => g.InDate == m.Groups["g"].Value) is Guild g ? Ok(new JsonObject { ["guild"] = TypedRow(GuildRow(g)) }) : Error(404, "NotFoundException", "guild not found"));
        On("GET", guild + "/v3(\\.5)?/myGuild", (call, _) =>
            GuildOf(call.Player.InDate) is Guild g ? Ok(new JsonObject { ["guild"] = TypedRow(GuildRow(g)) }) : Error(404, "NotFoundException", "not in a guild"));
        On("GET", guild + "/v3\\.[15]", (call, _) =>
        {
            var all = guilds.OrderByDescending(g => g.InDate).SkipWhile(g => call.Query["firstKey"] != null && string.CompareOrdinal(g.InDate, call.Query["firstKey"]) >= 0).ToList();
            var page = all.Take(Int(call.Query["limit"], 10)).ToList();
            return Ok(new JsonObject { ["rows"] = Rows(page.Select(GuildRow)), ["firstKey"] = page.Count < all.Count ? Typed(page[^1].InDate) : null });
        });
        On("GET", "/data/social/(guild/v3|property/guild)/guildName/(?<name>[^/]+)", (call, m) =>
            guilds.FirstOrDefault(g => g.Name == Uri.UnescapeDataString(m.Groups["name"].Value)) is Guild g ? Ok(new { guildInDate = new { S = g.InDate } }) : Error(404, "NotFoundException", "guild not found"));
        On("POST", guild + "/v3\\.1/(?<g>[^/]+)", (call, m) =>
        {
            var g = guilds.FirstOrDefault(x => x.InDate == m.Groups["g"].Value);
            if (g == null)
                return Error(404, "NotFoundException", "guild not found");
            if (GuildOf(call.Player.InDate) != null || g.Applicants.Contains(call.Player.InDate))
                return Error(409, "DuplicatedParameterException", "already in a guild or applied");
            (g.Immediate ? g.Members : g.Applicants).Add(call.Player.InDate);
            return NoContent();
        });
        On("PUT", guild + "/v3\\.1/immediate", (call, _) => Master(call, g => { g.Immediate = (bool)call.Json["value"]; }));
        On("GET", guild + "/v3/applicant", (call, _) =>
            GuildOf(call.Player.InDate) is Guild g ? Ok(new JsonObject { ["rows"] = Rows(g.Applicants.Skip(Int(call.Query["offset"], 0)).Take(Int(call.Query["limit"], 10)).Select(Member)) })
                : Error(404, "NotFoundException", "not in a guild"));
        On("PUT", guild + "/v3/applicant/(?<p>[^/]+)", (call, m) => Master(call, g =>
        {
            string p = m.Groups["p"].Value;
            if (!g.Applicants.Remove(p) || GuildOf(p) != null)
                return false;
            g.Members.Add(p);
            return true;
        }));
        On("DELETE", guild + "/v3/applicant/(?<p>[^/]+)", (call, m) => Master(call, g => g.Applicants.Remove(m.Groups["p"].Value)));
        On("DELETE", guild + "/v3/member/(?<p>[^/]+)", (call, m) => Master(call, g => m.Groups["p"].Value != g.Master && g.Members.Remove(m.Groups["p"].Value)));
        On("PUT", guild + "/v3/master/(?<p>[^/]+)", (call, m) => Master(call, g =>
        {
            if (!g.Members.Contains(m.Groups["p"].Value))
                return false;
            g.Master = m.Groups["p"].Value;
            return true;
        }));
        On("PUT", guild + "/v3/viceMaster/(?<p>[^/]+)", (call, m) => Master(call, g =>
        {
            if (!g.Members.Contains(m.Groups["p"].Value) || g.ViceMasters.Contains(m.Groups["p"].Value))
                return false;
            g.ViceMasters.Add(m.Groups["p"].Value);
            return true;
        }));
        On("DELETE", guild + "/v3/viceMaster/(?<p>[^/]+)", (call, m) => Master(call, g => g.ViceMasters.Remove(m.Groups["p"].Value)));
        On("DELETE", guild + "/v3\\.3/member", (call, _) =>
        {
            var g = GuildOf(call.Player.InDate);
            if (g == null)
                return Error(404, "NotFoundException", "not in a guild");
            if (g.Master == call.Player.InDate && g.Members.Count > 1)
                return Error(403, "ForbiddenException", "the master leaves last");
            g.Members.Remove(call.Player.InDate);
            g.ViceMasters.Remove(call.Player.InDate);
            if (g.Members.Count == 0)
                guilds.Remove(g);
            return NoContent();
        });
        On("GET", guild + "/v3\\.3/(?<g>[^/]+)/member", (call, m) =>
            guilds.FirstOrDefault(x => x.InDate == m.Groups["g"].Value) is Guild g
                ? Ok(new JsonObject { ["rows"] = Rows(g.Members.Take(Int(call.Query["limit"], 10)).Select(Member)) }) : Error(404, "NotFoundException", "guild not found"));
        // Goods: given (donate) by any member, used by the master.
        On("POST", guild + "/(v3\\.1|v3\\.4|v4)/goods", (call, _) =>
        {
            var g = GuildOf(call.Player.InDate);
            string goods = (string)call.Json["goodsType"];
            double amount = double.Parse(call.Json["amount"].ToString(), System.Globalization.CultureInfo.InvariantCulture);
            if (g == null || !g.Goods.ContainsKey(goods))
                return Error(404, "NotFoundException", "no such guild goods");
            if (amount <= 0)
                return Error(400, "BadParameterException", "amount must be positive");
            if ((string)call.Json["type"] == "use")
            {
                if (g.Master != call.Player.InDate)
                    return Error(403, "ForbiddenException", "only the master uses goods");
                if (g.Goods[goods] < amount)
                    return Error(412, "PreconditionFailed", "not enough goods");
                amount = -amount;
            }
            g.Goods[goods] += amount;
            return NoContent();
        });
        On("GET", guild + "/v3\\.1/myGuildGoods", (call, _) => GuildOf(call.Player.InDate) is Guild g ? Ok(new JsonObject { ["goods"] = Goods(g) }) : Error(404, "NotFoundException", "not in a guild"));
        On("GET", guild + "/v3\\.1/guildGoods/(?<g>[^/]+)", (call, m) =>
            guilds.FirstOrDefault(x => x.InDate == m.Groups["g"].Value) is Guild g ? Ok(new JsonObject { ["goods"] = Goods(g) }) : Error(404, "NotFoundException", "guild not found"));
    }

    private static JsonObject Goods(Guild g) => TypedRow(new JsonObject(g.Goods.Select(p => KeyValuePair.Create(p.Key, (JsonNode)p.Value))));

    private JsonObject Member(string inDate) => new() { ["gamerInDate"] = inDate, ["nickname"] = AccountByInDate(inDate)?.Nickname ?? "" };

    /// <summary>Runs a change only the master of the caller's guild may make; false means no such target.</summary>
    private (int, string) Master(Call call, Func<Guild, bool> change)
    {
        var g = GuildOf(call.Player.InDate);
        if (g == null)
            return Error(404, "NotFoundException", "not in a guild");
        if (g.Master != call.Player.InDate)
            return Error(403, "ForbiddenException", "only the master may do this");
        return change(g) ? NoContent() : Error(404, "NotFoundException", "no such player for this guild");
    }

    private (int, string) Master(Call call, Action<Guild> change) => Master(call, g => { change(g); return true; });
}
