// Game-server stand-in (see Server.cs).
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    private void MapOperations()
    {
    }
}
