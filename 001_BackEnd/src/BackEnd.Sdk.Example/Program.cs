// Example start of the game-backend SDK: initializes it as a game does at launch and prints the
// answer. Settings from the environment: BACKEND_SERVER (server address), BACKEND_CLIENT_APP_ID,
// BACKEND_SIGNATURE_KEY, BACKEND_NETWORK (UNITY_WEB_REQUEST or HTTP_CLIENT).
using BackEnd;
using UnityEngine;

var setting = new BackendCustomSetting
{
    clientAppID = Environment.GetEnvironmentVariable("BACKEND_CLIENT_APP_ID"),
    signatureKey = Environment.GetEnvironmentVariable("BACKEND_SIGNATURE_KEY"),
    serverAddress = Environment.GetEnvironmentVariable("BACKEND_SERVER") ?? string.Empty,
    networkType = Enum.TryParse(Environment.GetEnvironmentVariable("BACKEND_NETWORK"), out NetworkType type) ? type : NetworkType.UNITY_WEB_REQUEST,
    isSendLogReport = false,
};

BackendReturnObject result = null;
Backend.Initialize(setting, bro => result = bro);
if (!EngineLoop.RunUntil(() => result != null, 30))
{
    Console.Error.WriteLine("no answer from the backend");
    return 2;
}
Console.WriteLine($"Initialize: {result.GetStatusCode()} {result.GetErrorCode()} {result.GetMessage()}");
Console.WriteLine(result.GetReturnValue());
return result.IsSuccess() ? 0 : 1;
