using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests;

/// <summary>
/// Backend state is static, so these tests depend on the assembly-wide switch that turns off
/// parallel runs.
/// </summary>
public class InitializeTests
{
    // The SDK's saved-login store keeps the folder of the first Initialize of the process: a folder
    // of this run's own, so that no other run's saved guest id is read back.
    public InitializeTests() => Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));

    private static BackendCustomSetting Setting(string address, string key = "sig-key-1", NetworkType network = NetworkType.UNITY_WEB_REQUEST) => new BackendCustomSetting
    {
        networkType = network,
        clientAppID = "app-id-1",
        signatureKey = key,
        isSendLogReport = false,
        serverAddress = address,
    };

    /// <summary>
    /// This blocks until the callback runs or the loop limit passes, and fails if no result came.
    /// </summary>
    internal static BackendReturnObject Initialize(BackendCustomSetting setting)
    {
        BackendReturnObject result = null;
        Backend.Initialize(setting, bro => result = bro);
        Assert.True(EngineLoop.RunUntil(() => result != null, 20));
        return result;
    }

    private static string Hmac(string key, string data)
    {
        using var hmac = new HMACSHA256(Encoding.ASCII.GetBytes(key));
        return Convert.ToHexString(hmac.ComputeHash(Encoding.ASCII.GetBytes(data))).ToLowerInvariant();
    }

    /// <summary>
    /// Both network types must put the same signed request on the wire.
    /// </summary>
    [Theory]
    [InlineData(NetworkType.UNITY_WEB_REQUEST)]
    [InlineData(NetworkType.HTTP_CLIENT)]
    public void Initialize_sends_the_signed_request_and_reads_the_settings_back(NetworkType network)
    {
        using var server = new FakeGameServer();
        server.Reply("/game/setting/v1", 200, "{\"serverStatus\":\"0\",\"version\":\"1.2.0\"}");

        var result = Initialize(Setting(server.Address, network: network));

        Assert.True(result.IsSuccess(), result.ToString());
        Assert.True(Backend.IsInitialized);
        Assert.Equal("1.2.0", result.GetReturnValuetoJSON()["version"].ToString());

        var request = Assert.Single(server.Requests);
        Assert.Equal("GET", request.Method);
        Assert.Equal("app-id-1", request.Headers["client_app_id"]);
        Assert.Equal("sig-key-1", request.Headers["client_signature_key"]);
        Assert.False(string.IsNullOrEmpty(request.Headers["device_unique_id"]));
        Assert.False(string.IsNullOrEmpty(request.Headers["sdk_version"]));
        // The initialize request signs app id, method, address and an empty body with the
        // signature key.
        string url = Uri.EscapeDataString(server.Address + "/game/setting/v1");
        Assert.Equal(Hmac("sig-key-1", "app-id-1&GET&" + url + "&&"), request.Headers["signature"]);
    }

    [Fact]
    public void An_error_reply_is_read_into_status_code_and_message()
    {
        using var server = new FakeGameServer();
        server.Reply("/game/setting/v1", 400, "{\"statusCode\":400,\"errorCode\":\"BadParameterException\",\"message\":\"bad clientAppId\"}");

        var result = Initialize(Setting(server.Address));

        Assert.False(result.IsSuccess());
        // A refused initialize leaves the SDK uninitialized.
        Assert.False(Backend.IsInitialized);
        // The status code is returned as a string.
        Assert.Equal("400", result.GetStatusCode());
        Assert.Equal("BadParameterException", result.GetErrorCode());
        Assert.Equal("bad clientAppId", result.GetMessage());
    }

    [Fact]
    public void Settings_without_a_signature_key_fail_before_anything_is_sent()
    {
        using var server = new FakeGameServer();

        // An empty key is rejected on the client, and nothing reaches the server.
        var result = Initialize(Setting(server.Address, key: ""));

        Assert.Equal("ClientException", result.GetErrorCode());
        Assert.Equal("appSignatureKey is empty", result.GetMessage());
        Assert.Empty(server.Requests);
    }
}
