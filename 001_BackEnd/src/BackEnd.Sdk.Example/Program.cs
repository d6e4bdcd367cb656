// Example start of the game-backend SDK: initializes it as a game does at launch, signs a player
// up (or in), then calls each HTTP service a game uses (Services.cs) and prints what comes back.
// Settings from the environment (GameHost.SettingFromEnvironment); arguments: player id, password,
// nickname. Real-time calls (chat, matching, notifications) go in a file of their own that
// implements Services.RealTime.
using BackEnd;
using BackEnd.Example;

string id = args.Length > 0 ? args[0] : "player-1", password = args.Length > 1 ? args[1] : "secret-1";
string nickname = args.Length > 2 ? args[2] : "knight";

var login = GameHost.Start(GameHost.SettingFromEnvironment(), id, password);
if (!login.IsSuccess())
    return 1;
int failed = Services.RunAll(nickname);
Console.WriteLine(failed == 0 ? "every service answered as expected" : $"{failed} service(s) did not answer as expected");
return failed == 0 ? 0 : 1;
