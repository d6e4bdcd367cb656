using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

namespace BackEnd.Tests;

/// <summary>
/// Runs the example's start twice (two players) against the game-server and real-time
/// stand-ins, and the session client's framing on split and partial frames.
/// </summary>
public class RealTimeTests
{
    private static readonly string Root = FindRoot();
    private static readonly string Configuration = Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(typeof(RealTimeTests).Assembly.Location)));

    private static string FindRoot()
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "All.slnx")))
            dir = Path.GetDirectoryName(dir);
        return dir;
    }

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private static Process Start(string project, string args, Dictionary<string, string> env = null, string folder = null)
    {
        string dll = Path.Combine(Root, project, "bin", Configuration, "net10.0", Path.GetFileName(project) + ".dll");
        var info = new ProcessStartInfo("dotnet", $"\"{dll}\" {args}") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = folder ?? Path.GetTempPath() };
        foreach (var (k, v) in env ?? new())
            info.Environment[k] = v;
        return Process.Start(info);
    }

    /// <summary>
    /// Runs the example for two players (or one) at once, each in a folder of its own (its saved
    /// login and chat block list), and gives each one's exit code and output.
    /// </summary>
    private static (int Code, string Output)[] RunPlayers(string job, int serverPort, int count = 2, int httpPort = 0)
    {
        httpPort = httpPort == 0 ? FreePort() : httpPort;
        using var gameServer = Start("stubs/GameServer", $"{httpPort} app-rt key-rt");
        try
        {
            gameServer.StandardOutput.ReadLine();
            var env = new Dictionary<string, string>
            {
                ["BACKEND_SERVER"] = $"http://127.0.0.1:{httpPort}", ["BACKEND_CLIENT_APP_ID"] = "app-rt", ["BACKEND_SIGNATURE_KEY"] = "key-rt",
                ["BACKEND_REALTIME"] = job, ["BACKEND_CHAT_SERVER"] = $"127.0.0.1:{serverPort}", ["BACKEND_MATCH_SERVER"] = $"127.0.0.1:{serverPort}",
                ["BACKEND_NOTIFICATION_SERVER"] = $"http://127.0.0.1:{serverPort}",
            };
            var players = new[] { ("arthur", "king"), ("merlin", "wizard") }.Take(count)
                .Select(p => Task.Run(() =>
                {
                    string folder = Directory.CreateTempSubdirectory("backend-rt-").FullName;
                    using var example = Start("001_BackEnd/src/BackEnd.Sdk.Example", $"{p.Item1} pw {p.Item2}", env, folder);
                    string output = example.StandardOutput.ReadToEnd() + example.StandardError.ReadToEnd();
                    example.WaitForExit();
                    Directory.Delete(folder, true);
                    return (example.ExitCode, output);
                })).ToArray();
            return Task.WhenAll(players).Result;
        }
        finally
        {
            gameServer.Kill();
        }
    }

    [Fact]
    public void Two_players_chat_whisper_filter_block_and_leave()
    {
        int httpPort = FreePort();
        using var server = new ChatServer.RealTimeServer($"http://127.0.0.1:{httpPort}");
        var results = RunPlayers("chat", server.Start(0), httpPort: httpPort);

        foreach (var (code, output) in results)
        {
            Assert.True(code == 0, output);
            // The other player's message under the account's nickname, with the server's filtered
            // word hidden, their whisper, and the block through the nickname lookup.
            Assert.Matches(@"OnChat: (king|wizard): hello from \1, \*\*\*\* it", output);
            Assert.Matches(@"OnWhisper: Success (king|wizard) -> (king|wizard): psst", output);
            Assert.Contains("Chat.BlockUser: ok", output);
            Assert.Contains("after blocking: False", output);
        }
    }

    [Fact]
    public void Two_players_are_matched_and_relay_game_data_in_the_room()
    {
        int httpPort = FreePort();
        using var server = new ChatServer.RealTimeServer($"http://127.0.0.1:{httpPort}");
        var results = RunPlayers("match", server.Start(0), httpPort: httpPort);

        foreach (var (code, output) in results)
        {
            Assert.True(code == 0, output);
            Assert.Contains("OnMatchInGameStart", output);
            // The other player's game data came through the room.
            string me = System.Text.RegularExpressions.Regex.Match(output, @"OnSessionJoinInServer: Success (\S+)").Groups[1].Value;
            Assert.Matches($@"OnMatchRelay: (?!{me}:)(king|wizard): move from \1", output);
        }
    }

    [Fact]
    public void A_player_receives_the_notification_the_server_sends()
    {
        int port = FreePort();
        using var node = Process.Start(new ProcessStartInfo("node", $"\"{Path.Combine(Root, "stubs/NotificationServer/server.js")}\" {port}") { RedirectStandardOutput = true });
        try
        {
            node.StandardOutput.ReadLine();
            // What the HTTP side posts when a message arrives, sent until the player is done: a
            // message sent before the player has signed in to the channel is not seen. The player
            // may take up to a minute to be authorized (a connect that hangs, then a reconnection).
            using var done = new CancellationTokenSource(TimeSpan.FromSeconds(120));
            var post = Task.Run(async () =>
            {
                using var http = new HttpClient();
                while (!done.IsCancellationRequested)
                {
                    await http.PostAsync($"http://127.0.0.1:{port}/emit", new StringContent("{\"event\":\"ReceivedMessage\"}"));
                    await Task.Delay(200);
                }
            });
            var (code, output) = RunPlayers("notification", port, 1).Single();
            done.Cancel();
            post.Wait();

            Assert.True(code == 0, output);
            Assert.Contains("OnAuthorize: True", output);
            Assert.Contains("OnReceivedMessage", output);
        }
        finally
        {
            node.Kill();
        }
    }

    [Fact]
    public void Chat_join_with_the_server_stopped_raises_the_connect_error()
    {
        int stopped = FreePort();
        var (code, output) = RunPlayers("chat", stopped, 1).Single();

        Assert.Equal(1, code);
        Assert.Contains("Detail: ConnectFailed, SocketError: ConnectionRefused", output);
    }

    [Fact]
    public void Framing_keeps_a_partial_frame_until_the_rest_arrives_and_refuses_a_bad_length()
    {
        var client = new ChatClient.TcpSessionClient(ServiceKinds.ChannelType2.Chat);
        var buffer = (StreamBuffers.ReceiveBuffer)typeof(ChatClient.TcpSessionClient).GetField("receiveBuffer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
        var extract = typeof(ChatClient.TcpSessionClient).GetMethod("TryExtractPackets", BindingFlags.NonPublic | BindingFlags.Instance);
        List<Messaging.PacketEnvelope> Extract(out bool ok)
        {
            var args = new object[] { null };
            ok = (bool)extract.Invoke(client, args);
            return (List<Messaging.PacketEnvelope>)args[0];
        }
        byte[] Frame(Messaging.PacketId id, uint value)
        {
            var body = new MessageSerialization.PacketBuffer();
            body.Write(id);
            body.Write(value);
            body.WriteLength();
            return body.AsSegment().ToArray();
        }

        // One whole frame and the first 6 bytes of the next arrive in one read.
        byte[] first = Frame(Messaging.PacketId.PingReply, 7), second = Frame(Messaging.PacketId.RelayInGame, 9);
        buffer.Append(first.Concat(second.Take(6)).ToArray(), 0, first.Length + 6);
        var packets = Extract(out bool ok);
        Assert.True(ok);
        var packet = Assert.Single(packets);
        Assert.Equal(Messaging.PacketId.PingReply, packet.Kind);
        Assert.Equal(7u, packet.Payload.ReadUInt32());
        Assert.Equal(6, buffer.DataCount());

        // The rest of the second frame completes it.
        buffer.Append(second, 6, second.Length - 6);
        packet = Assert.Single(Extract(out ok));
        Assert.Equal(Messaging.PacketId.RelayInGame, packet.Kind);
        Assert.Equal(9u, packet.Payload.ReadUInt32());
        Assert.Equal(0, buffer.DataCount());

        // A zero length breaks the stream.
        buffer.Append(new byte[] { 0, 0, 0, 0, 1 }, 0, 5);
        Assert.Empty(Extract(out ok));
        Assert.False(ok);
    }
}
