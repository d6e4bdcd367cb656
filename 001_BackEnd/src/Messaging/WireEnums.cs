// The real-time server's wire enums, which the TCP session client, the chat channel client and
// the packet buffer name. Each travels as one byte; the values are only known to this SDK and
// the server it talks to (see stubs/ChatServer).

namespace Messaging
{
    /// <summary>The first byte of every frame: what the frame carries.</summary>
    internal enum PacketId : byte
    {
        None,
        Join,
        JoinReply,
        LeaveReply,
        Ping,
        PingReply,
        Relay,
        RelayInGame,
        SystemNotification,
        HeartBeat,
        UdpHeartBeat,
        MatchInGame_AccessInRoom,
        MatchInGame_LeaveInRoom,
        MatchInGame_OnlineInRoom,
    }
}

namespace Messaging
{
    /// <summary>The kind of a relayed message: chat requests and answers, or match control.</summary>
    internal enum MessageKind : byte
    {
        None,
        Request,
        Response,
        Ping,
        ChannelComm,
        SystemCtrl,
        MatchCtrl,
    }
}

namespace Messaging
{
    /// <summary>The chat commands inside a relayed chat message.</summary>
    internal enum ChatCommand : byte
    {
        None,
        ChannelJoinStep1,
        ResJoinChannel,
        NotifyJoinChannel,
        NotifyLeaveChannel,
        ReqLeaveChannel,
        ResLeaveChannel,
        NotifyOfflineInChannel,
        NtfReconnectSession,
        ReqChatInChannel,
        ResChatInChannel,
        ReqChatInSession,
        ResChatInSession,
        ReqChatGlobal,
        ResChatGlobal,
        ResRecentChatLogs,
    }
}

namespace Messaging
{
    /// <summary>The match commands inside a relayed match-control message.</summary>
    internal enum AuthProvider : byte
    {
        None,
        MatchMaking_CreateRoom,
        MatchMaking_CreateRoom_Notification,
        MatchMaking_InviteUser,
        MatchMaking_InviteUser_Notification,
        MatchMaking_JoinUser_Notification,
        MatchMaking_LeaveUser,
        MatchMaking_LeaveUser_Notification,
        MatchMaking_KickUser,
        MatchMaking_KickUser_Notification,
        MatchMaking_DestroyRoom,
        MatchMaking_RequestUserList,
        MatchMaking_GetUserList,
        MatchMaking_GetUserInfo,
        MatchMaking_ChangeLocalMyInfo,
        MatchMaking_ReplyInvite,
        MatchMaking_ResponseInvite,
        MatchMaking_NotifyInvited,
        MatchMaking_RequestMatchMakingRoom,
        MatchInGame_SessionList,
        MatchInGame_Access,
        MatchInGame_Leave,
        MatchInGame_Online,
        MatchInGame_Offline,
        MatchInGame_ChangeSuperGamer,
        MatchInGame_Start,
        MatchInGame_Result,
        MatchInGame_SendResult,
        MatchInGame_TextChat,
        MatchInGame_Chat,
        MatchInGame_SendRelay,
        MatchInGame_Relay,
        ChatChat,
    }
}

namespace Connection
{
    /// <summary>The session client's connection steps: Connect while the TLS session is up,
    /// Cancel once closed, Terminate before the cleanup (or the in-game reconnect).</summary>
    internal enum ConnectionState
    {
        None,
        Connecting,
        Connect,
        Cancel,
        Terminate,
    }
}
