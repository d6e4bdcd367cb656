using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using BackEnd.Functions;
using UnityEngine;
using Xunit;

namespace BackEnd.Tests;

/// <summary>
/// Services called as a game calls them, after Initialize and a custom login against a listener
/// that hands out a session secret encrypted with the client's public key.
/// </summary>
public partial class FunctionsTests : IDisposable
{
    private const string AppId = "app-id-1";
    private const string SignatureKey = "sig-key-1";
    private readonly FakeGameServer server = new();
    /// <summary>
    /// Each login bumps this count. Login N hands out access-N, refresh-N and session-secret-N, so
    /// the secret in force shows which login signed a request.
    /// </summary>
    private int logins;
    private string SessionSecret => "session-secret-" + logins;

    public FunctionsTests()
    {
        // Each instance gets its own data folder, so a saved login from another test or run is not
        // read back.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));
        server.Reply("/game/setting/v1", 200, "{}");
        server.Reply("/v2/signin", request => (200, LoginReply(request.Body)));
        var init = InitializeTests.Initialize(new BackendCustomSetting
        {
            clientAppID = AppId, signatureKey = SignatureKey, isSendLogReport = false, serverAddress = server.Address,
        });
        Assert.True(init.IsSuccess(), init.ToString());
        var login = Backend.BMember.CustomLogin("knight", "pw-1");
        Assert.True(login.IsSuccess(), login.ToString());
        // The initialize and login requests are dropped, so each test sees only the requests it
        // caused.
        while (server.Requests.TryDequeue(out _)) { }
    }

    public void Dispose() => server.Dispose();

    private string LoginReply(string body)
    {
        logins++;
        using var rsa = RSA.Create();
        // The signin body carries the client's public key in PEM. The secret is encrypted with
        // OAEP-SHA1, so the client must decrypt with the same padding or the login fails.
        rsa.ImportFromPem(JsonNode.Parse(body)["publicKey"].GetValue<string>());
        var secret = rsa.Encrypt(Encoding.UTF8.GetBytes(SessionSecret), RSAEncryptionPadding.OaepSHA1);
        return JsonSerializer.Serialize(new
        {
            accessToken = "access-" + logins, refreshToken = "refresh-" + logins, encryptedSecretKey = Convert.ToBase64String(secret),
            gamerInDate = "2024-05-01T10:00:00.000Z", nickname = "", uid = "uid-1", gamerType = "gamer",
        });
    }

    /// <summary>The signature the server expects: date, app, package, hash, method, address, content.</summary>
    private string Signature(string key, FakeGameServer.Received request, string content)
    {
        static string E(string s) => Uri.EscapeDataString(s);
        // The fields are the client_date header, the app id, two empty fields, the method, the
        // escaped full address with its query, and the escaped content. An empty field still adds
        // its "&".
        var data = string.Join("&", E(request.Headers["client_date"]), E(AppId), "", "", request.Method, E(server.Address + request.Path), E(content));
        using var hmac = new HMACSHA256(Encoding.ASCII.GetBytes(key));
        // The header holds lowercase hex, so the case is normalised to compare with it.
        return Convert.ToHexString(hmac.ComputeHash(Encoding.ASCII.GetBytes(data))).ToLowerInvariant();
    }

    [Fact]
    public void UpdateNickname_sends_its_param_signed_with_the_session_secret()
    {
        server.Reply("/data/gamer/v3/nickname", 204, "");

        var result = Backend.BMember.UpdateNickname("lancelot");

        Assert.True(result.IsSuccess(), result.ToString());
        Assert.Equal("lancelot", Backend.PlayerNickName);
        var request = Assert.Single(server.Requests);
        Assert.Equal("POST", request.Method);
        Assert.Equal("/data/gamer/v3/nickname", request.Path);
        // The keys come out sorted, and duplication is sent as the string "false", not as a bool.
        Assert.Equal("{\"duplication\":\"false\",\"nickname\":\"lancelot\"}", request.Body);
        Assert.Equal("access-1", request.Headers["access_token"]);
        Assert.Equal(Signature(SessionSecret, request, request.Body), request.Headers["signature_v3"]);
    }

    [Fact]
    public void An_expired_access_token_is_refreshed_and_the_request_sent_again()
    {
        // Only the first token is refused. The retry passes only if the SDK logs in again and
        // resends with the new token.
        server.Reply("/data/gamer/v3/nickname", request => request.Headers["access_token"] == "access-1"
            ? (401, "{\"statusCode\":401,\"errorCode\":\"BadUnauthorizedException\",\"message\":\"bad accessToken\"}")
            : (204, ""));

        var result = Backend.BMember.UpdateNickname("percival");

        Assert.True(result.IsSuccess(), result.ToString());
        var requests = server.Requests.ToArray();
        Assert.Equal(new[] { "/data/gamer/v3/nickname", "/v2/signin", "/data/gamer/v3/nickname" }, requests.Select(r => r.Path));
        // The refresh goes to the signin path and carries the refresh token from the first login.
        Assert.Equal("refresh-1", JsonNode.Parse(requests[1].Body)["refresh_token"].GetValue<string>());
        Assert.Equal("access-2", requests[2].Headers["access_token"]);
        // The resent request is signed with the second login's secret, so a refresh replaces the
        // session secret as well as the token.
        Assert.Equal(Signature("session-secret-2", requests[2], requests[2].Body), requests[2].Headers["signature_v3"]);
    }

    [Fact]
    public void NoticeList_reads_the_rows_it_gets_back()
    {
        server.Reply("/data/notice/v2", 200, "{\"rows\":[{\"title\":{\"S\":\"Patch\"},\"content\":{\"S\":\"v2 is out\"},"
            + "\"postingDate\":{\"S\":\"2024-05-02T00:00:00Z\"},\"inDate\":{\"S\":\"2024-05-02\"},\"uuid\":{\"S\":\"n-1\"},"
            + "\"isPublic\":{\"S\":\"y\"},\"author\":{\"S\":\"gm\"}}]}");

        var result = (AnnouncementFunctions.BackendAnnouncementReturnObject)Backend.Notice.NoticeList(5);

        var notice = Assert.Single(result.GetReturnValueByAnnouncementList());
        Assert.Equal("Patch", notice.title);
        Assert.Equal("v2 is out", notice.contents);
        Assert.True(notice.isPublic);
        var request = Assert.Single(server.Requests);
        Assert.Equal("GET", request.Method);
        Assert.Equal("/data/notice/v2?limit=5", request.Path);
        // A GET sends no body but is signed as if its content were "{}".
        Assert.Equal(Signature(SessionSecret, request, "{}"), request.Headers["signature_v3"]);
    }

    [Fact]
    public void GetServerTime_answers_through_the_callback_signed_with_the_signature_key()
    {
        server.Reply("/data/time/v1", 200, "{\"utcTime\":\"2024-05-03T04:05:06.000Z\"}");
        BackendReturnObject result = null;

        Backend.Utils.GetServerTime(bro => result = bro);

        // The callback only comes while the engine loop is pumped, so the loop is run until the
        // result arrives or the limit of 20 passes.
        Assert.True(EngineLoop.RunUntil(() => result != null, 20));
        Assert.Equal("2024-05-03T04:05:06.000Z", ((UtilFunctions.GetServerTimeReturnObject)result).GetServerTimeByString());
        var request = Assert.Single(server.Requests);
        Assert.Equal("t", request.Headers["serverstatus"]);
        // Server time uses the older signature header and signs with the app's signature key, not
        // the session secret. Its content is empty.
        Assert.Equal(Signature(SignatureKey, request, ""), request.Headers["signature"]);
    }
}
