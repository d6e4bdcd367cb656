/*
 * Wraps two TCP connections, one to the matchmaking lobby server and one to the in-game room
 * server, behind a single singleton, and adds a few HTTP queries about match records and active
 * rooms. Both join methods fill the shared authClientInfo with the current access token, server
 * time and a checksum signature. They then pass a clone of it inside a TcpClientJoinArgs to the
 * matching InGameTCPService. Events raised by either service go through private relay handlers to
 * the public delegate fields, and are dropped when no subscriber is set. The HTTP queries each
 * come as a blocking call that reads Task.Result and as an async void overload that hands the
 * result to a callback.
 */
namespace BackEnd.RealTime
{
    using BackEnd.Tcp;
    using BackEnd.Util;

    /// <summary>
    /// GameRoom & MatchMaking 담당 클래스
    /// </summary>
    public class GameMatch : Singleton<GameMatch>
    {
        /// <summary>
        /// 게임 서버 참여 이벤트
        /// </summary>
        public JoinChannelEventHandler OnSessionJoinInServer;

        /// <summary>
        /// 게임 서버의 세션 리스트 이벤트
        /// </summary>
        public MatchInGameSessionListEventHandler OnSessionListInServer;

        /// <summary>
        /// 게임 서버 입장 이벤트
        /// </summary>
        public MatchInGameAccessEventHandler OnMatchInGameAccess;

        /// <summary>
        /// 게임 서버 퇴장 이벤트
        /// </summary>
        public MatchInGameLeaveSessionEventHandler OnLeaveInGameServer;

        /// <summary>
        /// 세션 온라인 이벤트
        /// </summary>
        public MatchInGameOnlineSessionEventHandler OnSessionOnline;

        /// <summary>
        /// 세션 오프라인 이벤트
        /// </summary>
        public MatchInGameOfflineSessionEventHandler OnSessionOffline;

        /// <summary>
        /// 슈퍼 유저 변경 이벤트
        /// </summary>
        public MatchInGameChangeSuperGamerEventHandler OnChangeSuperGamer;

        /// <summary>
        /// 매치메이킹 시작 이벤트
        /// </summary>
        public MatchInGameStartEventHandler OnMatchInGameStart;

        /// <summary>
        /// 매치메이킹 결과 이벤트
        /// </summary>
        public MatchResultEventHandler OnMatchResult;

        /// <summary>
        /// 게임방에서의 Relay 이벤트
        /// </summary>
        public MatchRelayEventHandler OnMatchRelay;

        /// <summary>
        /// 매치 채팅 이벤트
        /// </summary>
        public MatchChatEventHandler OnMatchChat;

        /// <summary>
        /// TCP 매치 서버 참가 이벤트
        /// </summary>
        public JoinChannelEventHandler OnJoinMatchMakingServer;

        /// <summary>
        /// TCP 매치 서버 나가기 이벤트
        /// </summary>
        public LeaveChannelEventHandler OnLeaveMatchMakingServer;

        /// <summary>
        /// 매치메이킹 이벤트
        /// </summary>
        public MatchMakingResponseEventHandler OnMatchMakingResponse;

        /// <summary>
        /// 매치 생성 이벤트
        /// </summary>
        public MatchMakingCreateRoomEventHandler OnMatchMakingRoomCreate;

        /// <summary>
        /// 게임방으로 초대 이벤트
        /// </summary>
        public MatchMakingInviteUserEventHandler OnMatchMakingRoomInvite;

        /// <summary>
        /// 게임방으로 초대 응답 이벤트
        /// </summary>
        public MatchMakingResponseInviteEventHandler OnMatchMakingRoomInviteResponse;

        /// <summary>
        /// 게임방에서 게이머 강퇴 이벤트
        /// </summary>
        public MatchMakingKickUserEventHandler OnMatchMakingRoomKick;

        /// <summary>
        /// 게임방 유저 리스트 이벤트
        /// </summary>
        public MatchMakingUserListInRoomEventHandler OnMatchMakingRoomUserList;

        /// <summary>
        /// 게임방에 입장 이벤트
        /// </summary>
        public MatchMakingJoinUserInRoomEventHandler OnMatchMakingRoomJoin;

        /// <summary>
        /// 게임방 퇴장 이벤트
        /// </summary>
        public MatchMakingLeaveUserInRoomEventHandler OnMatchMakingRoomLeave;

        /// <summary>
        /// 게임방 삭제 이벤트
        /// </summary>
        public MatchMakingDestoryRoomEventHandler OnMatchMakingRoomDestory;

        /// <summary>
        /// 초대받는 이벤트
        /// </summary>
        public MatchMakingInvitedRoomEventHandler OnMatchMakingRoomSomeoneInvited;

        /// <summary>
        /// 게임방 채팅 이벤트
        /// </summary>
        public MatchChatEventHandler OnMatchMakingRoomChat;

        /// <summary>
        /// Lobby connection. It is created once in the constructor with ServiceType.MatchMaking,
        /// and every lobby request and lobby event goes through it.
        /// </summary>
        private readonly InGameTCPService matchMaking;             // 대기실
        /// <summary>
        /// Room connection. It is created once in the constructor with ServiceType.MatchInGame, and
        /// handles relay data, in-game chat, session events and match results.
        /// </summary>
        private readonly InGameTCPService inGame;                  // 게임방
        /// <summary>
        /// Shared auth template. Its device fields are set once in the constructor, while token,
        /// date and signature are rewritten by each join call. That is why each join passes a
        /// Clone() of it rather than the field itself.
        /// </summary>
        private AuthClientInfo authClientInfo;

