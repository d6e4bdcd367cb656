// Game-server stand-in (see Server.cs): the characters of an account. A signed-in player creates,
// lists and deletes characters; selecting one opens a session of the character, whose tokens and
// secret the answer carries as a sign-in does, and the calls signed with it are the character's.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GameServer;

public sealed partial class Server
{
    private readonly List<Account> characters = new();

    private void MapCharacters()
    {
        // The account whose characters a call sees: that of the selected character, or the player's own.
        static Account Owner(Call call) => call.Player.Owner ?? call.Player;
        Account Find(Call call, Match m) => characters.FirstOrDefault(c => c.Owner == Owner(call)
            && c.Uuid == m.Groups["uuid"].Value && c.InDate == Uri.UnescapeDataString(m.Groups["inDate"].Value));
        static JsonObject Row(Account c) => new() { ["uuid"] = c.Uuid, ["inDate"] = c.InDate, ["nickname"] = c.Nickname };

        On("POST", "/v2/character", (call, _) =>
        {
            string nickname = (string)call.Json?["nickname"];
            if (string.IsNullOrWhiteSpace(nickname) || nickname.Length > 20)
                return Error(400, "BadParameterException", "bad nickname");
            if (Accounts.Values.Concat(characters).Any(a => a.Nickname == nickname))
                return Error(409, "DuplicatedParameterException", "duplicated nickname");
            var character = new Account { Owner = Owner(call), Uuid = Guid.NewGuid().ToString("N"), InDate = NewInDate(), Uid = Guid.NewGuid().ToString("N")[..12], Nickname = nickname };
            characters.Add(character);
            return (201, Row(character).ToJsonString());
        });
        On("GET", "/v2/character", (call, _) => Ok(new JsonObject
        {
            ["rows"] = new JsonArray(characters.Where(c => c.Owner == Owner(call)).Select(c => (JsonNode)Row(c)).ToArray()),
        }));
        On("POST", "/v2/character/(?<uuid>[^/]+)/(?<inDate>[^/]+)", (call, m) =>
        {
            var character = Find(call, m);
            if (character == null)
                return Error(404, "NotFoundException", "no such character");
            var (accessToken, refreshToken, encryptedSecretKey) = NewSession(character, (string)call.Json["publicKey"]);
            var reply = Row(character);
            reply["accessToken"] = accessToken;
            reply["refreshToken"] = refreshToken;
            reply["encryptedSecretKey"] = encryptedSecretKey;
            reply["uid"] = character.Uid;
            return Ok(new JsonObject { ["character"] = reply });
        });
        On("DELETE", "/v2/character/(?<uuid>[^/]+)/(?<inDate>[^/]+)", (call, m) =>
        {
            var character = Find(call, m);
            if (character == null)
                return Error(404, "NotFoundException", "no such character");
            characters.Remove(character);
            foreach (var token in sessions.Where(s => s.Value.Account == character).Select(s => s.Key).ToList())
                sessions.TryRemove(token, out _);
            return NoContent();
        });
    }
}
