// Game-server stand-in (see Server.cs): initialize, accounts and sessions, player info and the
// utilities (server time, status, latest version, location properties).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer;

public sealed class Account
{
    public string Id, Password, InDate, Uid, Nickname, Email, CountryCode;
    public string LastLogin;
    /// <summary>Set on a character: the account it belongs to and its uuid.</summary>
    public Account Owner;
    public string Uuid;
}

public sealed partial class Server
{
    internal readonly ConcurrentDictionary<string, Account> Accounts = new();
    private readonly ConcurrentDictionary<string, (Account Account, string Secret)> sessions = new();
    private readonly ConcurrentDictionary<string, Account> refreshTokens = new();

    internal Account AccountByInDate(string inDate) => Accounts.Values.FirstOrDefault(a => a.InDate == inDate);

    private void MapAccounts()
    {
        On("GET", "/game/setting/v1", (call, _) => Ok(new { clientAppId = appId, serverStatus = "0", version = (string)Console["version"] }), false);
        On("GET", "/data/time/v1", (call, _) => Ok(new { utcTime = Now() }), false);
        On("GET", "/data/setting/project", (call, _) => Ok(new { serverStatus = ForcedStatus == 503 ? "2" : "0" }), false);
        On("GET", "/data/setting/version/(?<os>[^/]+)", (call, m) =>
            Console["latestVersion"]?[m.Groups["os"].Value] is JsonNode v ? Ok(v) : Error(404, "NotFoundException", "no version for " + m.Groups["os"].Value), false);
        On("POST", "/v2/signup", (call, _) => SignIn(call, true), false);
        On("POST", "/v2/signin", (call, _) => SignIn(call, false), false);
        On("POST", "/v2/signout", (call, _) =>
        {
            sessions.TryRemove((string)call.Json?["accessToken"] ?? "", out var _);
            refreshTokens.TryRemove((string)call.Json?["refreshToken"] ?? "", out var _);
            return NoContent();
        });
        On("POST", "/data/gamer/v3/nickname", (call, _) =>
        {
            string nickname = (string)call.Json?["nickname"];
            if (string.IsNullOrWhiteSpace(nickname) || nickname.Length > 20)
                return Error(400, "BadParameterException", "bad nickname");
            if (Accounts.Values.Any(a => a.Nickname == nickname && a != call.Player))
                return Error(409, "DuplicatedParameterException", "duplicated nickname");
            call.Player.Nickname = nickname;
            return NoContent();
        });
        On("GET", "/data/gamer/v2/check/(?<nickname>[^/]+)", (call, m) =>
            Accounts.Values.Any(a => a.Nickname == Uri.UnescapeDataString(m.Groups["nickname"].Value))
                ? Error(409, "DuplicatedParameterException", "duplicated nickname") : NoContent());
        On("GET", "/data/gamer/v3\\.[12]", (call, _) => Ok(new { row = Info(call.Player) }));
        On("GET", "/data/gamer/v3\\.[12]/(?<by>nickname|inDate)", (call, m) =>
        {
            string key = call.Query[m.Groups["by"].Value];
            var other = Accounts.Values.FirstOrDefault(a => m.Groups["by"].Value == "nickname" ? a.Nickname == key : a.InDate == key);
            return other == null ? Error(404, "NotFoundException", "gamer not found") : Ok(new { row = new { nickname = other.Nickname, inDate = other.InDate, lastLogin = other.LastLogin, guildName = (string)null } });
        });
        On("POST", "/data/gamer/v2.4/moreInfo", (call, _) =>
        {
            call.Player.Email = (string)call.Json?["emailForFindPassword"] ?? (string)call.Json?["email"];
            return NoContent();
        });
        On("GET", "/data/gamer/v2.1/country", (call, _) =>
            call.Player.CountryCode == null ? Error(404, "NotFoundException", "country not set") : Ok(new { country = new { S = call.Player.CountryCode } }));
        On("POST", "/data/gamer/v2.1/country", (call, _) =>
        {
            call.Player.CountryCode = (string)call.Json?["country_code"] ?? (string)call.Json?["countryCode"];
            return NoContent();
        });
    }

    private static object Info(Account a) => new
    {
        gamerId = a.Uid, countryCode = a.CountryCode, nickname = a.Nickname, inDate = a.InDate,
        emailForFindPassword = a.Email, subscriptionType = "customSignUp", federationId = (string)null,
    };

    /// <summary>Custom sign-up and sign-in, and the token sign-in that a refresh token buys.</summary>
    private (int, string) SignIn(Call call, bool signUp)
    {
        var json = call.Json;
        Account account;
        if ((string)json["type"] == "tokenLogin")
        {
            string refresh = (string)json["refresh_token"] ?? (string)json["refreshToken"] ?? "";
            if (!refreshTokens.TryRemove(refresh, out account))
                return Error(401, "BadUnauthorizedException", "bad refreshToken");
        }
        else
        {
            string id = (string)json["customGamerId"], password = (string)json["customGamerPassword"];
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(password))
                return Error(400, "BadParameterException", "customGamerId and customGamerPassword are needed");
            if (signUp)
            {
                account = new Account { Id = id, Password = password, InDate = NewInDate(), Uid = Guid.NewGuid().ToString("N")[..12] };
                if (!Accounts.TryAdd(id, account))
                    return Error(409, "DuplicatedParameterException", "duplicated customId");
            }
            else if (!Accounts.TryGetValue(id, out account) || account.Password != password)
                return Error(401, "BadUnauthorizedException", "bad customId or customPassword");
        }
        var (accessToken, refreshToken, encryptedSecretKey) = NewSession(account, (string)json["publicKey"]);
        return (signUp ? 201 : 200, System.Text.Json.JsonSerializer.Serialize(new
        {
            accessToken, refreshToken, gamerType = "gamer", encryptedSecretKey,
            gamerInDate = account.InDate, nickname = account.Nickname ?? "", uid = account.Uid,
        }));
    }

    /// <summary>A new session of the account: its tokens, and its secret encrypted with the client's public key.</summary>
    private (string AccessToken, string RefreshToken, string EncryptedSecretKey) NewSession(Account account, string publicKey)
    {
        account.LastLogin = Now();
        string secret = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24));
        string accessToken = Guid.NewGuid().ToString("N"), refreshToken = Guid.NewGuid().ToString("N");
        sessions[accessToken] = (account, secret);
        refreshTokens[refreshToken] = account;
        using var rsa = RSA.Create();
        rsa.ImportFromPem(publicKey);
        return (accessToken, refreshToken, Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(secret), RSAEncryptionPadding.OaepSHA1)));
    }
}
