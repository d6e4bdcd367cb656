using BackEnd.Example;
using GameServer;
using Xunit;

namespace BackEnd.Tests;

/// <summary>
/// The game-server stand-in on a free port, and the example's start against it: the SDK
/// initialized and a fresh player signed up.
/// </summary>
public abstract class StandInTest : IDisposable
{
    protected const string AppId = "stand-in-app", Key = "stand-in-key";
    protected readonly Server Server = new(0, AppId, Key);
    protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "backend-standin-" + Guid.NewGuid().ToString("N"));
    protected readonly string Player = "player-" + Guid.NewGuid().ToString("N")[..8];

    protected StandInTest(NetworkType network = NetworkType.HTTP_CLIENT)
    {
        Server.Run();
        var login = GameHost.Start(Setting(Key, network), Player, "pw-1", DataFolder);
        Assert.True(login.IsSuccess(), login.ToString());
    }

    protected BackendCustomSetting Setting(string key, NetworkType network = NetworkType.HTTP_CLIENT) => new()
    {
        clientAppID = AppId, signatureKey = key, functionAuthKey = "fn-key", serverAddress = Server.Address, networkType = network, isSendLogReport = false,
    };

    /// <summary>Signs up a second player, runs the steps as that player and signs the first back in.</summary>
    protected string AsOtherPlayer(string id, Action steps = null)
    {
        Assert.True(Backend.BMember.CustomSignUp(id, "pw-2").IsSuccess() || Backend.BMember.CustomLogin(id, "pw-2").IsSuccess());
        string inDate = Backend.PlayerInDate;
        steps?.Invoke();
        Assert.True(Backend.BMember.CustomLogin(Player, "pw-1").IsSuccess());
        return inDate;
    }

    public virtual void Dispose()
    {
        Server.Dispose();
        Backend.ErrorHandler.IsBlocked = false;
        Backend.ErrorHandler.IsTooManyRequest = false;
        // The player-data engine keeps the table list it loaded; other tests' servers list theirs.
        typeof(Functions.PlayerTable).GetField("isV1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(Functions.PlayerTable.GetInstance, false);
    }
}
