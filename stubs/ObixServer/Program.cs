// Stand-in oBIX server (see ObixStandIn.cs).
// Usage: dotnet run --project stubs/ObixServer -- POINTS.json USER PASSWORD [URL]
using ObixServer;

if (args.Length < 3)
{
    Console.Error.WriteLine("usage: ObixServer POINTS.json USER PASSWORD [URL]");
    return 2;
}
ObixStandIn.Build(args[0], args[1], args[2], args.Length > 3 ? args[3] : "http://127.0.0.1:5290").Run();
return 0;
