// Game-server stand-in (see Server.cs): the chat service's HTTP side. The word filter (its version
// and words from the console), whether chat is on, the channels of a group (the console's, with the
// players in each), a channel's recent chat and the check of a report (another player, by nickname,
// and details). The chat server (stubs/ChatServer) tells it who joins and leaves a channel and what
// is said there.
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    private readonly Dictionary<string, HashSet<string>> channelMembers = new();
    private readonly List<JsonObject> chatLog = new();

    private void MapChat()
    {
        var chat = Console["chat"];
        HashSet<string> Members(string channel) => channelMembers.TryGetValue(channel, out var m) ? m : channelMembers[channel] = new();

        On("GET", "/chat/v1/filterVersion", (call, _) => Ok(new JsonObject { ["LastModified"] = (string)chat["filterVersion"] }));
        On("GET", "/chat/v1/filterList", (call, _) => Ok(new JsonObject { ["invalidString"] = chat["filterWords"].DeepClone() }));
        On("GET", "/chat/v1", (call, _) => Ok(new JsonObject
        {
            ["chatUse"] = (bool)chat["use"], ["channelCount"] = Section("chatChannels").Count,
            ["userCount"] = channelMembers.Values.SelectMany(m => m).Distinct().Count(),
        }));
        On("GET", "/chat/v3/channel/(?<group>[^/]+)", (call, m) =>
        {
            var rows = Section("chatChannels").Where(c => (string)c["groupName"] == Uri.UnescapeDataString(m.Groups["group"].Value)).Select(c => (JsonNode)new JsonObject
            {
                ["inDate"] = (string)c["inDate"], ["alias"] = (string)c["alias"], ["groupName"] = (string)c["groupName"],
                ["joinedUserCount"] = Members((string)c["inDate"]).Count, ["maxUserCount"] = (int)c["maxUserCount"],
            }).ToArray();
            return rows.Length == 0 ? Error(404, "NotFoundException", "no such group") : Ok(new JsonObject { ["rows"] = new JsonArray(rows) });
        });
        // The last messages of a channel (at most 20), oldest first; the channel is known by its inDate.
        On("GET", "/chat/v1\\.2/recentChat/(?<type>\\d+)/(?<channel>[^/]+)", (call, m) =>
        {
            string channel = Uri.UnescapeDataString(m.Groups["channel"].Value);
            if (!Section("chatChannels").Any(c => (string)c["inDate"] == channel))
                return Error(404, "NotFoundException", "no such channel");
            var said = chatLog.Where(c => (string)c["channel"] == channel).ToList();
            return Ok(new JsonObject { ["rows"] = new JsonArray(said.Skip(said.Count - Math.Clamp(Int(call.Query["limit"], 20), 1, 20))
                .Select(c => (JsonNode)new JsonObject { ["nickname"] = (string)c["nickname"], ["message"] = (string)c["message"], ["inDate"] = (string)c["inDate"] }).ToArray()) });
        });
        On("POST", "/chat/v1\\.1/report", (call, _) =>
        {
            string nickname = (string)call.Json["reportedUserNickname"], details = (string)call.Json["details"];
            if (string.IsNullOrWhiteSpace(details))
                return Error(400, "BadParameterException", "details are needed");
            if (!Accounts.Values.Any(a => a.Nickname == nickname) || nickname == call.Player.Nickname)
                return Error(404, "NotFoundException", "no other player named " + nickname);
            return NoContent();
        });
        // What the chat server tells: {"inDate" (the channel), "nickname", "message"} of a join, leave or chat.
        On("POST", "/chat/server/(?<event>join|leave|chat)", (call, m) =>
        {
            string channel = (string)call.Json["inDate"], nickname = (string)call.Json["nickname"];
            string what = m.Groups["event"].Value;
            if (what == "join")
                Members(channel).Add(nickname);
            else if (what == "leave")
                Members(channel).Remove(nickname);
            else
                chatLog.Add(new JsonObject { ["channel"] = channel, ["nickname"] = nickname, ["message"] = (string)call.Json["message"], ["inDate"] = NewInDate() });
            return NoContent();
        }, false);
    }
}