        /// <summary>
        /// 예외 이벤트
        /// </summary>
        public ExceptionEventHandler OnException;

        /// <summary>
        /// 게임 서버에 참가
        /// </summary>
        /// <param name="serverAddress">서버 주소</param>
        /// <param name="serverPort">서버 포트</param>
        /// <param name="isReconnect">재연결인지</param>
        /// <param name="errorInfo">실패 사유</param>
        public bool JoinGameServer(string serverAddress, ushort serverPort, bool isReconnect, out ErrorInfo errorInfo)
        {
            // The same server-time string is used as ClientDate and as an input to the signature,
            // so the two stay consistent for the server's check.
            string date = BackendEngine.GetInstance.GetServerTime();

            // The token is read from TokenStorage on every join, so a token refreshed since the
            // last join is used.
            authClientInfo.AccessToken = TokenStorage.accessToken;
            authClientInfo.ClientDate  = date;
            // The signature uses MATCH_INGAME_SIGNATURE_TYPE, whereas JoinMatchMakingServer uses
            // MATCH_MAKING_SIGNATURE_TYPE. A signature built for one server type is therefore not
            // the one sent to the other.
            authClientInfo.Signature = SecureUtil.GetChecksum(BackendEngine.GetInstance.NowBackendVersion(),
                BackendChart.MATCH_SIGNATURE_ID,
                BackendChart.MATCH_INGAME_SIGNATURE_TYPE,
                date);

            // Address and port come from the caller here, unlike the lobby join, which takes them
            // from BackendChart. The channel UUID is empty and the channel is Public. IsReconnect
            // passes the caller's flag through.
            var joinInfo = new TcpClientJoinArgs
            {
                ServerAddress = serverAddress,
                ServerPort    = serverPort,
                ChannelUUID   = string.Empty,
                AuthInfo      = (AuthClientInfo)authClientInfo.Clone(),
                ChannelType   = ChannelType.Public,
                ServiceType   = InGameTCPService.ServiceType.MatchInGame,
                IsReconnect   = isReconnect
            };
            
            errorInfo = null;

            // This calls the service method named JoinMatchMakingServer, but on the inGame
            // instance. The ServiceType.MatchInGame in joinInfo is what marks this as a
            // room-server join. The boolean result and errorInfo are returned unchanged.
            return inGame.JoinMatchMakingServer(joinInfo, out errorInfo);
        }

        /// <summary>
        /// 게임방에 접속
        /// </summary>
        public void JoinGameRoom(string roomToken)
        {
            // Passes the room token to the in-game connection. It is meant for the connection
            // opened by JoinGameServer, since both use the inGame instance.
            inGame.JoinInGameServer(roomToken);
        }

        /// <summary>
        /// 게임방 퇴장
        /// </summary>
        public void LeaveGameServer()
        {
            // Leaves only the in-game connection. The lobby connection is closed separately by
            // LeaveMatchMakingServer.
            inGame.LeaveServer();
        }

        /// <summary>
        /// 매치메이킹 종료
        /// </summary>
        /// <param name="matchGameResult">매치 결과</param>
        public void MatchEnd(MatchGameResult matchGameResult)
        {
            // Hands the result of the match to the in-game service. The outcome is reported back
            // later through OnMatchResult, via MatchResultLoop.
            inGame.MatchEnd(matchGameResult);
        }

        /// <summary>
        /// 매치메이킹에 참여한 모든 User 에게 Relay
        /// </summary>
        /// <param name="data">데이터</param>
        public void SendDataToInGameRoom(byte[] data)
        {
            // Sends the whole array: offset 0 and length data.Length. A null array throws
            // NullReferenceException here, before the service is reached.
            inGame.SendDataToInGameRoom(data, 0, data.Length);
        }

        /// <summary>
        /// 매치메이킹에 참여한 모든 User 에게 Relay
        /// </summary>
        /// <param name="data">데이터</param>
        /// <param name="offset">데이터 위치</param>
        /// <param name="length">보낼 데이터 길이</param>
        public void SendDataToInGameRoom(byte[] data, int offset, int length)
        {
            // Offset and length go to the service as given, with no range check in this class.
            inGame.SendDataToInGameRoom(data, offset, length);
        }

        /// <summary>
        /// 매치메이킹에 참여한 모든 User 에게 채팅
        /// </summary>
        /// <param name="matchChatModeType">채팅 타입</param>
        /// <param name="message">메세지</param>
        public void ChatToGameRoom(MatchChatModeType matchChatModeType, string message)
        {
            // The chat mode is chosen by the caller here. ChatToMatchRoom on the lobby always uses
            // MatchChatModeType.All.
            inGame.Chat(matchChatModeType, message);
        }

        /// <summary>
        /// 게임방에 연결되어 있는지 확인한다.
        /// </summary>
        /// <returns>연결 유무</returns>
        public bool IsInGameServerConnect()
        {
            // Reports only the in-game connection. The lobby connection has its own
            // IsMatchServerConnect.
            return inGame.IsConnected();
        }

        /// <summary>
        /// 슈퍼유저인지 확인
        /// </summary>
        /// <returns>슈퍼유저 여부</returns>
        public bool IsSuperGamer()
        {
            // The answer comes from the in-game service's own state. That state can change while
            // connected, and the change is announced through OnChangeSuperGamer.
            return inGame.IsSuperGamer();
        }

