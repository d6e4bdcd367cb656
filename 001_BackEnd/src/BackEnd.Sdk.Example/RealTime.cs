// The example's real-time part: one player's side of a chat, match or notification session. Run
// two examples at once (two players) against the stand-ins; each prints what it receives.
// BACKEND_REALTIME names the job (chat, match or notification); BACKEND_CHAT_SERVER gives the
// chat server as host:port (the match-making and notification servers are settings, see
// Program.cs).
using BackEnd;
using BackEnd.Example;
using System.Text;
using BackEnd.Tcp;
using UnityEngine;

static class RealTime
{
    const int Timeout = 20;
    // The socket.io client now and then opens the connection but never sends its handshake; its
    // connect times out after 20 s and the SDK's reconnection (1 s to 5 s back-off) tries again.
    // The wait for authorization outlasts two such attempts.
    const int AuthorizeTimeout = 60;

    public static int Run(string job)
    {
        switch (job)
        {
            case "chat":
                return Chat();
            case "match":
                return Match();
            case "notification":
                return Notification();
            default:
                Console.Error.WriteLine("unknown real-time job: " + job);
                return 2;
        }
    }

    // Loads the word filter, takes the first channel of the group "world", joins it, waits for a
    // second player, chats (with a word the filter hides), whispers, reads the recent chat,
    // reports and blocks the other player, chats again and leaves. The chat's HTTP calls are
    // checked as Services' steps are.
    static int Chat()
    {
        string[] server = (Environment.GetEnvironmentVariable("BACKEND_CHAT_SERVER") ?? "127.0.0.1:5301").Split(':');
        var chat = Backend.Chat;
        SessionInfo me = null, other = null;
        bool left = false, otherDone = false, whispered = false, heardOther = false;
        ErrorInfo failure = null;
        chat.OnJoinChannel = args =>
        {
            Console.WriteLine($"OnJoinChannel: {args.ErrInfo.Category} {args.Session.NickName}");
            if (args.ErrInfo.Category != ErrorCode.Success)
                failure = args.ErrInfo;
            else if (args.Session.IsRemote)
                other = args.Session;
            else
                me = args.Session;
        };
        chat.OnSessionListInChannel = args =>
        {
            Console.WriteLine($"OnSessionListInChannel: {string.Join(", ", args.SessionList.Select(s => s.NickName))}");
            other ??= args.SessionList.FirstOrDefault(s => s.IsRemote);
        };
        chat.OnChat = args =>
        {
            Console.WriteLine($"OnChat: {args.From.NickName}: {args.Message}");
            heardOther |= args.From.IsRemote;
        };
        chat.OnWhisper = args =>
        {
            Console.WriteLine($"OnWhisper: {args.ErrInfo.Category} {args.From.NickName} -> {args.To.NickName}: {args.Message}");
            whispered |= args.From.IsRemote;
        };
        chat.OnGlobalChat = args =>
        {
            Console.WriteLine($"OnGlobalChat: {args.From.NickName}: {args.Message}");
            otherDone |= args.From.IsRemote;
        };
        chat.OnLeaveChannel = args =>
        {
            Console.WriteLine($"OnLeaveChannel: {args.ErrInfo.Category} {args.Session.NickName}");
            left |= !args.Session.IsRemote;
            if (args.ErrInfo.Category != ErrorCode.Success)
                failure = args.ErrInfo;
        };
        chat.OnException = e => Console.WriteLine("OnException: " + e.Message);

        bool? filterLoaded = null;
        chat.SetFilterUse(true, loaded => filterLoaded = loaded);
        Pump(() => filterLoaded != null);
        Services.Check("SetFilterUse (the server's word list)", filterLoaded == true);
        Services.Expect("Chat.GetChatStatus", chat.GetChatStatus());
        var channels = Services.Expect("Chat.GetGroupChannelList", chat.GetGroupChannelList("world")).GetJsonRows();
        Services.Expect("Chat.GetGroupChannelList (no such group)", chat.GetGroupChannelList("nowhere"), false);
        string channel = channels[0]["inDate"].ToString();

        if (!chat.JoinChannel(ChannelType.Public, server[0], ushort.Parse(server[1]), "world", channel, out var error))
        {
            Console.WriteLine($"JoinChannel: {error}");
            return 1;
        }
        if (!Pump(() => (me != null && other != null) || failure != null) || failure != null)
        {
            Console.WriteLine($"chat failed: {(object)failure ?? "no second player"}");
            return 1;
        }

        chat.ChatToChannel(ChannelType.Public, $"hello from {me.NickName}, darn it");
        Pump(() => heardOther);
        chat.Whisper(other.NickName, $"psst {other.NickName}");
        Pump(() => whispered);
        // The other player whispered after hearing our chat: both chats are in the channel's log.
        var recent = Services.Expect("Chat.GetRecentChat", chat.GetRecentChat(ChannelType.Public, channel, 10)).GetJsonRows();
        Services.Check("recent chat, filtered", recent.Count >= 2 && !recent.ToJson().Contains("darn"));
        Services.Expect("Chat.GetRecentChat (no such channel)", chat.GetRecentChat(ChannelType.Public, "2000-01-01T00:00:00.000Z"), false);
        Services.Expect("Chat.ReportUser", chat.ReportUser(other.NickName, "abuse", "swore in the channel"));
        Services.Expect("Chat.ReportUser (no such player)", chat.ReportUser("nobody-" + me.NickName, "swore"), false);

        // From now on the other player's chat and whispers are dropped before they reach OnChat.
        Services.Check("Chat.BlockUser", Block(other.NickName) == true);
        Services.Check("Chat.BlockUser (no such player)", Block("nobody-" + me.NickName) == false);
        heardOther = false;
        chat.ChatToChannel(ChannelType.Public, $"can you read {me.NickName}?");
        chat.ChatToGlobal("done");
        Pump(() => otherDone);
        Console.WriteLine($"heard {other.NickName} after blocking: {heardOther}");

        chat.LeaveChannel(ChannelType.Public);
        Pump(() => left);
        // The block list is kept in backend.dat: unblocked, the next run starts without it.
        chat.UnblockUser(other.NickName);
        return left && !heardOther && Services.failed == 0 ? 0 : 1;
    }

