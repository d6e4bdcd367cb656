// Stand-in for the game backend's real-time servers: chat, match making and the in-game relay,
// all on one TLS listener on loopback. It speaks the SDK's framing (a 4-byte length, then the
// packet id and its fields) and relays between the clients connected to it: channel joins and
// leaves, channel chat, whispers and global chat; match requests paired two by two into a room
// whose members get each other's relay data and chat. The certificate is self-signed, made at
// start for the host name the SDK checks, and put into the current user's trusted roots so the
// SDK's certificate check passes; it is taken out again when the server stops. It holds no
// accounts: each player takes the nickname of its account, asked of the game-server stand-in
// (stubs/GameServer) with the player's access token, and a join it can not name is refused. It
// tells the game server who joins and leaves each channel and what is said there (its recent chat).
// Usage: dotnet run --project stubs/ChatServer -- <port> <game server address>   (port 0 picks a
// free port; the first line printed gives it)
using System.Net;
using System.Net.Http.Json;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ChatServer;

public static class Program
{
    public static void Main(string[] args)
    {
        var server = new RealTimeServer(args.Length > 1 ? args[1] : "http://127.0.0.1:5300");
        int port = server.Start(args.Length > 0 ? int.Parse(args[0]) : 5301);
        Console.WriteLine($"real-time server stand-in on 127.0.0.1:{port}");
        using var stop = new ManualResetEventSlim();
        using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); });
        using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
        stop.Wait();
        server.Dispose();
    }
}

// The wire values; the SDK's enums (Messaging/WireEnums.cs) list the same names in the same order.
enum PacketId : byte { None, Join, JoinReply, LeaveReply, Ping, PingReply, Relay, RelayInGame }
enum MessageKind : byte { None, Request, Response, Ping, ChannelComm, SystemCtrl, MatchCtrl }
enum ChatCommand : byte
{
    None, ChannelJoinStep1, ResJoinChannel, NotifyJoinChannel, NotifyLeaveChannel, ReqLeaveChannel, ResLeaveChannel,
    NotifyOfflineInChannel, NtfReconnectSession, ReqChatInChannel, ResChatInChannel, ReqChatInSession, ResChatInSession,
    ReqChatGlobal, ResChatGlobal,
}
enum MatchCommand : byte
{
    None, MatchMaking_CreateRoom, MatchMaking_CreateRoom_Notification, MatchMaking_InviteUser, MatchMaking_InviteUser_Notification,
    MatchMaking_JoinUser_Notification, MatchMaking_LeaveUser, MatchMaking_LeaveUser_Notification, MatchMaking_KickUser,
    MatchMaking_KickUser_Notification, MatchMaking_DestroyRoom, MatchMaking_RequestUserList, MatchMaking_GetUserList,
    MatchMaking_GetUserInfo, MatchMaking_ChangeLocalMyInfo, MatchMaking_ReplyInvite, MatchMaking_ResponseInvite,
    MatchMaking_NotifyInvited, MatchMaking_RequestMatchMakingRoom, MatchInGame_SessionList, MatchInGame_Access,
    MatchInGame_Leave, MatchInGame_Online, MatchInGame_Offline, MatchInGame_ChangeSuperGamer, MatchInGame_Start,
    MatchInGame_Result, MatchInGame_SendResult, MatchInGame_TextChat, MatchInGame_Chat, MatchInGame_SendRelay,
    MatchInGame_Relay, ChatChat,
}

public sealed class RealTimeServer(string gameServer) : IDisposable
{
    internal const string HostName = "tls-host.example";
    const string SubjectPrefix = "real-time server stand-in";
    const ushort InvalidSession = 10, MatchInProgress = 10008, MatchCanceled = 10009, MatchAuthorizeFailed = 10010;