        /// <summary>
        /// 서버와의 지연시간 측정
        /// </summary>
        public Latency Latency()
        {
            // Latency is measured on the in-game connection only.
            return inGame.Latency();
        }

        /// <summary>
        /// 매치 서버에 참가
        /// </summary>
        /// <param name="errorInfo">실패 시 에러 정보</param>
        /// <returns>성공 유무</returns>
        public bool JoinMatchMakingServer(out ErrorInfo errorInfo)
        {
            // Same auth steps as JoinGameServer: token, server time as ClientDate, and a checksum
            // over version, id, type and date. Only the signature type differs.
            string date = BackendEngine.GetInstance.GetServerTime();

            authClientInfo.AccessToken = TokenStorage.accessToken;
            authClientInfo.ClientDate  = date;
            authClientInfo.Signature = SecureUtil.GetChecksum(BackendEngine.GetInstance.NowBackendVersion(),
                BackendChart.MATCH_SIGNATURE_ID,
                BackendChart.MATCH_MAKING_SIGNATURE_TYPE,
                date);

            // The lobby address is fixed from BackendChart. The port depends on the server type:
            // when NowBackendServerType() equals BACKEND_MATCH_REAL_SERVER, MATCH_TCP_PORT is
            // used, and for any other type MATCH_TCP_DEV_PORT. IsReconnect is always false for the
            // lobby.
            var joinInfo = new TcpClientJoinArgs
            {
                ServerAddress = BackendChart.MATCH_TCP_IP,
                ServerPort    = BackendChart.NowBackendServerType() == BackendChart.BACKEND_MATCH_REAL_SERVER ? BackendChart.MATCH_TCP_PORT : BackendChart.MATCH_TCP_DEV_PORT,
                ChannelUUID   = string.Empty,
                AuthInfo      = (AuthClientInfo)authClientInfo.Clone(),
                ChannelType   = ChannelType.Public,
                ServiceType   = InGameTCPService.ServiceType.MatchMaking,
                IsReconnect   = false
            };
            
            errorInfo = null;

            // Joins through the matchMaking instance. The outcome of the channel join is also
            // raised as OnJoinMatchMakingServer, via JoinChannelInMatchMakingServerLoop.
            return matchMaking.JoinMatchMakingServer(joinInfo, out errorInfo);
        }

        /// <summary>
        /// 매치 서버에서 퇴장
        /// </summary>
        public void LeaveMatchMakingServer()
        {
            // Leaves only the lobby connection. The in-game connection is left by LeaveGameServer.
            matchMaking.LeaveServer();
        }

        /// <summary>
        /// 매치 대기열 참가 요청
        /// </summary>
        /// <param name="matchType">매치 유형</param>
        /// <param name="matchModeType">매치 모드</param>
        /// <param name="matchCardIndate">카드 ID</param>
        public void RequestMatchMaking(MatchType matchType, MatchModeType matchModeType, string matchCardIndate)
        {
            // Queues the player on the lobby server. Responses arrive through
            // OnMatchMakingResponse, not as a return value.
            matchMaking.RequestMatchMaking(matchType, matchModeType, matchCardIndate);
        }

        /// <summary>
        /// 매치 대기열 취소 요청
        /// </summary>
        public void CancelMatchMaking()
        {
            // Cancels the queue request on the lobby connection. Any reply comes back as an event.
            matchMaking.CancelMatchMaking();
        }

        /// <summary>
        /// 게임방 생성
        /// </summary>
        public void CreateMatchRoom()
        {
            // Room creation goes through the lobby connection. The result is reported through
            // OnMatchMakingRoomCreate.
            matchMaking.CreateMatchRoom();
        }

        /// <summary>
        /// 게임방 퇴장
        /// </summary>
        public void LeaveMatchRoom()
        {
            // Leaves the waiting room on the lobby server. This is different from LeaveGameServer,
            // which drops the in-game connection.
            matchMaking.LeaveMatchRoom();
        }

        /// <summary>
        /// 게임방으로 게이머 초대
        /// </summary>
        /// <param name="nickName">닉네임</param>
        public void InviteUser(string nickName)
        {
            // Invites the user by nickname. The outcome is reported through
            // OnMatchMakingRoomInvite.
            matchMaking.InviteUser(nickName);
        }

        /// <summary>
        /// 게임방 초대 수락
        /// </summary>
        /// <param name="roomId">게임방 ID</param>
        /// <param name="roomToken">게임방 Token</param>
        public void AcceptInvitation(SessionId roomId, string roomToken)
        {
            // Accepts an invitation using the room id and token received through
            // OnMatchMakingRoomSomeoneInvited.
            matchMaking.AcceptInvitation(roomId, roomToken);
        }

        /// <summary>
        /// 게임방 초대 거절
        /// </summary>
        /// <param name="roomId">게임방 ID</param>
        /// <param name="roomToken">게임방 Token</param>
        public void DeclineInvitation(SessionId roomId, string roomToken)
        {
            // Declines with the same room id and token pair that accepting would use.
            matchMaking.DeclineInvitation(roomId, roomToken);
        }

        /// <summary>
        /// 게임방에서 게이머 내보내기
        /// </summary>
        /// <param name="nickName">닉네임</param>
        public void KickUser(string nickName)
        {
            // Kicks by nickname. The outcome arrives through OnMatchMakingRoomKick.
            matchMaking.KickUser(nickName);
        }