    // Blocks a player by nickname; the answer comes once the server has looked the name up.
    static bool? Block(string nickname)
    {
        bool? blocked = null;
        Backend.Chat.BlockUser(nickname, ok => blocked = ok);
        Pump(() => blocked != null);
        return blocked;
    }

    // Joins the match-making server, asks for a one-on-one match, joins the in-game room it gets,
    // sends game data to the other player once the game starts and leaves both servers.
    static int Match()
    {
        var match = Backend.Match;
        bool joined = false, roomMade = false, inGame = false, started = false, echoed = false, leftGame = false, leftServer = false;
        string me = null, relayed = null;
        MatchInGameRoomInfo room = null;
        object failure = null;
        match.OnJoinMatchMakingServer = args =>
        {
            Console.WriteLine($"OnJoinMatchMakingServer: {args.ErrInfo.Category} {args.Session.NickName}");
            joined = args.ErrInfo.Category == ErrorCode.Success;
            failure ??= joined ? null : args.ErrInfo;
        };
        match.OnMatchMakingRoomCreate = args =>
        {
            Console.WriteLine($"OnMatchMakingRoomCreate: {args.ErrInfo} {args.Reason}");
            roomMade = true;
        };
        match.OnMatchMakingResponse = args =>
        {
            Console.WriteLine($"OnMatchMakingResponse: {args.ErrInfo} {args.Reason} {args.RoomInfo}");
            if (args.ErrInfo == ErrorCode.Success)
                room = args.RoomInfo;
            else if (args.ErrInfo != ErrorCode.Match_InProgress)
                failure = args.ErrInfo;
        };
        match.OnSessionJoinInServer = args =>
        {
            Console.WriteLine($"OnSessionJoinInServer: {args.ErrInfo.Category} {args.Session.NickName}");
            inGame = args.ErrInfo.Category == ErrorCode.Success;
            me = args.Session.NickName;
            failure ??= inGame ? null : args.ErrInfo;
        };
        match.OnSessionListInServer = args =>
            Console.WriteLine($"OnSessionListInServer: {args.ErrInfo} {string.Join(", ", (args.GameRecords ?? new()).Select(r => r.m_nickname))}");
        match.OnMatchInGameAccess = args => Console.WriteLine($"OnMatchInGameAccess: {args.ErrInfo} {args.GameRecord?.m_nickname}");
        match.OnMatchInGameStart = () =>
        {
            Console.WriteLine("OnMatchInGameStart");
            started = true;
        };
        match.OnMatchRelay = args =>
        {
            string data = Encoding.UTF8.GetString(args.BinaryUserData);
            Console.WriteLine($"OnMatchRelay: {args.From.NickName}: {data}");
            if (args.From.IsRemote)
                relayed = data;
            else
                echoed = true;
        };
        match.OnLeaveInGameServer = args =>
        {
            Console.WriteLine($"OnLeaveInGameServer: {args.ErrInfo} {args.GameRecord?.m_nickname}");
            leftGame |= args.GameRecord?.m_nickname == me;
        };
        match.OnLeaveMatchMakingServer = args =>
        {
            Console.WriteLine($"OnLeaveMatchMakingServer: {args.ErrInfo.Category}");
            leftServer = true;
        };
        match.OnException = e => Console.WriteLine("OnException: " + e.Message);

        if (!match.JoinMatchMakingServer(out var error))
        {
            Console.WriteLine($"JoinMatchMakingServer: {error}");
            return 1;
        }
        Pump(() => joined || failure != null);
        if (joined)
        {
            match.CreateMatchRoom();
            Pump(() => roomMade);
            match.RequestMatchMaking(BackEnd.Tcp.MatchType.Random, MatchModeType.OneOnOne, "match-card-1");
            Pump(() => room != null || failure != null);
        }
        if (room == null)
        {
            Console.WriteLine($"match failed: {failure ?? "no second player"}");
            return 1;
        }

        if (!match.JoinGameServer(room.m_inGameServerEndPoint.m_address, room.m_inGameServerEndPoint.m_port, false, out error))
        {
            Console.WriteLine($"JoinGameServer: {error}");
            return 1;
        }
        Pump(() => inGame || failure != null);
        match.JoinGameRoom(room.m_inGameRoomToken);
        Pump(() => started);
        match.SendDataToInGameRoom(Encoding.UTF8.GetBytes($"move from {me}"));
        // The room relays to everyone, the sender too: once our own data is back, it has left.
        Pump(() => relayed != null && echoed);

        match.LeaveGameServer();
        Pump(() => leftGame);
        match.LeaveMatchMakingServer();
        Pump(() => leftServer);
        return relayed != null && leftGame && leftServer ? 0 : 1;
    }

