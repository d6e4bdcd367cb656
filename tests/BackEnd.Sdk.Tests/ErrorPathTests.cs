using System.Collections.Concurrent;
using BackEnd.Example;
using UnityEngine;
using Xunit;

namespace BackEnd.Tests;

/// <summary>
/// The SDK's error paths, against the stand-in: what it retries or blocks (the refresh of an expired
/// access token: FunctionsTests).
/// </summary>
public class ErrorPathTests : StandInTest
{
    private readonly ConcurrentQueue<string> requests = new();

    public ErrorPathTests() : base(NetworkType.UNITY_WEB_REQUEST) => Server.Log = line => requests.Enqueue(line);

    [Fact]
    public void A_bad_signature_reply_is_returned_as_is_without_a_token_refresh()
    {
        var init = GameHost.Wait<BackendReturnObject>(done => Backend.Initialize(Setting("wrong-key"), bro => done(bro)));
        Assert.Equal(("401", "bad signature"), (init.GetStatusCode(), init.GetMessage()));
        Assert.False(Backend.IsInitialized);

        Assert.True(GameHost.Wait<BackendReturnObject>(done => Backend.Initialize(Setting(Key), bro => done(bro))).IsSuccess());
        // A session key other than the one the server handed out signs the request wrongly.
        RequestUtilities.RequestHelper.SetSessionKey(Utils.Singleton<Encryption.AesCipher>.GetInstance.Encrypt("not-the-secret"));
        while (requests.TryDequeue(out _)) { }

        var result = Backend.BMember.UpdateNickname("mordred");

        Assert.Equal(("401", "bad signature"), (result.GetStatusCode(), result.GetMessage()));
        Assert.Equal(new[] { "POST /data/gamer/v3/nickname -> 401" }, requests);
    }

    [Fact]
    public void After_too_many_requests_the_next_answer_is_replaced_by_a_local_block()
    {
        Server.ForcedStatus = 429;
        Assert.Equal("429", Backend.BMember.GetUserInfo().GetStatusCode());
        Server.ForcedStatus = 0;

        var blocked = Backend.BMember.GetUserInfo();

        // The server answered, but the SDK keeps the block it set on the 429.
        Assert.True(blocked.IsTooManyRequestByLocalError(), blocked.ToString());
        Assert.Equal(new[] { "GET /data/gamer/v3.1 -> 429", "GET /data/gamer/v3.1 -> 200" }, requests);
    }

    [Fact]
    public void Maintenance_is_retried_then_reported_to_its_handler()
    {
        bool reported = false;
        Backend.ErrorHandler.OnMaintenanceError = () => reported = true;
        Server.ForcedStatus = 503;

        var result = Backend.BMember.GetUserInfo();
        EngineLoop.RunUntil(() => reported, 5);

        Assert.True(result.IsMaintenanceError());
        Assert.True(reported);
        Assert.Equal(Backend.ErrorHandler.RetryCount, requests.Count);
        Backend.ErrorHandler.OnMaintenanceError = null;
    }
}