    readonly object gate = new();
    readonly HttpClient http = new() { BaseAddress = new Uri(gameServer) };
    readonly List<Session> sessions = new();
    readonly Dictionary<string, Channel> channels = new();
    readonly Dictionary<string, Session> waiting = new();
    readonly Dictionary<string, Room> rooms = new();
    TcpListener listener;
    X509Certificate2 certificate;
    uint lastId = 100;
    int port;

    public int Start(int port)
    {
        certificate = MakeCertificate();
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        this.port = ((IPEndPoint)listener.LocalEndpoint).Port;
        _ = AcceptLoop();
        return this.port;
    }

    public void Dispose()
    {
        listener?.Stop();
        lock (gate)
            foreach (var s in sessions.ToList())
                s.Client.Close();
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Remove(X509CertificateLoader.LoadCertificate(certificate.RawData));
    }

    static X509Certificate2 MakeCertificate()
    {
        // Each server's certificate has a subject of its own, so that several servers running at
        // once each find their own in the trusted roots; those of stopped servers run out in a day.
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest($"CN={SubjectPrefix} {Guid.NewGuid():N}", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName(HostName);
        request.CertificateExtensions.Add(names.Build());
        var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(1));
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        foreach (var old in store.Certificates.Where(c => c.Subject.StartsWith("CN=" + SubjectPrefix) && c.NotAfter < DateTime.Now))
            store.Remove(old);
        store.Add(X509CertificateLoader.LoadCertificate(made.RawData));
        return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
    }