    // Connects to the notification server and waits for a message or a new notice to arrive.
    static int Notification()
    {
        var notification = Backend.Notification;
        bool? authorized = null;
        string received = null;
        notification.OnAuthorize = (result, reason) =>
        {
            Console.WriteLine($"OnAuthorize: {result} {reason}");
            authorized = result;
        };
        notification.OnReceivedMessage = () => Console.WriteLine(received = "OnReceivedMessage");
        notification.OnNewNoticeCreated = (title, content) => Console.WriteLine(received = $"OnNewNoticeCreated: {title}: {content}");
        notification.OnDisConnect = reason => Console.WriteLine("OnDisConnect: " + reason);
        notification.OnException = e => Console.WriteLine("OnException: " + e.Message);

        notification.Connect();
        if (!Pump(() => authorized != null, AuthorizeTimeout) || authorized != true)
            return 1;
        Pump(() => received != null);
        notification.DisConnect();
        return received != null ? 0 : 1;
    }

    // The game's frame loop: the engine's frame, then the SDK's real-time polls.
    static bool Pump(Func<bool> done, int seconds = Timeout)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!done())
        {
            if (DateTime.UtcNow > until)
                return false;
            EngineLoop.Tick();
            Backend.Chat.Poll();
            Backend.Match.Poll();
            Thread.Sleep(10);
        }
        return true;
    }
}
