// Game-server stand-in (see Server.cs): what players do with each other. Random lookup pools,
// friends and friend requests, direct messages, and posts (player to player, with an item taken
// from the sender's player-data row; the console's posts to every player).
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    private readonly Dictionary<string, Dictionary<string, double>> randomPools = new();
    private readonly List<(string From, string To, string At)> friendRequests = new();
    private readonly List<(string A, string B, string At)> friendships = new();
    private readonly List<JsonObject> messages = new();
    private readonly List<JsonObject> userPosts = new();
    private readonly HashSet<(string Player, string Post)> adminPostsTaken = new();

    private void MapSocial()
    {
        const string pool = "/data/gamer/property/randomPool/v1";
        On("GET", pool, (call, _) => Ok(new JsonObject { ["rows"] = Rows(Section("randomPools").Select(p => p.AsObject())) }));
        On("POST", pool + "/(?<uuid>[^/]+)", (call, m) =>
        {
            if (!Section("randomPools").Any(p => (string)p["uuid"] == m.Groups["uuid"].Value && (string)p["randomType"] == (string)call.Json["type"]))
                return Error(404, "NotFoundException", "no such random pool");
            if (!randomPools.TryGetValue(m.Groups["uuid"].Value, out var scores))
                randomPools[m.Groups["uuid"].Value] = scores = new();
            scores[call.Player.InDate] = (double)call.Json["value"];
            return NoContent();
        });
        // Up to count other players whose score is within gap percent of the pivot, in random order.
        On("GET", pool + "/(?<uuid>[^/]+)", (call, m) =>
        {
            if (!randomPools.TryGetValue(m.Groups["uuid"].Value, out var scores))
                return Error(404, "NotFoundException", "no such random pool");
            double pivot = double.Parse(call.Query["pivot"]), gap = Math.Abs(pivot) * Int(call.Query["gap"], 0) / 100;
            var rows = scores.Where(s => s.Key != call.Player.InDate && Math.Abs(s.Value - pivot) <= gap).OrderBy(_ => draw.Next())
                .Take(Int(call.Query["count"], 10))
                .Select(s => new JsonObject { ["gamerInDate"] = s.Key, ["nickname"] = AccountByInDate(s.Key)?.Nickname, ["score"] = s.Value });
            return Ok(new JsonObject { ["rows"] = new JsonArray(rows.ToArray<JsonNode>()) });
        });
        On("DELETE", pool + "/(?<uuid>[^/]+)", (call, m) =>
            randomPools.TryGetValue(m.Groups["uuid"].Value, out var scores) && scores.Remove(call.Player.InDate) ? NoContent() : Error(404, "NotFoundException", "not in the pool"));

        // Friends.
        const string friend = "/data/social/friend";
        On("POST", friend + "/requestFriend/v1.2", (call, _) =>
        {
            string to = (string)call.Json["gamerInDate"];
            if (AccountByInDate(to) == null || to == call.Player.InDate)
                return Error(404, "NotFoundException", "gamer not found");
            if (friendRequests.Any(r => r.From == call.Player.InDate && r.To == to) || IsFriend(call.Player.InDate, to))
                return Error(409, "DuplicatedParameterException", "already requested");
            friendRequests.Add((call.Player.InDate, to, NewInDate()));
            return NoContent();
        });
        On("GET", friend + "/requestFriend/v1.2", (call, _) => FriendRows(call, friendRequests.Where(r => r.To == call.Player.InDate).Select(r => (r.From, r.At))));
        On("GET", friend + "/sendFriendRequest/v1.2", (call, _) => FriendRows(call, friendRequests.Where(r => r.From == call.Player.InDate).Select(r => (r.To, r.At))));
        On("GET", friend + "/v1.3", (call, _) => FriendRows(call, friendships.Where(f => f.A == call.Player.InDate || f.B == call.Player.InDate)
            .Select(f => (f.A == call.Player.InDate ? f.B : f.A, f.At))));
        On("POST", friend + "/v1.2", (call, _) =>
        {
            string from = (string)call.Json["gamerInDate"];
            if (friendRequests.RemoveAll(r => r.From == from && r.To == call.Player.InDate) == 0)
                return Error(404, "NotFoundException", "no friend request from " + from);
            friendships.Add((from, call.Player.InDate, NewInDate()));
            return NoContent();
        });
        On("DELETE", friend + "/requestFriend/v1.2/(?<inDate>[^/]+)", (call, m) =>
            friendRequests.RemoveAll(r => r.From == m.Groups["inDate"].Value && r.To == call.Player.InDate) > 0 ? NoContent() : Error(404, "NotFoundException", "no such friend request"));
        On("DELETE", friend + "/sendFriendRequest/v1.2/(?<inDate>[^/]+)", (call, m) =>
            friendRequests.RemoveAll(r => r.To == m.Groups["inDate"].Value && r.From == call.Player.InDate) > 0 ? NoContent() : Error(404, "NotFoundException", "no such friend request"));
        On("DELETE", friend + "/v1.2/(?<inDate>[^/]+)", (call, m) =>
            friendships.RemoveAll(f => (f.A, f.B) == (call.Player.InDate, m.Groups["inDate"].Value) || (f.B, f.A) == (call.Player.InDate, m.Groups["inDate"].Value)) > 0
                ? NoContent() : Error(404, "NotFoundException", "not a friend"));

        // Direct messages: each side sees its own copy until it deletes it.
        const string message = "/data/social/message";
        On("POST", message + "/v1.1", (call, _) =>
        {
            var to = AccountByInDate((string)call.Json["receiverInDate"]);
            string content = (string)call.Json["content"];
            if (to == null)
                return Error(404, "NotFoundException", "gamer not found");
            if (string.IsNullOrWhiteSpace(content) || content.Length > 100)
                return Error(400, "BadParameterException", "content must be 1 to 100 characters");
            messages.Add(new JsonObject
            {
                ["inDate"] = NewInDate(), ["sender"] = call.Player.InDate, ["senderNickname"] = call.Player.Nickname ?? "", ["receiver"] = to.InDate,
                ["receiverNickname"] = to.Nickname ?? "", ["content"] = content, ["isRead"] = false, ["isSenderDelete"] = false, ["isReceiverDelete"] = false,
            });
            return NoContent();
        });
        foreach (var (side, own, deleted) in new[] { ("receive", "receiver", "isReceiverDelete"), ("send", "sender", "isSenderDelete") })
        {
            JsonObject Mine(Call call, string inDate) => messages.FirstOrDefault(x => (string)x["inDate"] == inDate && (string)x[own] == call.Player.InDate && !(bool)x[deleted]);
            On("GET", $"{message}/{side}/v1.1", (call, _) => Ok(new JsonObject { ["rows"] = Rows(messages
                .Where(x => (string)x[own] == call.Player.InDate && !(bool)x[deleted]).OrderByDescending(x => (string)x["inDate"]).Take(Int(call.Query["limit"], 10))) }));
            On("GET", $"{message}/{side}/v1/(?<inDate>[^/]+)", (call, m) =>
            {
                var found = Mine(call, m.Groups["inDate"].Value);
                if (found == null)
                    return Error(404, "NotFoundException", "no such message");
                if (own == "receiver")
                    found["isRead"] = true;
                return Ok(new JsonObject { ["row"] = TypedRow(found) });
            });
            On("DELETE", $"{message}/{side}/v1/(?<inDate>[^/]+)", (call, m) =>
            {
                var found = Mine(call, m.Groups["inDate"].Value);
                if (found == null)
                    return Error(404, "NotFoundException", "no such message");
                found[deleted] = true;
                return NoContent();
            });
        }

        // Posts.
        On("POST", "/data/post/v3", (call, _) =>
        {
            var to = AccountByInDate((string)call.Json["receiverInDate"]);
            if (to == null)
                return Error(404, "NotFoundException", "gamer not found");
            string table = (string)call.Json["table"], column = (string)call.Json["column"], rowInDate = (string)call.Json["inDate"];
            var row = TableRows.GetValueOrDefault(table ?? "")?.FirstOrDefault(r => (string)r["inDate"] == rowInDate && (string)r["owner_inDate"] == call.Player.InDate);
            if (row?[column ?? ""] == null)
                return Error(404, "NotFoundException", "no item in the sender's row");
            userPosts.Add(new JsonObject
            {
                ["inDate"] = NewInDate(), ["title"] = (string)call.Json["title"], ["content"] = (string)call.Json["content"], ["sender"] = call.Player.InDate,
                ["senderInDate"] = call.Player.InDate, ["senderNickname"] = call.Player.Nickname ?? "", ["receiverInDate"] = to.InDate, ["receiverNickname"] = to.Nickname ?? "",
                ["sentDate"] = Now(), ["expirationDate"] = DateTime.UtcNow.AddDays(15).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                ["itemLocation"] = new JsonObject { ["table"] = table, ["column"] = column }, ["item"] = row[column].DeepClone(),
            });
            return NoContent();
        });
        On("DELETE", "/data/post/v3/(?<inDate>[^/]+)", (call, m) =>
            userPosts.RemoveAll(p => (string)p["inDate"] == m.Groups["inDate"].Value && (string)p["sender"] == call.Player.InDate) > 0 ? NoContent() : Error(404, "NotFoundException", "no such post"));
        On("GET", "/data/post/v4.1", (call, _) =>
        {
            int limit = Int(call.Query["limit"], 10);
            if (call.Query["postType"] == "user")
                return Ok(new JsonObject { ["postList"] = new JsonArray(userPosts.Where(p => (string)p["receiverInDate"] == call.Player.InDate).Take(limit).Select(p => p.DeepClone()).ToArray()) });
            return Ok(new JsonObject { ["postList"] = Rows(AdminPosts(call, call.Query["postType"]).Take(limit)) });
        });
        On("PUT", "/data/post/v4.2", (call, _) =>
        {
            string type = (string)call.Json["postType"], inDate = (string)call.Json["postInDate"];
            if (type == "user")
            {
                var taken = userPosts.Where(p => (string)p["receiverInDate"] == call.Player.InDate && (inDate == null || (string)p["inDate"] == inDate)).ToList();
                if (taken.Count == 0)
                    return Error(404, "NotFoundException", "no such post");
                userPosts.RemoveAll(taken.Contains);
                return Ok(new JsonObject { ["postItems"] = new JsonArray(taken.Select(p => Typed(p["item"].DeepClone())).ToArray()) });
            }
            var posts = AdminPosts(call, type).Where(p => inDate == null || (string)p["inDate"] == inDate).ToList();
            if (posts.Count == 0)
                return Error(404, "NotFoundException", "no post to receive");
            foreach (var p in posts)
                adminPostsTaken.Add((call.Player.InDate, (string)p["inDate"]));
            return Ok(new JsonObject { ["postItems"] = inDate == null
                ? new JsonArray(posts.Select(p => (JsonNode)Typed(p["items"].DeepClone())).ToArray())
                : Typed(posts[0]["items"].DeepClone()) });
        });
    }

    /// <summary>The console's posts of a type that this player has not received yet.</summary>
    private IEnumerable<JsonObject> AdminPosts(Call call, string type) => Section("posts").Select(p => p.AsObject())
        .Where(p => ((string)p["postType"] ?? "admin") == type && !adminPostsTaken.Contains((call.Player.InDate, (string)p["inDate"])));

    private bool IsFriend(string a, string b) => friendships.Any(f => (f.A, f.B) == (a, b) || (f.A, f.B) == (b, a));

    private (int, string) FriendRows(Call call, IEnumerable<(string InDate, string At)> who) => Ok(new JsonObject
    {
        ["rows"] = Rows(who.Skip(Int(call.Query["offset"], 0)).Take(Int(call.Query["limit"], 10)).Select(w => new JsonObject
        {
            ["inDate"] = w.InDate, ["nickname"] = AccountByInDate(w.InDate)?.Nickname ?? "", ["lastLogin"] = AccountByInDate(w.InDate)?.LastLogin, ["createdAt"] = w.At,
        })),
    });
}
