using BackEnd;
using UnityEngine;

namespace BackEnd.Example;

/// <summary>
/// The host's part of a game at launch: the SDK's settings, Backend.Initialize run on the frame
/// loop, and a player signed in.
/// </summary>
public static class GameHost
{
    /// <summary>The player Start signed in.</summary>
    public static string PlayerId { get; private set; }
    public static string PlayerPassword { get; private set; }

    /// <summary>
    /// Settings from the environment: BACKEND_SERVER (server address), BACKEND_CLIENT_APP_ID,
    /// BACKEND_SIGNATURE_KEY, BACKEND_FUNCTION_KEY, BACKEND_NETWORK (UNITY_WEB_REQUEST or
    /// HTTP_CLIENT), BACKEND_MATCH_SERVER (match-making server, host:port),
    /// BACKEND_NOTIFICATION_SERVER (notification server address).
    /// </summary>
    public static BackendCustomSetting SettingFromEnvironment() => new BackendCustomSetting
    {
        clientAppID = Environment.GetEnvironmentVariable("BACKEND_CLIENT_APP_ID"),
        signatureKey = Environment.GetEnvironmentVariable("BACKEND_SIGNATURE_KEY"),
        functionAuthKey = Environment.GetEnvironmentVariable("BACKEND_FUNCTION_KEY"),
        serverAddress = Environment.GetEnvironmentVariable("BACKEND_SERVER") ?? string.Empty,
        matchServerAddress = Environment.GetEnvironmentVariable("BACKEND_MATCH_SERVER") ?? string.Empty,
        notificationServerAddress = Environment.GetEnvironmentVariable("BACKEND_NOTIFICATION_SERVER") ?? string.Empty,
        networkType = Enum.TryParse(Environment.GetEnvironmentVariable("BACKEND_NETWORK"), out NetworkType type) ? type : NetworkType.UNITY_WEB_REQUEST,
        isSendLogReport = false,
    };

    /// <summary>Initializes the SDK (its saved login, backend.dat, in the folder the host names) and signs the player up, or in when the id is taken.</summary>
    public static BackendReturnObject Start(BackendCustomSetting setting, string id, string password, string dataFolder = null)
    {
        Application.persistentDataPath = dataFolder ?? Path.Combine(Environment.CurrentDirectory, "player-data");
        var init = Wait<BackendReturnObject>(done => Backend.Initialize(setting, bro => done(bro)));
        Print("Initialize", init);
        (PlayerId, PlayerPassword) = (id, password);
        if (!init.IsSuccess())
            return init;
        var login = Backend.BMember.CustomSignUp(id, password);
        if (!login.IsSuccess())
            login = Backend.BMember.CustomLogin(id, password);
        Print("Login", login);
        return login;
    }

    /// <summary>Runs the frame loop until an asynchronous call has answered.</summary>
    public static T Wait<T>(Action<Action<T>> call) where T : class
    {
        T result = null;
        call(r => result = r);
        if (!EngineLoop.RunUntil(() => result != null, 30))
            throw new TimeoutException("no answer from the backend");
        return result;
    }

    public static void Print(string call, BackendReturnObject bro) =>
        Console.WriteLine($"{call}: {bro.GetStatusCode()} {bro.GetErrorCode()} {bro.GetMessage()} {bro.GetReturnValue()}".TrimEnd());

    public static void Print(string call, object value) => Console.WriteLine($"{call}: {value}");
}
