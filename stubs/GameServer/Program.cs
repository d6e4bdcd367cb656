// Start of the game-server stand-in (see Server.cs for what it stands in for).
// Usage: dotnet run --project stubs/GameServer -- <port> <clientAppId> <signatureKey>
using GameServer;

var server = new Server(args.Length > 0 ? int.Parse(args[0]) : 5300, args.Length > 1 ? args[1] : "example-app", args.Length > 2 ? args[2] : "example-key")
{
    Log = Console.WriteLine,
};
Console.WriteLine($"game server stand-in on {server.Address}");
await server.Run();
