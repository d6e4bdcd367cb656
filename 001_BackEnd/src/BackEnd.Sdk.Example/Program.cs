// Example start of the game-backend SDK: initializes it as a game does at launch, signs a player
// up (or in), then calls each HTTP service a game uses (Services.cs) and prints what comes back.
// Settings from the environment (GameHost.SettingFromEnvironment); BACKEND_REALTIME runs one
// player's side of a chat, match or notification session instead (RealTime.cs); arguments:
// player id, password, nickname.
using BackEnd;
using BackEnd.Example;

string id = args.Length > 0 ? args[0] : "player-1", password = args.Length > 1 ? args[1] : "secret-1";
string nickname = args.Length > 2 ? args[2] : "knight";

var login = GameHost.Start(GameHost.SettingFromEnvironment(), id, password);
if (!login.IsSuccess())
    return 1;
if (Environment.GetEnvironmentVariable("BACKEND_REALTIME") is string job)
{
    GameHost.Print("UpdateNickname", Backend.BMember.UpdateNickname(nickname));
    return RealTime.Run(job);
}
int failed = Services.RunAll(nickname);
Console.WriteLine(failed == 0 ? "every service answered as expected" : $"{failed} service(s) did not answer as expected");
return failed == 0 ? 0 : 1;