        /// <summary>
        /// 게임방에 전체 채팅
        /// </summary>
        /// <param name="msg">메세지</param>
        public void ChatToMatchRoom(string msg)
        {
            // Lobby room chat is always sent with MatchChatModeType.All. Incoming lobby chat is
            // likewise set to All in MatchMakingChatLoop.
            matchMaking.Chat(MatchChatModeType.All, msg);
        }

        /// <summary>
        /// 매치메이킹 서버에 연결되어 있는지 확인한다.
        /// </summary>
        /// <returns>연결 유무</returns>
        public bool IsMatchServerConnect()
        {
            // Reports only the lobby connection.
            return matchMaking.IsConnected();
        }

        /// <summary>
        /// GameMatch 생성자.
        /// </summary>
        public GameMatch()
        {
            // The two services differ only by ServiceType. That value decides which server each
            // one talks to.
            matchMaking = new InGameTCPService(InGameTCPService.ServiceType.MatchMaking);
            inGame      = new InGameTCPService(InGameTCPService.ServiceType.MatchInGame);

            // Only the fields that do not change per connection are set here. AccessToken,
            // ClientDate and Signature stay unset until a join method fills them.
            authClientInfo = new AuthClientInfo
            {
                ClientAppId = NetworkProviderInfo.ClientAppId,
                OsVersion   = NetworkProviderInfo.OsVersion,
                Device      = NetworkProviderInfo.Device,
                SDKVersion  = NetworkProviderInfo.SDKVersion,
            };

            // Each lobby event is wired to a private relay handler. That handler forwards it to a
            // public delegate only when that delegate is non-null.
            this.matchMaking.JoinChannel             += JoinChannelInMatchMakingServerLoop;                        // 참가
            this.matchMaking.MatchMakingResponse     += MatchMakingResponseLoop;                                   // 요청 응답
            this.matchMaking.LeaveChannel            += LeaveChannelInMatchMakingServerLoop;                       // 퇴장
            this.matchMaking.MatchMakingCreateRoom   += MatchMakingCreateRoomLoop;                                 // 방 생성
            this.matchMaking.MatchMakingInviteUser   += MatchMakingInviteUserLoop;                                 // 초대
            this.matchMaking.MatchMakingResponseInvite += MatchMakingResponseInviteLoop;                           // 초대 응답
            this.matchMaking.MatchMakingKickUser       += MatchMakingKickUserLoop;                                 // 강퇴
            this.matchMaking.MatchMakingUserListInRoom += MatchMakingUserListInRoomLoop;                           // 게임방 유저 리스트
            this.matchMaking.MatchMakingJoinUserInRoom += MatchMakingJoinUserInRoomLoop;                           // 게임방 참가
            this.matchMaking.MatchMakingLeaveUserInRoom += MatchMakingLeaveUserInRoomLoop;                         // 게임방 퇴장
            this.matchMaking.MatchMakingDestroyRoom    += MatchMakingDestroyRoomLoop;                              // 게임방 삭제
            this.matchMaking.MatchMakingInvitedRoom    += MatchmakingInvitedRoomLoop;                              // 초대
            // Lobby chat uses its own handler, which forces the chat mode to All before forwarding
            // to OnMatchMakingRoomChat.
            this.matchMaking.MatchChat                 += MatchMakingChatLoop;
            // Lobby errors and in-game errors both end in the same public OnException.
            this.matchMaking.OnException               += MatchMakingException;                                    // 매치메이킹 에러

            // The in-game events are wired the same way. Both LeaveChannel and
            // MatchInGameLeaveSession end in OnLeaveInGameServer.
            this.inGame.JoinChannel                  += JoinChannelInMatchInGameServerLoop;
            this.inGame.LeaveChannel                 += LeaveChannelInMatchInGameServerLoop;
            this.inGame.MatchInGameSessionList       += MatchInGameSessionListLoop;
            this.inGame.MatchInGameAccess            += MatchInGameAccessLoop;
            this.inGame.MatchInGameLeaveSession      += MatchInGameLeaveSessionLoop;
            this.inGame.MatchInGameOnlineSession     += MatchInGameOnlineSessionLoop;
            this.inGame.MatchInGameOfflineSession    += MatchInGameOfflineSessionLoop;
            this.inGame.MatchInGameChangeSuperGamer  += MatchInGameChangeSuperGamerLoop;
            this.inGame.MatchInGameStart             += MatchInGameStartLoop;
            this.inGame.MatchResult                  += MatchResultLoop;
            this.inGame.MatchRelay                   += MatchRelayLoop;
            this.inGame.MatchChat                    += MatchInGameChatLoop;
            this.inGame.OnException                  += MatchInGameException;
        }

        /// <summary>
        /// GamerRecordV3를 읽어옵니다.
        /// </summary>
        /// <param name="gamerIndate">게이머 inDate</param>
        /// <param name="matchType">매치 타입</param>
        /// <param name="matchModeType">매치 모드</param>
        /// <param name="matchCardIndate">카드 ID</param>
        /// <param name="limit">한 번에 가져올 갯수. 최대 100개</param>
        /// <param name="offset">이전 결과 컨텐츠 아이디</param>
        public BackendReturnObject GetMatchRecord(string gamerIndate, MatchType matchType, MatchModeType matchModeType, string matchCardIndate, int limit, string offset)
        {
            // Blocks the calling thread until the request task completes by reading Task.Result. A
            // fault in the task surfaces as an AggregateException. A validation failure does not
            // throw: it comes back as an error result.
            return SendGamerRecordV3Request(gamerIndate, matchType, matchModeType, matchCardIndate, limit, offset).Result;
        }

