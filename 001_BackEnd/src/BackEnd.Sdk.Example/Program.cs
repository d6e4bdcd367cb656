// Example start of the game-backend SDK: initializes it as a game does at launch, signs a player
// up (or in), sets the nickname and asks the server time, printing each answer. Settings from the
// environment: BACKEND_SERVER (server address), BACKEND_CLIENT_APP_ID, BACKEND_SIGNATURE_KEY,
// BACKEND_NETWORK (UNITY_WEB_REQUEST or HTTP_CLIENT); arguments: player id, password, nickname.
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
string id = args.Length > 0 ? args[0] : "player-1", password = args.Length > 1 ? args[1] : "secret-1";
string nickname = args.Length > 2 ? args[2] : "knight";

BackendReturnObject result = null;
Backend.Initialize(setting, bro => result = bro);
if (!EngineLoop.RunUntil(() => result != null, 30))
{
    Console.Error.WriteLine("no answer from the backend");
    return 2;
}
Print("Initialize", result);
if (!result.IsSuccess())
    return 1;

var login = Backend.BMember.CustomSignUp(id, password);
if (!login.IsSuccess())
    login = Backend.BMember.CustomLogin(id, password);
Print("Login", login);
if (login.IsSuccess())
{
    Print("UpdateNickname", Backend.BMember.UpdateNickname(nickname));
    Console.WriteLine($"player {Backend.UID} ({Backend.PlayerInDate}) is now {Backend.PlayerNickName}");
}

BackendReturnObject time = null;
Backend.Utils.GetServerTime(bro => time = bro);
EngineLoop.RunUntil(() => time != null, 30);
Print("GetServerTime", time);
return login.IsSuccess() && time.IsSuccess() ? 0 : 1;

static void Print(string call, BackendReturnObject bro) =>
    Console.WriteLine($"{call}: {bro.GetStatusCode()} {bro.GetErrorCode()} {bro.GetMessage()} {bro.GetReturnValue()}".TrimEnd());