    async Task AcceptLoop()
    {
        while (true)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Serve(client));
        }
    }

    void Serve(TcpClient client)
    {
        var session = new Session { Client = client };
        try
        {
            var tls = new SslStream(client.GetStream(), false);
            tls.AuthenticateAsServer(certificate, false, false);
            session.Stream = tls;
            var header = new byte[4];
            while (true)
            {
                tls.ReadExactly(header);
                var body = new byte[BitConverter.ToUInt32(header)];
                tls.ReadExactly(body);
                var reader = new Reader(body);
                lock (gate)
                    Handle(session, reader);
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException or ObjectDisposedException or System.Security.Authentication.AuthenticationException)
        {
        }
        finally
        {
            client.Close();
            lock (gate)
                Drop(session);
        }
    }

    void Handle(Session session, Reader reader)
    {
        switch ((PacketId)reader.Byte())
        {
            case PacketId.Join:
            {
                reader.UInt16(); reader.UInt16();
                session.AppId = reader.String();
                session.Token = reader.String();
                string nickname = Nickname(session);
                if (string.IsNullOrEmpty(nickname))
                {
                    Console.WriteLine("join refused: the game server names no player for the access token");
                    session.Client.Close();
                    break;
                }
                session.Id = ++lastId;
                session.Nickname = nickname;
                sessions.Add(session);
                Send(session, new Writer().Byte(PacketId.JoinReply).String(nickname).UInt32(session.Id).UInt32(0).UInt32(0).Int64(Now()));
                Console.WriteLine($"{nickname} joined as session {session.Id}");
                break;
            }
            case PacketId.Ping:
                Send(session, new Writer().Byte(PacketId.PingReply).UInt32(reader.UInt32()).Int64(Now()));
                break;
            case PacketId.Relay:
                reader.UInt32();
                var kind = (MessageKind)reader.Byte();
                if (kind == MessageKind.MatchCtrl)
                    HandleMatch(session, (MatchCommand)reader.Byte(), reader);
                else
                    HandleChat(session, (ChatCommand)reader.Byte(), reader);
                break;
        }
    }

    void HandleChat(Session session, ChatCommand command, Reader reader)
    {
        switch (command)
        {
            case ChatCommand.ChannelJoinStep1:
            {
                string group = reader.String(), inDate = reader.String();
                if (!channels.TryGetValue(group + "/" + inDate, out var channel))
                    channels[group + "/" + inDate] = channel = new Channel { Id = (uint)channels.Count + 1, InDate = inDate };
                channel.Members.Add(session);
                Tell(session, "join", channel);
                var list = Chat(ChatCommand.ResJoinChannel).UInt32(channel.Id).Int16((short)channel.Members.Count);
                foreach (var m in channel.Members)
                    list.String(m.Nickname).UInt32(m.Id);
                Relay(session, session, list);
                foreach (var m in channel.Members)
                    Relay(m, session, Chat(ChatCommand.NotifyJoinChannel).UInt32(channel.Id).String(session.Nickname).UInt32(session.Id));
                break;
            }
            case ChatCommand.ReqLeaveChannel:
            {
                var channel = channels.Values.FirstOrDefault(c => c.Id == reader.UInt32());
                if (channel != null && channel.Members.Contains(session))
                    Leave(channel, session);
                break;
            }
            case ChatCommand.ReqChatInChannel:
            {
                uint id = reader.UInt32();
                string message = reader.String();
                var channel = channels.Values.FirstOrDefault(c => c.Id == id && c.Members.Contains(session));
                if (channel == null)
                    break;
                // Told before it is relayed, so the recent chat holds it once the players see it.
                Tell(session, "chat", channel, message);
                foreach (var m in channel.Members)
                    Relay(m, session, Chat(ChatCommand.ResChatInChannel).UInt16(0).String("").UInt32(id).String(session.Nickname).String(message));
                break;
            }
            case ChatCommand.ReqChatInSession:
            {
                string to = reader.String(), message = reader.String();
                var target = sessions.FirstOrDefault(s => s.Nickname == to && channels.Values.Any(c => c.Members.Contains(s)));
                if (target == null)
                {
                    Relay(session, session, Chat(ChatCommand.ResChatInSession).UInt16(InvalidSession).String("no such nickname: " + to));
                    break;
                }
                foreach (var s in new[] { session, target }.Distinct())
                    Relay(s, session, Chat(ChatCommand.ResChatInSession).UInt16(0).String("").String(session.Nickname).String(to).String(message));
                break;
            }
            case ChatCommand.ReqChatGlobal:
            {
                string message = reader.String();
                foreach (var s in sessions.Where(s => channels.Values.Any(c => c.Members.Contains(s))))
                    Relay(s, session, Chat(ChatCommand.ResChatGlobal).UInt16(0).String("").String(session.Nickname).String(message));
                break;
            }
        }
    }

    void Leave(Channel channel, Session session)
    {
        foreach (var m in channel.Members)
            Relay(m, session, Chat(m == session ? ChatCommand.ResLeaveChannel : ChatCommand.NotifyLeaveChannel)
                .UInt32(channel.Id).String(session.Nickname).UInt32(session.Id));
        channel.Members.Remove(session);
        Tell(session, "leave", channel);
    }

    // The nickname of the player's account, from the game server's user info; null when it has none.
    string Nickname(Session session)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, "/data/gamer/v3.1");
        request.Headers.Add("client_app_id", session.AppId);
        request.Headers.Add("access_token", session.Token);
        try
        {
            using var response = http.Send(request);
            if (!response.IsSuccessStatusCode)
                return null;
            using var info = System.Text.Json.JsonDocument.Parse(response.Content.ReadAsStream());
            return info.RootElement.GetProperty("row").GetProperty("nickname").GetString();
        }
        catch (HttpRequestException e)
        {
            Console.WriteLine("game server not reached: " + e.Message);
            return null;
        }
    }

    // Tells the game server of a join, leave or chat in a channel.
    void Tell(Session session, string what, Channel channel, string message = null)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, "/chat/server/" + what)
        {
            Content = JsonContent.Create(new { inDate = channel.InDate, nickname = session.Nickname, message }),
        };
        request.Headers.Add("client_app_id", session.AppId);
        try
        {
            http.Send(request).Dispose();
        }
        catch (HttpRequestException e)
        {
            Console.WriteLine("game server not reached: " + e.Message);
        }
    }

    void HandleMatch(Session session, MatchCommand command, Reader reader)
    {
        switch (command)
        {
            case MatchCommand.MatchMaking_DestroyRoom:
                // What the SDK's CreateMatchRoom sends: the waiting room is the session itself.
                Relay(session, session, Match(MatchCommand.MatchMaking_CreateRoom_Notification).UInt16(0).String(""));
                break;
            case MatchCommand.MatchMaking_CreateRoom:
            {
                // The SDK's RequestMatchMaking: match card, match type and mode. Two requests for
                // the same card, type and mode are matched into one room.
                string card = reader.String();
                string key = card + "/" + reader.Byte() + "/" + reader.Byte();
                if (!waiting.Remove(key, out var other) || other == session || !sessions.Contains(other))
                {
                    waiting[key] = session;
                    Relay(session, session, Match(MatchCommand.MatchMaking_RequestMatchMakingRoom).UInt16(MatchInProgress).String("matchmaking in progress"));
                    break;
                }
                var room = new Room { Token = Guid.NewGuid().ToString("N"), Expected = 2 };
                rooms[room.Token] = room;
                foreach (var s in new[] { other, session })
                    Relay(s, session, Match(MatchCommand.MatchMaking_RequestMatchMakingRoom).UInt16(0).String("").String(card)
                        .String("127.0.0.1").UInt16((ushort)port).String(room.Token).Bool(false));
                break;
            }
            case MatchCommand.MatchMaking_LeaveUser:
                // The SDK's CancelMatchMaking.
                foreach (var key in waiting.Where(w => w.Value == session).Select(w => w.Key).ToList())
                    waiting.Remove(key);
                Relay(session, session, Match(MatchCommand.MatchMaking_RequestMatchMakingRoom).UInt16(MatchCanceled).String("matchmaking canceled"));
                break;
            case MatchCommand.MatchInGame_TextChat:
            {
                // The SDK's JoinGameRoom: the room token.
                if (!rooms.TryGetValue(reader.String(), out var room) || room.Members.Count >= room.Expected)
                {
                    Relay(session, session, Match(MatchCommand.MatchInGame_SessionList).UInt16(MatchAuthorizeFailed).String("no such room"));
                    break;
                }
                room.Members.Add(session);
                session.Room = room;
                var list = Match(MatchCommand.MatchInGame_SessionList).UInt16(0).String("")
                    .String("127.0.0.1").UInt16((ushort)port).String(room.Token).Bool(false).UInt16((ushort)room.Members.Count);
                foreach (var m in room.Members)
                    Record(list, room, m);
                Relay(session, session, list);
                foreach (var m in room.Members)
                    Relay(m, session, Record(Match(MatchCommand.MatchInGame_Access).UInt16(0).String(""), room, session));
                if (room.Members.Count == room.Expected)
                    foreach (var m in room.Members)
                        Relay(m, session, Match(MatchCommand.MatchInGame_Start));
                break;
            }
            case MatchCommand.MatchInGame_SendRelay:
            {
                int count = reader.Int32();
                byte[] data = reader.Bytes(count);
                foreach (var m in session.Room?.Members ?? new List<Session>())
                    Relay(m, session, Match(MatchCommand.MatchInGame_Relay).UInt16(0).String("").Int32(count).Raw(data));
                break;
            }
            case MatchCommand.MatchInGame_Chat:
            {
                byte mode = reader.Byte();
                string message = reader.String();
                foreach (var m in session.Room?.Members ?? new List<Session>())
                    Relay(m, session, Match(MatchCommand.ChatChat).UInt16(0).String("").Byte(mode).String(message));
                break;
            }
            case MatchCommand.MatchInGame_SendResult:
                foreach (var m in session.Room?.Members ?? new List<Session>())
                    Relay(m, session, Match(MatchCommand.MatchInGame_Result).UInt16(0).String(""));
                break;
        }
    }

    // A game record: session, nickname, super gamer (the first to enter), team and the counts.
    static Writer Record(Writer writer, Room room, Session s) =>
        writer.UInt32(s.Id).String(s.Nickname).Bool(room.Members[0] == s).Byte((byte)room.Members.IndexOf(s))
            .Int32(0).Int32(0).Int32(0).Int32(0).Int32(0).Int32(0).Int32(0);

    void Drop(Session session)
    {
        if (!sessions.Remove(session))
            return;
        Console.WriteLine($"{session.Nickname} (session {session.Id}) left");
        foreach (var channel in channels.Values.Where(c => c.Members.Contains(session)).ToList())
            Leave(channel, session);
        foreach (var key in waiting.Where(w => w.Value == session).Select(w => w.Key).ToList())
            waiting.Remove(key);
        if (session.Room != null)
        {
            foreach (var m in session.Room.Members.Where(m => m != session))
                Relay(m, session, Record(Match(MatchCommand.MatchInGame_Leave).UInt16(0).String(""), session.Room, session));
            session.Room.Members.Remove(session);
        }
    }

    static Writer Chat(ChatCommand command) => new Writer().Byte(MessageKind.Request).Byte(command);
    static Writer Match(MatchCommand command) => new Writer().Byte(MessageKind.MatchCtrl).Byte(command);
    static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    // Wraps a message in a numbered relay frame from one session to another.
    static void Relay(Session to, Session from, Writer message)
    {
        if (to.Stream == null)
            return;
        Send(to, new Writer().Byte(PacketId.RelayInGame).UInt32(to.SendSequence++).UInt32(from.Id).Raw(message.ToArray()));
    }

    static void Send(Session to, Writer body)
    {
        byte[] bytes = body.ToArray();
        try
        {
            lock (to)
            {
                to.Stream.Write(BitConverter.GetBytes(bytes.Length));
                to.Stream.Write(bytes);
            }
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException)
        {
            to.Client.Close();
        }
    }

    sealed class Session
    {
        public TcpClient Client;
        public SslStream Stream;
        public uint Id;
        public uint SendSequence;
        public string AppId, Token, Nickname;
        public Room Room;
    }

    sealed class Channel
    {
        public uint Id;
        public string InDate;
        public readonly List<Session> Members = new();
    }

    sealed class Room
    {
        public string Token;
        public int Expected;
        public readonly List<Session> Members = new();
    }

    sealed class Writer
    {
        readonly MemoryStream stream = new();
        public Writer Raw(byte[] bytes) { stream.Write(bytes); return this; }
        public Writer Byte(byte value) { stream.WriteByte(value); return this; }
        public Writer Byte(Enum value) => Byte(Convert.ToByte(value));
        public Writer Bool(bool value) => Byte((byte)(value ? 1 : 0));
        public Writer Int16(short value) => Raw(BitConverter.GetBytes(value));
        public Writer UInt16(ushort value) => Raw(BitConverter.GetBytes(value));
        public Writer Int32(int value) => Raw(BitConverter.GetBytes(value));
        public Writer UInt32(uint value) => Raw(BitConverter.GetBytes(value));
        public Writer Int64(long value) => Raw(BitConverter.GetBytes(value));
        public Writer String(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            return UInt16((ushort)bytes.Length).Raw(bytes);
        }
        public byte[] ToArray() => stream.ToArray();
    }

    sealed class Reader(byte[] body)
    {
        int position;
        public byte[] Bytes(int count) { var bytes = body.AsSpan(position, count).ToArray(); position += count; return bytes; }
        public byte Byte() => Bytes(1)[0];
        public ushort UInt16() => BitConverter.ToUInt16(Bytes(2));
        public int Int32() => BitConverter.ToInt32(Bytes(4));
        public uint UInt32() => BitConverter.ToUInt32(Bytes(4));
        public string String() => Encoding.UTF8.GetString(Bytes(UInt16()));
    }
}