        /// <summary>
        /// GamerRecordV3를 읽어옵니다.
        /// </summary>
        /// <param name="gamerIndate">게이머 inDate</param>
        /// <param name="matchType">매치 타입</param>
        /// <param name="matchModeType">매치 모드</param>
        /// <param name="matchCardIndate">카드 ID</param>
        public BackendReturnObject GetMatchRecord(string gamerIndate, MatchType matchType, MatchModeType matchModeType, string matchCardIndate)
        {
            // Uses the defaults of this overload family: limit 10, and string.Empty as offset,
            // which requests the first page.
            return SendGamerRecordV3Request(gamerIndate, matchType, matchModeType, matchCardIndate, 10, string.Empty).Result;
        }

        /// <summary>
        /// GamerRecordV3를 읽어옵니다.
        /// </summary>
        /// <param name="gamerIndate">게이머 inDate</param>
        /// <param name="matchType">매치 타입</param>
        /// <param name="matchModeType">매치 모드</param>
        /// <param name="matchCardIndate">카드 ID</param>
        /// <param name="limit">한 번에 가져올 갯수. 최대 100개</param>
        public BackendReturnObject GetMatchRecord(string gamerIndate, MatchType matchType, MatchModeType matchModeType, string matchCardIndate, int limit)
        {
            // Caller-chosen limit with no offset, so the first page. The limit is not clamped in
            // this class.
            return SendGamerRecordV3Request(gamerIndate, matchType, matchModeType, matchCardIndate, limit, string.Empty).Result;
        }

        /// <summary>
        /// GamerRecordV3를 읽어옵니다.
        /// </summary>
        /// <param name="gamerIndate">게이머 inDate</param>
        /// <param name="matchType">매치 타입</param>
        /// <param name="matchModeType">매치 모드</param>
        /// <param name="matchCardIndate">카드 ID</param>
        /// <param name="limit">한 번에 가져올 갯수. 최대 100개</param>
        /// <param name="offset">이전 결과 컨텐츠 아이디</param>
        /// <param name="callback">콜백</param>
        public async void GetMatchRecord(string gamerIndate, MatchType matchType, MatchModeType matchModeType, string matchCardIndate, int limit, string offset, Backend.BackendCallback callback)
        {
            // async void, so the caller cannot await this. ConfigureAwait(false) lets the callback
            // hand-off below run on a thread-pool thread rather than the caller's context.
            var result = await SendGamerRecordV3Request(gamerIndate, matchType, matchModeType, matchCardIndate, limit, offset).ConfigureAwait(false);

            // The result is passed to Backend.BackendInstance with the callback, instead of
            // invoking the callback directly.
            Backend.BackendInstance(callback, result);
        }

        /// <summary>
        /// GamerRecordV3를 읽어옵니다.
        /// </summary>
        /// <param name="gamerIndate">게이머 inDate</param>
        /// <param name="matchType">매치 타입</param>
        /// <param name="matchModeType">매치 모드</param>
        /// <param name="matchCardIndate">카드 ID</param>
        /// <param name="callback">콜백</param>
        public async void GetMatchRecord(string gamerIndate, MatchType matchType, MatchModeType matchModeType, string matchCardIndate, Backend.BackendCallback callback)
        {
            // Callback form of the default query: limit 10 and an empty offset.
            var result = await SendGamerRecordV3Request(gamerIndate, matchType, matchModeType, matchCardIndate, 10, string.Empty).ConfigureAwait(false);

            Backend.BackendInstance(callback, result);
        }

        /// <summary>
        /// GamerRecordV3를 읽어옵니다.
        /// </summary>
        /// <param name="gamerIndate">게이머 inDate</param>
        /// <param name="matchType">매치 타입</param>
        /// <param name="matchModeType">매치 모드</param>
        /// <param name="matchCardIndate">카드 ID</param>
        /// <param name="limit">한 번에 가져올 갯수. 최대 100개</param>
        /// <param name="callback">콜백</param>
        public async void GetMatchRecord(string gamerIndate, MatchType matchType, MatchModeType matchModeType, string matchCardIndate, int limit, Backend.BackendCallback callback)
        {
            // Callback form with a caller limit and an empty offset.
            var result = await SendGamerRecordV3Request(gamerIndate, matchType, matchModeType, matchCardIndate, limit, string.Empty).ConfigureAwait(false);
            
            Backend.BackendInstance(callback, result);
        }

        /// <summary>
        /// 진행중인 게임이 있는지 확인합니다.
        /// </summary>
        public BackendReturnObject IsGameRoomActivate()
        {
            // Blocking form. It waits on the v2 GET through Task.Result.
            return SendIsGameRoomActivate().Result;
        }
        
        /// <summary>
        /// 진행중인 게임이 있는지 확인합니다.
        /// </summary>
        /// <param name="callback">콜백</param>
        public async void IsGameRoomActivate(Backend.BackendCallback callback)
        {
            // Same request as the blocking form. The result is delivered to the callback through
            // Backend.BackendInstance.
            var result = await SendIsGameRoomActivate().ConfigureAwait(false);
            
            Backend.BackendInstance(callback, result);
        }

