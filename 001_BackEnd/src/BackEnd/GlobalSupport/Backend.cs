/*
 * Declares the shared value types for the backend client. They are a country list, the callback
 * signatures for the socket notification connection, and the channel, session, match and error
 * codes for the TCP layer with their event handler signatures. Nothing here has behaviour, because
 * every type is an enum or a delegate. Code that stores, compares or sends these enums depends on
 * their numbers. Most members take implicit sequential numbers, so a member's value depends on its
 * position. A few members pin explicit values to mark reserved ranges or well-known ids.
 */
namespace BackEnd.GlobalSupport
{
    /// <summary>
    /// Each member's number is its position: NONE is 0, Ghana 1, Gabon 2 and so on. Inserting or
    /// reordering a member shifts the value of every member after it, which breaks any country kept
    /// as an integer.
    /// </summary>
    public enum CountryCode
    {
        /// <summary>
        /// Because NONE is 0, default(CountryCode) and any unset field read as NONE rather than as
        /// a real country.
        /// </summary>
        NONE,
        Ghana,
        Gabon,
        Guyana,
        Gambia,
        Guatemala,
        Grenada,
        Greece,
        Guinea,
        GuineaBissau,
        Namibia,
        Nauru,
        Nigeria,
        SouthSudan,
        SouthAfrica,
        Netherlands,
        Nepal,
        Norway,
        NewZealand,
        Niger,
        Nicaragua,
        SouthKorea,
        Denmark,
        Dominica,
        DominicanRepublic,
        Germany,
        TimorLeste,
        Laos,
        Liberia,
        Latvia,
        Russian,
        Lebanon,
        Lesotho,
        Romania,
        Luxembourg,
        Rwanda,
        Libya,
        Lithuania,
        Liechtenstein,
        Madagascar,
        MarshallIslands,
        Malawi,
        Malaysia,
        Mali,
        Mexico,
        Monaco,
        Morocco,
        Mauritius,
        Mauritania,
        Mozambique,
        Montenegro,
        Moldova,
        Maldives,
        Malta,
        Mongolia,
        UnitedStates,
        Myanmar,
        Micronesia,
        Vanuatu,
        Bahrain,
        Barbados,
        HolySee,
        Bahamas,
        Bangladesh,
        Benin,
        Venezuela,
        VietNam,
        Belgium,
        Belarus,
        Belize,
        BosniaAndHerzegovina,
        Botswana,
        Bolivia,
        Burundi,
        BurkinaFaso,
        Bhutan,
        NorthMacedonia,
        Bulgaria,
        Brazil,
        BruneiDarussalam,
        Samoa,
        SaudiArabia,
        SanMarino,
        SaoTomeAndPrincipe,
        Senegal,
        Serbia,
        Seychelles,
        SaintLucia,
        SaintVincentAndtheGrenadines,
        SaintKittsAndNevis,
        Somalia,
        SolomonIslands,
        Sudan,
        Suriname,
        SriLanka,
        Sweden,
        Switzerland,
        Spain,
        Slovakia,
        Slovenia,
        SyrianArabRepublic,
        SierraLeone,
        Singapore,
        UnitedArabEmirates,
        Armenia,
        Argentina,
        Iceland,
        Haiti,
        Ireland,
        Azerbaijan,
        Afghanistan,
        Andorra,
        Albania,
        Algeria,
        Angolav,
        AntiguaandBarbuda,
        Eritrea,
        Eswatini,
        Estonia,
        Ecuador,
        Ethiopia,
        ElSalvador,
        UnitedKingdom,
        Yemen,
        Oman,
        Australia,
        Austria,
        Honduras,
        Jordan,
        Uganda,
        Uruguay,
        Uzbekistan,
        Ukraine,
        Iraq,
        Iran,
        Israel,
        Egypt,
        Italy,
        India,
        Indonesia,
        Japan,
        Jamaica,
        Zambia,
        EquatorialGuinea,
        NorthKorea,
        Georgia,
        China,
        CentralAfricanRepublic,
        Djibouti,
        Zimbabwe,
        Chad,
        Czechia,
        Chile,
        Cameroon,
        CaboVerde,
        Kazakhstan,
        Qatar,
        Cambodia,
        Canada,
        Kenya,
        Comoros,
        CostaRica,
        IvoryCoast,
        Colombia,
        Congo,
        DRCongo,
        Cuba,
        Kuwait,
        Croatia,
        Kyrgyzstan,
        Kiribati,
        Cyprus,
        Taiwan,
        Tajikistan,
        Tanzania,
        Thailand,
        Turkey,
        Togo,
        Tonga,
        Turkmenistan,
        Tuvalu,
        Tunisia,
        TrinidadAndTobago,
        Panama,
        Paraguay,
        Pakistan,
        PapuaNewGuinea,
        Palau,
        Palestine,
        Peru,
        Portugal,
        Poland,
        France,
        Fiji,
        Finland,
        Philippines,
        Hungary,
    }
}
namespace BackEnd.Socketio
{
    public delegate void OnDisconnect(string reason);
    public delegate void OnException(System.Exception e);
    public delegate void OnFriendConnect(string indate, string nickname);
    public delegate void OnIsConnect(bool isConnect);
    public delegate void OnIsConnectUser(bool isConnect, string nickName, string gamerIndate);
    public delegate void OnNewEventCreateNotification(string title, string content);
    public delegate void OnNewNoticeCreateNotification(string title, string content);
    public delegate void OnNewPostCreateNotification(PostRepeatType postRepeatType, string title, string content, string author);
    public delegate void OnNotification();
    /// <summary>
    /// The reason parameter defaults to null, so a handler gets null whenever the invoker leaves it
    /// out.
    /// </summary>
    public delegate void OnNotificationAuthorize(bool result, string reason = null);
    public delegate void OnReconnectFailed();
    public delegate void OnServerStatusChangeNotification(ServerStatusType serverStatusType);
    /// <summary>
    /// The members are numbered 0 to 2, so default(PostRepeatType) is repetition.
    /// </summary>
    public enum PostRepeatType
    {
        repetition,
        immediately,
        reservation,
    }
    /// <summary>
    /// Online is 0, so an uninitialised ServerStatusType reads as Online, not Offline.
    /// </summary>
    public enum ServerStatusType
    {
        Online,
        Offline,
        Maintenance,
    }
}
namespace BackEnd.Tcp
{
    /// <summary>
    /// Only None (0) is named. C# still lets any uint be cast to ChannelId, so values outside this
    /// list are legal at runtime.
    /// </summary>
    public enum ChannelId : uint
    {
        None,
    }
    /// <summary>
    /// None is 3, not 0. So default(ChannelType) is Public, and an unset channel type looks public
    /// unless the code checks for it.
    /// </summary>
    public enum ChannelType : byte
    {
        Public,
        Guild,
        Private,
        None,
    }
    public delegate void ChatEventHandler(ChatEventArgs args);
    /// <summary>
    /// Codes are grouped in numeric ranges. Local codes start at 0 and stop below 5000. Match
    /// codes start after 10000 and stop below 11000.
    /// </summary>
    public enum ErrorCode : ushort
    {
        Success,
        Exception,
        SocketOperationError,
        AuthenticationFailed,
        BrokenStream,
        NetworkTimeout,
        DisconnectFromLocal,
        DisconnectFromRemote,
        InvalidMessage,
        InvalidOperation,
        InvalidSession,
        ChannelTimeout,
        BannedChat,
        DuplicateConnection,
        NetworkOffline,
        NetworkOnline,
        // Raised by the TCP session and chat clients only.
        ConnectFailed,
        ReconnectSuccess,
        ResetChannel,
        ChatError,
        ChatUnKnown,
        ChatInvalidChannel,
        ChatSocketFail,
        ChatReconnecting,
        ChatDisconnecting,
        /// <summary>
        /// This is a range marker, not an error. Values 25 to 4999 have no names.
        /// </summary>
        INTERNAL_ERROR_CODE_RESERVED_END = 5000,
        /// <summary>
        /// The members below count up from this marker, so Match_Making_NotJoinedRoom is 10001 and
        /// Match_InGame_Timeout is 10011. Adding a new match code just before the end marker keeps
        /// the earlier numbers stable.
        /// </summary>
        MATCH_ERROR_CODE_RESERVED_BEGIN = 10000,
        Match_Making_NotJoinedRoom,
        Match_Making_NotFoundGamer,
        Match_Making_AlreadyJoinedRoom,
        Match_Making_InvalidRoom,
        Match_Making_KickedByOwner,
        Match_InvalidMatchType,
        Match_InvalidModeType,
        Match_InProgress,
        Match_MatchMakingCanceled,
        Match_InGame_AuthroizeFailed,
        Match_InGame_Timeout,
        /// <summary>
        /// This marker leaves room for 999 match codes (10001 to 10999), of which 11 are used.
        /// </summary>
        MATCH_ERROR_CODE_RESERVED_END = 11000,
    }
    public delegate void ExceptionEventHandler(System.Exception e);
    public delegate void GlobalChatEventHandler(GlobalChatEventArgs args);
    public delegate void JoinChannelEventHandler(JoinChannelEventArgs args);
    public delegate void LeaveChannelEventHandler(LeaveChannelEventArgs args);
    public delegate void MatchChatEventHandler(MatchChatEventArgs args);
    /// <summary>
    /// None is 0 and so the default; on the wire each value takes one byte.
    /// </summary>
    public enum MatchChatModeType : byte
    {
        None,
        All,
        Team,
    }
    public delegate void MatchInGameAccessEventHandler(MatchInGameSessionEventArgs args);
    public delegate void MatchInGameChangeSuperGamerEventHandler(MatchInGameChangeSuperGamerEventArgs args);
    public delegate void MatchInGameLeaveSessionEventHandler(MatchInGameSessionEventArgs args);
    public delegate void MatchInGameOfflineSessionEventHandler(MatchInGameSessionEventArgs args);
    public delegate void MatchInGameOnlineSessionEventHandler(MatchInGameSessionEventArgs args);
    public delegate void MatchInGameSessionListEventHandler(MatchInGameSessionListEventArgs args);
    /// <summary>
    /// Unlike the other in-game handlers, this one takes no arguments.
    /// </summary>
    public delegate void MatchInGameStartEventHandler();
    public delegate void MatchMakingCreateRoomEventHandler(MatchMakingInteractionEventArgs args);
    public delegate void MatchMakingDestoryRoomEventHandler(MatchMakingInteractionEventArgs args);
    public delegate void MatchMakingInviteUserEventHandler(MatchMakingInteractionEventArgs args);
    public delegate void MatchMakingInvitedRoomEventHandler(MatchMakingInvitedRoomEventArgs args);
    public delegate void MatchMakingJoinUserInRoomEventHandler(MatchMakingGamerInfoInRoomEventArgs args);
    public delegate void MatchMakingKickUserEventHandler(MatchMakingInteractionEventArgs args);
    public delegate void MatchMakingLeaveUserInRoomEventHandler(MatchMakingGamerInfoInRoomEventArgs args);
    public delegate void MatchMakingResponseEventHandler(MatchMakingResponseEventArgs args);
    public delegate void MatchMakingResponseInviteEventHandler(MatchMakingInteractionEventArgs args);
    public delegate void MatchMakingUserListInRoomEventHandler(MatchMakingGamerInfoListInRoomEventArgs args);
    /// <summary>
    /// None is 0, so an unset mode reads as None; OneOnOne is 1, Melee 2 and TeamOnTeam 3.
    /// </summary>
    public enum MatchModeType : byte
    {
        None,
        OneOnOne,
        Melee,
        TeamOnTeam,
    }
    public delegate void MatchRelayEventHandler(MatchRelayEventArgs args);
    public delegate void MatchResultEventHandler(MatchResultEventArgs args);
    /// <summary>
    /// None is 0 and therefore the default; Random is 1, Point 2 and MMR 3.
    /// </summary>
    public enum MatchType : byte
    {
        None,
        Random,
        Point,
        MMR,
    }
    public delegate void NotificationEventHandler(NotificationEventArgs args);
    public delegate void RecentChatLogsEventHandler(RecentChatLogsEventArgs args);
    /// <summary>
    /// Numbers are partly explicit. None is 0, Reserve 94, and 95 has no name. CandidateChannel is
    /// 96, then LoopBack 97, Server 98, EverySession 99 and All 100 follow implicitly.
    /// </summary>
    public enum SessionId : uint
    {
        None,
        Reserve = 94,
        CandidateChannel = 96,
        LoopBack,
        Server,
        EverySession,
        All,
        /// <summary>
        /// This is pinned to 101, directly after All (100). A new member placed after All would
        /// also get 101 and share the value without warning, since C# allows duplicate enum values.
        /// </summary>
        WellKnownIdEnd = 101,
    }
    public delegate void SessionListInChannelHandler(SessionListInChannelEventArgs args);
    public delegate void SessionOfflineEventHandler(SessionOfflineEventArgs args);
    public delegate void SessionOnlineEventHandler(SessionOnlineEventArgs args);
    public delegate void SystemNotificationEventHandler(SystemNotificationEventArgs args);
    /// <summary>
    /// GalriRex is 0, so default(SystemNotificationType) is GalriRex, not Custom.
    /// </summary>
    public enum SystemNotificationType : byte
    {
        GalriRex,
        Custom,
    }
    public delegate void WhisperEventHandler(WhisperEventArgs args);
}