        /// <summary>
        /// 진행중인 게임방 목록을 리턴합니다.
        /// </summary>
        public BackendReturnObject GetMatchList()
        {
            // Blocking form of the match list query, which is a v1 GET.
            return SendGetMatchList().Result;
        }

        /// <summary>
        /// 진행중인 게임방 목록을 리턴합니다.
        /// </summary>
        /// <param name="callback">콜백</param>
        public async void GetMatchList(Backend.BackendCallback callback)
        {
            // Callback form of the match list query.
            var result = await SendGetMatchList().ConfigureAwait(false);
            
            Backend.BackendInstance(callback, result);
        }

        /// <summary>
        /// 접속해 있는 이용자의 SessionId로 닉네임을 가져온다.
        /// </summary>
        /// <param name="sessionId">SessionId</param>
        /// <returns>접속이되있는 유저면 닉네임, 그렇지 않으면 빈 문자열</returns>
        public string GetNickNameBySessionId(SessionId sessionId)
        {
            // The lookup is done by the in-game service for sessions it knows about.
            return inGame.GetNickNameBySessionId(sessionId);
        }

        /// <summary>
        /// 내 SessionId 반환
        /// </summary>
        /// <returns>SessionId</returns>
        public SessionId GetMySessionId()
        {
            // Reads SessionId from the in-game service's own info, so it reflects the room-server
            // connection, not the lobby.
            return inGame.GetMyInfo().SessionId;
        }

        /// <summary>
        /// 매치 이벤트
        /// </summary>
        public int Poll()
        {
            // Polls the lobby first and then the room, and returns the sum of both services' Poll
            // values. For example, 2 from the lobby and 3 from the room gives 5.
            int total = 0;

            total += matchMaking.Poll();
            total += inGame.Poll();

            return total;
        }

        /// <summary>
        /// Relay pattern used by every handler below: check the public delegate, and invoke it with
        /// the same args when set. With no subscriber the event is dropped.
        /// </summary>
        private void JoinChannelInMatchMakingServerLoop(JoinChannelEventArgs joinChannelEventArgs)
        {
            if (OnJoinMatchMakingServer != null)
            {
                OnJoinMatchMakingServer(joinChannelEventArgs);
            }
        }

        /// <summary>
        /// Forwards lobby queue responses, including those for RequestMatchMaking and
        /// CancelMatchMaking, to OnMatchMakingResponse.
        /// </summary>
        private void MatchMakingResponseLoop(MatchMakingResponseEventArgs matchMakingResponseEventArgs)
        {
            if (OnMatchMakingResponse != null)
            {
                OnMatchMakingResponse(matchMakingResponseEventArgs);
            }
        }

        /// <summary>
        /// Forwards the lobby channel leave to OnLeaveMatchMakingServer with the original args.
        /// </summary>
        private void LeaveChannelInMatchMakingServerLoop(LeaveChannelEventArgs leaveChannelEventArgs)
        {
            if (OnLeaveMatchMakingServer != null)
            {
                OnLeaveMatchMakingServer(leaveChannelEventArgs);
            }
        }

        /// <summary>
        /// Room creation, invite, invite-response, kick and destroy all share
        /// MatchMakingInteractionEventArgs. They are told apart only by which public delegate is
        /// called.
        /// </summary>
        private void MatchMakingCreateRoomLoop(MatchMakingInteractionEventArgs matchMakingInteractionEventArgs)
        {
            if (OnMatchMakingRoomCreate != null)
            {
                OnMatchMakingRoomCreate(matchMakingInteractionEventArgs);
            }
        }

        private void MatchMakingInviteUserLoop(MatchMakingInteractionEventArgs matchMakingInteractionEventArgs)
        {
            if (OnMatchMakingRoomInvite != null)
            {
                OnMatchMakingRoomInvite(matchMakingInteractionEventArgs);
            }
        }

        private void MatchMakingResponseInviteLoop(MatchMakingInteractionEventArgs matchMakingInteractionEventArgs)
        {
            if (OnMatchMakingRoomInviteResponse != null)
            {
                OnMatchMakingRoomInviteResponse(matchMakingInteractionEventArgs);
            }
        }

        private void MatchMakingKickUserLoop(MatchMakingInteractionEventArgs matchMakingInteractionEventArgs)
        {
            if (OnMatchMakingRoomKick != null)
            {
                OnMatchMakingRoomKick(matchMakingInteractionEventArgs);
            }
        }

        /// <summary>
        /// The user list and single-user join/leave use different args types: a list type here, and
        /// a single-gamer type in the next two handlers.
        /// </summary>
        private void MatchMakingUserListInRoomLoop(MatchMakingGamerInfoListInRoomEventArgs matchMakingGamerInfoListInRoomEventArgs)
        {
            if (OnMatchMakingRoomUserList != null)
            {
                OnMatchMakingRoomUserList(matchMakingGamerInfoListInRoomEventArgs);
            }
        }

        private void MatchMakingJoinUserInRoomLoop(MatchMakingGamerInfoInRoomEventArgs matchMakingGamerInfoInRoomEventArgs)
        {
            if (OnMatchMakingRoomJoin != null)
            {
                OnMatchMakingRoomJoin(matchMakingGamerInfoInRoomEventArgs);
            }
        }

        private void MatchMakingLeaveUserInRoomLoop(MatchMakingGamerInfoInRoomEventArgs matchMakingGamerInfoInRoomEventArgs)
        {
            if (OnMatchMakingRoomLeave != null)
            {
                OnMatchMakingRoomLeave(matchMakingGamerInfoInRoomEventArgs);
            }
        }

        private void MatchMakingDestroyRoomLoop(MatchMakingInteractionEventArgs matchMakingInteractionEventArgs)
        {
            if (OnMatchMakingRoomDestory != null)
            {
                OnMatchMakingRoomDestory(matchMakingInteractionEventArgs);
            }
        }

        /// <summary>
        /// Raised on the invited user's side. The args carry what AcceptInvitation or
        /// DeclineInvitation need.
        /// </summary>
        private void MatchmakingInvitedRoomLoop(MatchMakingInvitedRoomEventArgs matchMakingInvitedRoomEventArgs)
        {
            if (OnMatchMakingRoomSomeoneInvited != null)
            {
                OnMatchMakingRoomSomeoneInvited(matchMakingInvitedRoomEventArgs);
            }
        }

        private void MatchMakingChatLoop(MatchChatEventArgs matchChatEventArgs)
        {
            if (OnMatchMakingRoomChat != null)
            {
                // Overwrites the incoming args' ChatModeType with All before forwarding. This
                // happens only when a subscriber exists, so without one the args are left
                // unchanged.
                matchChatEventArgs.ChatModeType = MatchChatModeType.All;
                OnMatchMakingRoomChat(matchChatEventArgs);
            }
        }

        /// <summary>
        /// Shares OnException with the in-game path. The delegate call alone does not say which
        /// connection failed.
        /// </summary>
        private void MatchMakingException(System.Exception exception)
        {
            if (OnException != null)
            {
                OnException(exception);
            }
        }

        /// <summary>
        /// The in-game channel join is published as OnSessionJoinInServer, not as
        /// OnJoinMatchMakingServer.
        /// </summary>
        private void JoinChannelInMatchInGameServerLoop(JoinChannelEventArgs joinChannelEventArgs)
        {
            if (OnSessionJoinInServer != null)
            {
                OnSessionJoinInServer(joinChannelEventArgs);
            }
        }

        /// <summary>
        /// Converts a channel-level leave into the session-leave shape expected by
        /// OnLeaveInGameServer. The args are built only when a subscriber exists.
        /// </summary>
        private void LeaveChannelInMatchInGameServerLoop(LeaveChannelEventArgs leaveChannelEventArgs)
        {
            if (OnLeaveInGameServer != null)
            {
                MatchInGameSessionEventArgs matchInGameSessionEventArgs = new MatchInGameSessionEventArgs();
                // Category and Reason are copied from the leave args' ErrInfo into the session
                // args.
                matchInGameSessionEventArgs.ErrInfo = leaveChannelEventArgs.ErrInfo.Category;
                matchInGameSessionEventArgs.Reason = leaveChannelEventArgs.ErrInfo.Reason;
                // A new, empty MatchUserGameRecord is attached, so subscribers receive an empty
                // record rather than null on this path.
                matchInGameSessionEventArgs.GameRecord = new MatchUserGameRecord();
                OnLeaveInGameServer(matchInGameSessionEventArgs);
            }
        }

        private void MatchInGameSessionListLoop(MatchInGameSessionListEventArgs matchInGameSessionListEventArgs)
        {
            if (OnSessionListInServer != null)
            {
                OnSessionListInServer(matchInGameSessionListEventArgs);
            }
        }

        private void MatchInGameAccessLoop(MatchInGameSessionEventArgs matchInGameSessionEventArgs)
        {
            if (OnMatchInGameAccess != null)
            {
                OnMatchInGameAccess(matchInGameSessionEventArgs);
            }
        }

        /// <summary>
        /// A session leave reported by the room server uses the same delegate as a channel drop. In
        /// this case the args are passed through unchanged.
        /// </summary>
        private void MatchInGameLeaveSessionLoop(MatchInGameSessionEventArgs matchInGameSessionEventArgs)
        {
            if (OnLeaveInGameServer != null)
            {
                OnLeaveInGameServer(matchInGameSessionEventArgs);
            }
        }

        /// <summary>
        /// Session online and offline notices go to separate delegates.
        /// </summary>
        private void MatchInGameOnlineSessionLoop(MatchInGameSessionEventArgs matchInGameSessionEventArgs)
        {
            if (OnSessionOnline != null)
            {
                OnSessionOnline(matchInGameSessionEventArgs);
            }
        }

        private void MatchInGameOfflineSessionLoop(MatchInGameSessionEventArgs matchInGameSessionEventArgs)
        {
            if (OnSessionOffline != null)
            {
                OnSessionOffline(matchInGameSessionEventArgs);
            }
        }

        /// <summary>
        /// Announces a super-gamer change. IsSuperGamer reads the service's state.
        /// </summary>
        private void MatchInGameChangeSuperGamerLoop(MatchInGameChangeSuperGamerEventArgs matchInGameChangeSuperGamerEventArgs)
        {
            if (OnChangeSuperGamer != null)
            {
                OnChangeSuperGamer(matchInGameChangeSuperGamerEventArgs);
            }
        }

        /// <summary>
        /// The match start carries no args, so the delegate is invoked with none.
        /// </summary>
        private void MatchInGameStartLoop()
        {
            if (OnMatchInGameStart != null)
            {
                OnMatchInGameStart();
            }
        }

        /// <summary>
        /// Delivers the match outcome. It follows a MatchEnd call on the in-game connection.
        /// </summary>
        private void MatchResultLoop(MatchResultEventArgs matchResultEventArgs)
        {
            if (OnMatchResult != null)
            {
                OnMatchResult(matchResultEventArgs);
            }
        }

        /// <summary>
        /// Delivers data relayed through the room, sent with SendDataToInGameRoom.
        /// </summary>
        private void MatchRelayLoop(MatchRelayEventArgs matchRelayEventArgs)
        {
            if (OnMatchRelay != null)
            {
                OnMatchRelay(matchRelayEventArgs);
            }
        }

        /// <summary>
        /// In-game chat is forwarded with the mode it arrived with, unlike lobby chat.
        /// </summary>
        private void MatchInGameChatLoop(MatchChatEventArgs matchChatEventArgs)
        {
            if (OnMatchChat != null)
            {
                OnMatchChat(matchChatEventArgs);
            }
        }

        private void MatchInGameException(System.Exception exception)
        {
            if (OnException != null)
            {
                OnException(exception);
            }
        }

        /// <summary>
        /// Builds a failed BackendReturnObject on a Task.Run task, so validation errors reach
        /// callers through the same task path as HTTP results. The error code is
        /// "MatchModeTypeError", the status is 406, and the message is the text given by the
        /// caller. This is used for all three checks in SendGamerRecordV3Request.
        /// </summary>
        private async System.Threading.Tasks.Task<BackendReturnObject> CreateMatchModeTypeError(string errorInfo)
        {
            var errSleep = await System.Threading.Tasks.Task.Run(() =>
            {
                BackendReturnObject bro = new BackendReturnObject();
                bro.SetErrorCode("MatchModeTypeError");
                bro.SetMessage(errorInfo);
                bro.SetStatusCode(406);

                return bro;
            }).ConfigureAwait(false);

            return errSleep;
        }

        private async System.Threading.Tasks.Task<BackendReturnObject> SendGamerRecordV3Request(string gamerIndate, MatchType matchType, MatchModeType matchModeType, string matchCardIndate, int limit, string offset)
        {
            // Rejects NONE and any value whose byte is above Point's. This relies on Point being
            // the highest valid MatchType.
            if (matchType == MatchType.NONE || (byte) matchType > (byte) MatchType.Point)
            {
                return await CreateMatchModeTypeError("Invalid match type").ConfigureAwait(false);
            }

            // Rejects NONE and any value whose byte is above TeamOnTeam's. This relies on
            // TeamOnTeam being the highest valid mode.
            if (matchModeType == MatchModeType.NONE || (byte) matchModeType > (byte) MatchModeType.TeamOnTeam)
            {
                return await CreateMatchModeTypeError("Invalid match mode type").ConfigureAwait(false);
            }

            // MMR combined with Melee is refused before any request is sent. For example, (MMR,
            // Melee) returns a 406 error, while (MMR, OneOnOne) continues.
            if (matchType == MatchType.MMR && matchModeType == MatchModeType.Melee)
            {
                return await CreateMatchModeTypeError("MMR 매치 타입은 Melee 매치모드타입을 선택할 수 없습니다.").ConfigureAwait(false);
            }

            // An empty offset, as passed by the overloads without one, is replaced with null
            // before formatting.
            if (offset == string.Empty)
            {
                offset = null;
            }

            // Both strings stay empty if no case below matches.
            string matchTypeStr = "";
            string matchModeStr = "";

            switch (matchType)
            {
                // Match types map to lowercase words that go straight into the request URL.
                case MatchType.Random: matchTypeStr = "random"; break;
                case MatchType.MMR: matchTypeStr    = "mmr"; break;
                case MatchType.Point: matchTypeStr  = "point"; break;
            }
            
            switch (matchModeType)
            {
                // The mode strings mix case: "melee" is lowercase, while the other two are in
                // PascalCase. They go into the URL exactly as written.
                case MatchModeType.Melee:      matchModeStr = "melee";      break;
                case MatchModeType.OneOnOne:   matchModeStr = "OneOnOne";   break;
                case MatchModeType.TeamOnTeam: matchModeStr = "TeamOnTeam"; break;
            }
            
            // Format arguments in order: gamer inDate, type string, mode string, card inDate,
            // limit and offset. This order has to match the placeholders in GAMER_RECORD_V3_URL.
            string methodUri = string.Format(BackendChart.GAMER_RECORD_V3_URL, gamerIndate, matchTypeStr, matchModeStr, matchCardIndate, limit, offset);

            // The record request goes out as a v3 GET, and its result is returned as is.
            var result = await BackendEngine.GetInstance.GET(methodUri, VersionType.v3).ConfigureAwait(false);
            
            return result;
        }

        private async System.Threading.Tasks.Task<BackendReturnObject> SendIsGameRoomActivate()
        {
            // The active-room check is a v2 GET on a fixed URL with no parameters.
            var result = await BackendEngine.GetInstance.GET(BackendChart.CHECK_ACTIVATE_GAME_ROOM_URL, VersionType.v2).ConfigureAwait(false);
            
            return result;
        }
        
        private async System.Threading.Tasks.Task<BackendReturnObject> SendGetMatchList()
        {
            // The match list is a v1 GET on a fixed URL with no parameters.
            var result = await BackendEngine.GetInstance.GET(BackendChart.GET_MATCH_LIST, VersionType.v1).ConfigureAwait(false);
            
            return result;
        }
    }
}
