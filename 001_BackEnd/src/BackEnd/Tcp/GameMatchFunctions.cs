namespace BackEnd.Tcp
{
    using System;
    using BackEnd.Utils;
    using Api;
    using Authentication;
    using BackendRequests;
    using ChatClient;
    using RequestBuilders;
    using RequestSigning;
    using RequestUtilities;
    using HttpMethods;

    /// <summary>
    /// 게임에서 사용하시는 Class 입니다.
    /// </summary>
    public class GameMatchFunctions : Singleton<GameMatchFunctions>

    {
        /// <summary>
        /// InGame 서버에 Join이 성공했을 경우 발생합니다.
        /// </summary>
        public JoinChannelEventHandler OnSessionJoinInServer;

        /// <summary>
        /// SessionList를 호출한 결과를 전달하는 이벤트 핸들러입니다.
        /// </summary>
        public MatchInGameSessionListEventHandler OnSessionListInServer;

        /// <summary>
        /// 다른 세션의 게임 방 입장 정보를 전달하는 이벤트 핸들러입니다.
        /// </summary>
        public MatchInGameAccessEventHandler OnMatchInGameAccess;

        /// <summary>
        /// 다른 세션이 Leave할 경우, 해당 내용을 전달하는 이벤트 핸들러입니다.
        /// </summary>
        public MatchInGameLeaveSessionEventHandler OnLeaveInGameServer;

        /// <summary>
        /// 다른 세션이 Online 할 경우, 해당 내용을 전달하는 이벤트 핸들러입니다.
        /// </summary>
        public MatchInGameOnlineSessionEventHandler OnSessionOnline;

        /// <summary>
        /// 다른 세션이 Offline 할 경우, 해당 내용을 전달하는 이벤트 핸들러입니다.
        /// </summary>
        public MatchInGameOfflineSessionEventHandler OnSessionOffline;

        /// <summary>
        /// SuperGamer가 이양되었을 경우 전달하는 이벤트 핸들러입니다.
        /// </summary>
        public MatchInGameChangeSuperGamerEventHandler OnChangeSuperGamer;

        /// <summary>
        /// 모든 게이머가 게임에 접속하여 게임 시작을 알려주는 이벤트 핸들러입니다.
        /// </summary>
        public MatchInGameStartEventHandler OnMatchInGameStart;

        /// <summary>
        /// 게임 결과를 전달할 이벤트 핸들러입니다.
        /// </summary>
        public MatchResultEventHandler OnMatchResult;

        /// <summary>
        /// 게임 방 내부에서 사용할 Relay 함수에서 메시지를 수신했을 경우 전달할 이벤트 핸들러 입니다.
        /// </summary>
        public MatchRelayEventHandler OnMatchRelay;

        /// <summary>
        /// 게임 방 내부에서 수신한 채팅 메시지를 전달하는 이벤트 핸들러입니다.
        /// </summary>
        public MatchChatEventHandler OnMatchChat;

        /// <summary>
        /// MatchMaking에 Join이 성공했을 경우 발생합니다.
        /// </summary>
        public JoinChannelEventHandler OnJoinMatchMakingServer;

        /// <summary>
        /// MatchMaking에 Leave가 실행되었을 경우 발생합니다.
        /// </summary>
        public LeaveChannelEventHandler OnLeaveMatchMakingServer;

        /// <summary>
        /// 매치메이킹 호출에 대한 응답입니다
        /// </summary>
        public MatchMakingResponseEventHandler OnMatchMakingResponse;

        /// <summary>
        /// CreateRoom에 대한 응답입니다
        /// </summary>
        public MatchMakingCreateRoomEventHandler OnMatchMakingRoomCreate;

        /// <summary>
        /// InviteUser에 대한 초대 요청에 대한 응답입니다
        /// </summary>
        public MatchMakingInviteUserEventHandler OnMatchMakingRoomInvite;

        /// <summary>
        /// 초대 수락 및 거절 요청에 대한 응답입니다
        /// </summary>
        public MatchMakingResponseInviteEventHandler OnMatchMakingRoomInviteResponse;

        /// <summary>
        /// KickUser에 대한 응답입니다
        /// </summary>
        public MatchMakingKickUserEventHandler OnMatchMakingRoomKick;

        /// <summary>
        /// 매치메이킹 방의 유저 목록에 대한 응답입니다
        /// </summary>
        public MatchMakingUserListInRoomEventHandler OnMatchMakingRoomUserList;

        /// <summary>
        /// 매치메이킹 방에 세션이 입장했을때 받는 응답입니다
        /// </summary>
        public MatchMakingJoinUserInRoomEventHandler OnMatchMakingRoomJoin;

        /// <summary>
        /// 매치메이킹 방에 세션이 퇴장했을때 받는 응답입니다
        /// </summary>
        public MatchMakingLeaveUserInRoomEventHandler OnMatchMakingRoomLeave;

        /// <summary>
        /// 매치메이킹 방이 파괴되어 받은 응답입니다
        /// </summary>
        public MatchMakingDestoryRoomEventHandler OnMatchMakingRoomDestory;

        /// <summary>
        /// MatchMaking 서버에 누군가 나에게 초대요청을 했을 경우 전달하는 이벤트 핸들러입니다.
        /// </summary>
        public MatchMakingInvitedRoomEventHandler OnMatchMakingRoomSomeoneInvited;

        /// <summary>
        /// MatchMaking 방에서 수신한 채팅 메시지를 전달하는 이벤트 핸들러입니다.
        /// </summary>
        public MatchChatEventHandler OnMatchMakingRoomChat;

        private readonly TcpSessionClient MatchMakingServer;
        private readonly TcpSessionClient InGameServer;

        private AuthClientInfo authInfo;

        /// <summary>
        /// 클라이언트에서 서버로의 비동기 호출 도중 Exception이 발생할 경우 사용됩니다.
        /// OnException 이벤트 핸들러가 정의되었을 경우, OnException으로 Exception을 전달합니다.
        /// </summary>
        public ExceptionEventHandler OnException;

        #region Function Wrapper
        /// <summary>
        /// InGame 서버에 등록된 GameRoom에 참가합니다.
        /// </summary>
        /// <param name="serverAddress">Backend.Match의 GetGameServerAddress 함수를 통해 알아낸 Address</param>
        /// <param name="serverPort">Backend.Match의 GetGameServerAddress 함수를 통해 알아낸 Port</param>
        /// <param name="isReconnect">재접속 여부</param>
        /// <param name="errorInfo">에러</param>
        /// <returns></returns>
        public bool JoinGameServer(string serverAddress, ushort serverPort, bool isReconnect, out ErrorInfo errorInfo)
        {
            // The timestamp is read once and used both as ClientDate and inside the signature, so
            // the two values always match. Reading the clock twice could sign a different time
            // than the one sent.
            var now = RequestHelper.GetUtcTimestamp();
            // The token is re-read from TokenStore on every join rather than kept from
            // construction. A join after the token has been refreshed therefore carries the
            // current token.
            this.authInfo.AccessToken = TokenStore.accessToken;
            this.authInfo.ClientDate = now;
            // The signature covers the session key, the STREAM method, the relay URL and the same
            // timestamp. Changing any of these without changing the other side makes the join's
            // auth data disagree.
            this.authInfo.Signature = RequestSigner.ComputeSortedSignature(RequestHelper.GetSessionKey(), HttpMethod2.STREAM, EndpointRegistry.GetRelayUrl, now);

            // AuthInfo gets a clone of the shared authInfo because the fields above are
            // overwritten on every join. The clone keeps this request's token, date and signature
            // fixed even if JoinMatchMakingServer later mutates authInfo.
            TcpClientJoinArgs tcpClientJoinArgs = new TcpClientJoinArgs
            {
                ServerAddress = serverAddress,
                ServerPort = serverPort,
                ChannelUUID = string.Empty,
                AuthInfo = this.authInfo.Clone() as AuthClientInfo,
                ChannelType = ChannelType.Public,
                connectionKind = ServiceKinds.ChannelType2.MatchInGame,
                IsReconnect = isReconnect
            };

            // An out parameter must be assigned on every path, so it is set here before Connect
            // fills it.
            errorInfo = null;
            return InGameServer.Connect(tcpClientJoinArgs, out errorInfo);
        }

        /// <summary>
        /// GameServer에 입장한 후, Room에 Access하기 위해 사용합니다.
        /// </summary>
        /// <param name="roomToken">GetGameServerAddress 등을 통해 얻어온 roomToken 정보</param>
        public void JoinGameRoom(string roomToken)
        {
            InGameServer.RequestMatchTextChat(roomToken);
        }

        /// <summary>
        /// GameServer에서 퇴장합니다.
        /// </summary>
        public void LeaveGameServer()
        {
            InGameServer.CloseByUser();
        }

        /// <summary>
        /// 게임을 종료하고 결과를 GameServer로 전달합니다
        /// </summary>
        /// <param name="matchGameResult">게임의 결과를 담은 Class입니다</param>
        public void MatchEnd(MatchGameResult matchGameResult)
        {
            InGameServer.RequestMatchResult(matchGameResult);
        }

        /// <summary>
        /// 게임 방에 있는 모두에게 메시지를 전달합니다.
        /// </summary>
        /// <param name="data">전송할 데이터</param>
        public void SendDataToInGameRoom(byte[] data)
        {
            InGameServer.RequestBinaryRelay(data, 0, data.Length);
        }

        /// <summary>
        /// 게임 방에 있는 모두에게 메시지를 전달합니다.
        /// </summary>
        /// <param name="data">전송할 데이터</param>
        /// <param name="offset">Buffer Index 시작 위치</param>
        /// <param name="length">전송할 길이</param>
        public void SendDataToInGameRoom(byte[] data, int offset, int length)
        {
            InGameServer.RequestBinaryRelay(data, offset, length);
        }

        /// <summary>
        /// 게임 방에서 채팅 기능을 사용합니다.
        /// </summary>
        /// <param name="matchChatModeType"></param>
        /// <param name="message"></param>
        public void ChatToGameRoom(MatchChatModeType matchChatModeType, string message)
        {
            InGameServer.RequestMatchChat(matchChatModeType, message);
        }

        /// <summary>
        /// 게임 서버에 연결되어있는지 확인합니다.
        /// </summary>
        /// <returns></returns>
        public bool IsInGameServerConnect()
        {
            return InGameServer.IsConnected();
        }

        /// <summary>
        /// 해당 유저의 Super Gamer 여부를 확인합니다.
        /// </summary>
        /// <returns></returns>
        public bool IsSuperGamer()
        {
            return InGameServer.IsSuperGamer();
        }

        /// <summary>
        /// 서버와의 지연시간을 확인합니다.
        /// </summary>
        /// <returns></returns>
        public Latency Latency()
        {
            return InGameServer.Latency();
        }

        /// <summary>
        /// MatchMaking 서버에 Join합니다.
        /// </summary>
        /// <param name="errorInfo"></param>
        /// <returns></returns>
        public bool JoinMatchMakingServer(out ErrorInfo errorInfo)
        {
            // This mirrors JoinGameServer, but the signature is computed against the match URL
            // instead of the relay URL. The two joins are not interchangeable.
            var now = RequestHelper.GetUtcTimestamp();
            this.authInfo.AccessToken = TokenStore.accessToken;
            this.authInfo.ClientDate = now;
            this.authInfo.Signature = RequestSigner.ComputeSortedSignature(RequestHelper.GetSessionKey(), HttpMethod2.STREAM, EndpointRegistry.GetMatchUrl, now);

            string MatchingServerAddress = EndpointRegistry.GetMatchMakingHost;
            // The port depends only on the environment suffix. A suffix that starts with "alpha"
            // uses PortRangeEnd, and any other suffix uses PortRangeStart. The check is
            // case-sensitive and uses the default culture's StartsWith.
            ushort MatchingPort = EndpointRegistry.EnvironmentSuffix.StartsWith("alpha") ? EndpointRegistry.PortRangeEnd : EndpointRegistry.PortRangeStart;

            TcpClientJoinArgs tcpClientJoinArgs = new TcpClientJoinArgs
            {
                ServerAddress = MatchingServerAddress,
                ServerPort = MatchingPort,
                ChannelUUID = string.Empty,
                AuthInfo = this.authInfo.Clone() as AuthClientInfo,
                ChannelType = ChannelType.Public,
                connectionKind = ServiceKinds.ChannelType2.MatchMaking,
                IsReconnect = false
            };

            errorInfo = null;
            return MatchMakingServer.Connect(tcpClientJoinArgs, out errorInfo);
        }

        /// <summary>
        /// 매치메이킹 서버에서 퇴장합니다.
        /// </summary>
        public void LeaveMatchMakingServer()
        {
            MatchMakingServer.CloseByUser();
        }

        /// <summary>
        /// MatchMaking 서버에 Match 등록을 요청합니다.
        /// </summary>
        /// <param name="matchType">게임 타입</param>
        /// <param name="matchModeType">게임 모드 타임</param>
        /// <param name="matchCardIndate">MatchCard Rowindate</param>
        public void RequestMatchMaking(MatchType matchType, MatchModeType matchModeType, string matchCardIndate)
        {
            MatchMakingServer.RequestMatch(matchType, matchModeType, matchCardIndate);
        }

        /// <summary>
        /// MatchMaking 서버에  Match 등록 취소를 요청합니다.
        /// </summary>
        public void CancelMatchMaking()
        {
            MatchMakingServer.RequestRoomList();
        }

        /// <summary>
        /// MatchMaking 서버에 방 직접 생성을 요청합니다.
        /// </summary>
        public void CreateMatchRoom()
        {
            MatchMakingServer.RequestRoomInfo();
        }

        /// <summary>
        /// MatchMaking 서버에 LeaveSession을 요청합니다.
        /// </summary>
        public void LeaveMatchRoom()
        {
            MatchMakingServer.RequestMatchGameEnd();
        }

        /// <summary>
        /// MatchMaking 서버에 세션을 방에 초대합니다.
        /// </summary>
        /// <param name="nickName">초대할 유저의 닉네임</param>
        public void InviteUser(string nickName)
        {
            MatchMakingServer.RequestRoomToken(nickName);
        }

        /// <summary>
        /// MatchMaking 서버에 세션을 방에 수락합니다.
        /// </summary>
        /// <param name="roomId">SessionId</param>
        /// <param name="roomToken">Room Token</param>
        public void AcceptInvitation(SessionId roomId, string roomToken)
        {
            MatchMakingServer.RequestInviteUser(roomId, roomToken);
        }

        /// <summary>
        /// MatchMaking 서버에 세션을 방에 거절합니다.
        /// </summary>
        /// <param name="roomId">SessionId</param>
        /// <param name="roomToken">Room Token</param>
        public void DeclineInvitation(SessionId roomId, string roomToken)
        {
            MatchMakingServer.RequestKickUser(roomId, roomToken);
        }

        /// <summary>
        /// MatchMaking 방에서 특정 유저를 추방합니다
        /// </summary>
        /// <param name="nickName">추방을 당한 유저의 닉네임</param>
        public void KickUser(string nickName)
        {
            MatchMakingServer.RequestJoinRoom(nickName);
        }

        /// <summary>
        /// MatchMaking 방에서 채팅 기능을 지원합니다.
        /// </summary>
        /// <param name="msg">전달할 메시지</param>
        public void ChatToMatchRoom(string msg)
        {
            MatchMakingServer.RequestMatchChat(MatchChatModeType.All, msg);
        }

        /// <summary>
        /// 매치 서버에 연결되어있는지 확인합니다.
        /// </summary>
        /// <returns></returns>
        public bool IsMatchServerConnect()
        {
            return MatchMakingServer.IsConnected();
        }
        #endregion

        #region Function
        public GameMatchFunctions()
        {
            OnSessionJoinInServer = null;
            OnSessionListInServer = null;
            OnMatchInGameAccess = null;
            OnLeaveInGameServer = null;
            OnSessionOnline = null;
            OnSessionOffline = null;
            OnChangeSuperGamer = null;
            OnMatchInGameStart = null;
            OnMatchResult = null;
            OnMatchRelay = null;
            OnMatchChat = null;

            OnJoinMatchMakingServer = null;
            OnLeaveMatchMakingServer = null;
            OnMatchMakingResponse = null;
            OnMatchMakingRoomCreate = null;
            OnMatchMakingRoomInvite = null;
            OnMatchMakingRoomInviteResponse = null;
            OnMatchMakingRoomKick = null;
            OnMatchMakingRoomUserList = null;
            OnMatchMakingRoomJoin = null;
            OnMatchMakingRoomLeave = null;
            OnMatchMakingRoomDestory = null;
            OnMatchMakingRoomSomeoneInvited = null;
            OnMatchMakingRoomChat = null;

            // Each server gets its own TcpSessionClient, marked with its connection kind. Both
            // live as long as this singleton, since the fields are readonly.
            MatchMakingServer = new TcpSessionClient(ServiceKinds.ChannelType2.MatchMaking);
            InGameServer = new TcpSessionClient(ServiceKinds.ChannelType2.MatchInGame);
            OnException = null;

            // Only the fields that never change are filled here. Token, date and signature are set
            // per join.
            authInfo = new AuthClientInfo()
            {
                ClientAppId = Backend.AppConfig.Config.clientAppID,
                OsVersion = Backend.AppConfig.OsVersion,
                Device = Backend.AppConfig.DeviceModel,
                SDKVersion = Backend.AppConfig.SdkVersion
            };

            // Each internal client event goes to a private handler rather than straight to the
            // public field. Game code can then assign or replace the public handler at any time
            // without re-subscribing.
            MatchMakingServer.JoinChannel += OnJoinMatchMakingServerHandler;
            MatchMakingServer.MatchMakingResponse += OnMatchMakingResponseHandler;
            MatchMakingServer.LeaveChannel += OnLeaveMatchMakingServerHandler;
            MatchMakingServer.MatchMakingCreateRoom += OnMatchMakingRoomCreateHandler;
            MatchMakingServer.MatchMakingInviteUser += OnMatchMakingRoomInviteHandler;
            MatchMakingServer.MatchMakingResponseInvite += OnMatchMakingRoomInviteResponseHandler;
            MatchMakingServer.MatchMakingKickUser += OnMatchMakingRoomKickHandler;
            MatchMakingServer.MatchMakingUserList += OnMatchMakingRoomUserListHandler;
            MatchMakingServer.MatchMakingJoinUser += OnMatchMakingRoomJoinHandler;
            MatchMakingServer.MatchMakingLeaveUser += OnMatchMakingRoomLeaveHandler;
            MatchMakingServer.MatchMakingDestroyRoom += OnMatchMakingRoomDestoryHandler;
            MatchMakingServer.MatchMakingInvitedRoom += OnMatchMakingRoomSomeoneInvitedHandler;
            MatchMakingServer.MatchChat += OnMatchMakingRoomChatHandler;

            // Both clients report exceptions through the same OnException, so a handler cannot
            // tell from this path which server raised it.
            MatchMakingServer.ExceptionRaised += OnExceptionHandler;


            InGameServer.JoinChannel += OnSessionJoinInServerHandler;
            InGameServer.LeaveChannel += OnLeaveInGameServerHandler;
            InGameServer.MatchInGameSessionList += OnSessionListInServerHandler;
            InGameServer.MatchInGameAccess += OnMatchInGameAccessHandler;
            // Both LeaveChannel and MatchInGameLeave reach OnLeaveInGameServer. The game receives
            // its own disconnect and other sessions' leaves through one handler.
            InGameServer.MatchInGameLeave += OnMatchInGameLeaveHandler;
            InGameServer.MatchInGameOnline += OnSessionOnlineHandler;
            InGameServer.MatchInGameOffline += OnSessionOfflineHandler;
            InGameServer.MatchInGameSuperGamer += OnChangeSuperGamerHandler;
            InGameServer.MatchInGameStart += OnMatchInGameStartHandler;
            InGameServer.MatchResult += OnMatchResultHandler;
            InGameServer.MatchRelay += OnMatchRelayHandler;
            InGameServer.MatchChat += OnMatchChatHandler;
            InGameServer.ExceptionRaised += OnExceptionHandler;
        }

        /// <summary>
        /// Match Server에서 받아온 sessionId에 해당하는 유저의 NickName을 얻습니다.
        /// </summary>
        /// <param name="sessionId">원하는 유저의 sessionId</param>
        /// <returns></returns>
        public string GetNickNameBySessionId(SessionId sessionId)
        {
            return InGameServer.RequestNickName(sessionId);
        }

        /// <summary>
        /// 내 세션아이디를 얻어옵니다.
        /// </summary>
        /// <returns></returns>
        public SessionId GetMySessionId()
        {
            // LocalSessionInfo comes from the in-game client, so this reflects the in-game
            // connection rather than the matchmaking one.
            return InGameServer.LocalSessionInfo().SessionId;
        }

        /// <summary>
        /// MatchMaking Server와 InGame Server의 이벤트 큐를 처리합니다.
        /// </summary>
        /// <returns>MatchMaking Server와 InGame Server의 이벤트 큐 갯수의 합</returns>
        public int Poll()
        {
            // Events are processed only when Poll is called, so handlers run on the caller's
            // thread. The matchmaking queue is drained before the in-game queue on each call.
            int count = 0;
            count = MatchMakingServer.ProcessUpdate();
            count += InGameServer.ProcessUpdate();
            // This is the sum of what both ProcessUpdate calls return. For example, 2 matchmaking
            // events and 3 in-game events give 5.
            return count;
        }
        #endregion

        #region Send To Server - MatchMaking
        /// <summary>
        /// 게임서버의 매치카드 리스트 정보를 불러옵니다.
        /// </summary>
        /// <returns></returns>
        public BackendReturnObject GetMatchList()
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetMatchList, null), true);
        }

        /// <summary>
        /// 게임서버의 매치카드 리스트 정보를 불러옵니다.
        /// </summary>
        /// <returns></returns>
        public void GetMatchList(Backend.BackendCallback backendCallback)
        {
            // The lambda adapts the typed async callback to the non-generic BackendCallback the
            // caller passed in.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetMatchList, null), (callback) => backendCallback(callback), true);
        }

        /// <summary>
        /// 게이머의 게임결과이력을 Rowindate DESC 로 정렬해 불러옵니다.
        /// </summary>
        /// <param name="gamerIndate">불러오고 싶은 게이머의 gamerIndate</param>
        /// <param name="matchType">matchType</param>
        /// <param name="matchModeType">matchModeType</param>
        /// <param name="matchCardIndate">매치 카드 or Rowindate</param> 
        /// <returns></returns>
        public BackendReturnObject GetMatchRecord(string gamerIndate, MatchType matchType, MatchModeType matchModeType, string matchCardIndate, int limit, string offset)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(GetChartContentParams(gamerIndate, matchType, matchModeType, matchCardIndate, limit, offset), true);
        }


        /// <summary>
        /// 게이머의 게임결과이력을 Rowindate DESC 로 정렬해 불러옵니다.
        /// </summary>
        /// <param name="gamerIndate">불러오고 싶은 게이머의 gamerIndate</param>
        /// <param name="matchType">matchType</param>
        /// <param name="matchModeType">matchModeType</param>
        /// <param name="matchCardIndate">매치 카드 or Rowindate</param>
        /// <returns></returns>
        public BackendReturnObject GetMatchRecord(string gamerIndate, MatchType matchType, MatchModeType matchModeType, string matchCardIndate)
        {
            // The overloads without a limit use 10 records and no offset, so they return the first
            // page.
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(GetChartContentParams(gamerIndate, matchType, matchModeType, matchCardIndate, 10, string.Empty), true);
        }

        /// <summary>
        /// 게이머의 게임결과이력을 Rowindate DESC 로 정렬해 불러옵니다.
        /// </summary>
        /// <param name="gamerIndate">불러오고 싶은 게이머의 gamerIndate</param>
        /// <param name="matchType">matchType</param>
        /// <param name="matchModeType">matchModeType</param>
        /// <param name="matchCardIndate">매치 카드 or Rowindate</param>
        /// <param name="limit">최대 조회 개수</param>
        /// <returns></returns>
        public BackendReturnObject GetMatchRecord(string gamerIndate, MatchType matchType, MatchModeType matchModeType, string matchCardIndate, int limit)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(GetChartContentParams(gamerIndate, matchType, matchModeType, matchCardIndate, limit, string.Empty), true);
        }

        /// <summary>
        /// 게이머의 게임결과이력을 Rowindate DESC 로 정렬해 불러옵니다.
        /// </summary>
        /// <param name="gamerIndate">불러오고 싶은 게이머의 gamerIndate</param>
        /// <param name="matchType">matchType</param>
        /// <param name="matchModeType">matchModeType</param>
        /// <param name="matchCardIndate">매치 카드 or Rowindate</param>
        /// <param name="backendCallback">콜백</param>
        /// <returns></returns>
        public void GetMatchRecord(string gamerIndate, MatchType matchType, MatchModeType matchModeType, string matchCardIndate, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(GetChartContentParams(gamerIndate, matchType, matchModeType, matchCardIndate, 10, string.Empty), backendCallback, true);
        }

        /// <summary>
        /// 게이머의 게임결과이력을 Rowindate DESC 로 정렬해 불러옵니다.
        /// </summary>
        /// <param name="gamerIndate">불러오고 싶은 게이머의 gamerIndate</param>
        /// <param name="matchType">matchType</param>
        /// <param name="matchModeType">matchModeType</param>
        /// <param name="matchCardIndate">매치 카드 or Rowindate</param>
        /// <param name="limit">최대 조회 개수</param>
        /// <param name="backendCallback">콜백</param>
        /// <returns></returns>
        public void GetMatchRecord(string gamerIndate, MatchType matchType, MatchModeType matchModeType, string matchCardIndate, int limit, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(GetChartContentParams(gamerIndate, matchType, matchModeType, matchCardIndate, limit, string.Empty), backendCallback, true);
        }

        /// <summary>
        /// 게이머의 게임결과이력을 Rowindate DESC 로 정렬해 불러옵니다.
        /// </summary>
        /// <param name="gamerIndate">불러오고 싶은 게이머의 gamerIndate</param>
        /// <param name="matchType">matchType</param>
        /// <param name="matchModeType">matchModeType</param>
        /// <param name="matchCardIndate">매치 카드 or Rowindate</param>
        /// <param name="limit">최대 조회 개수</param>
        /// <param name="offset">이 값 보다 Rowindate가 더 낮은 기록을 제한수만큼 가져옵니다</param>
        /// <param name="backendCallback">콜백</param>
        /// <returns></returns>
        public void GetMatchRecord(string gamerIndate, MatchType matchType, MatchModeType matchModeType, string matchCardIndate, int limit, string offset, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(GetChartContentParams(gamerIndate, matchType, matchModeType, matchCardIndate, limit, offset), backendCallback, true);
        }

        /// <summary>
        /// Builds the signed request shared by every GetMatchRecord overload. Bad arguments do not
        /// throw to the caller; they come back as a local 400 error request, which the sender then
        /// handles like any other response.
        /// </summary>
        private SignedRequest GetChartContentParams(string gamerIndate, MatchType matchType, MatchModeType matchModeType, string matchCardIndate, int limit, string offset)
        {
            try
            {
                // MatchType is accepted only when it is above None and no higher than Point. This
                // relies on the enum's declared order, so adding a member after Point makes it
                // invalid here until this bound changes.
                if (matchType == MatchType.None || matchType > MatchType.Point)
                {
                    throw new Exception("Invalid match type");
                }

                // The same ordering rule applies to MatchModeType: valid values run from above
                // None up to and including TeamOnTeam.
                if (matchModeType == MatchModeType.None || matchModeType > MatchModeType.TeamOnTeam)
                {
                    throw new Exception("Invalid match mode type");
                }

                // MMR combined with Melee is rejected locally before any request is built.
                if (matchType == MatchType.MMR && matchModeType == MatchModeType.Melee)
                {
                    throw new Exception("MMR 매치 타입은 Melee 매치모드타입을 선택할 수 없습니다.");
                }

                // An empty offset is sent as null, so "no offset" has a single form in the
                // request. The overloads without an offset pass string.Empty and rely on this
                // step.
                if (offset == string.Empty)
                {
                    offset = null;
                }

                // These fallbacks stay empty only if the enum checks above are loosened. Every
                // value that passes those checks maps to a string below.
                string _matchType = "";
                string _matchModeType = "";
                switch (matchType)
                {
                    case MatchType.Random:
                        _matchType = "random";
                        break;
                    case MatchType.MMR:
                        _matchType = "mmr";
                        break;
                    case MatchType.Point:
                        _matchType = "point";
                        break;
                }

                switch (matchModeType)
                {
                    // The mode strings are mixed case: "melee" is lower case, while "OneOnOne" and
                    // "TeamOnTeam" are Pascal case. They are sent exactly as written.
                    case MatchModeType.Melee:
                        _matchModeType = "melee";
                        break;
                    case MatchModeType.OneOnOne:
                        _matchModeType = "OneOnOne";
                        break;
                    case MatchModeType.TeamOnTeam:
                        _matchModeType = "TeamOnTeam";
                        break;
                }

                // The argument order here must match the order EndpointRegistry.GetMatchRecord
                // expects: gamer, type, mode, card, limit, offset.
                return RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetMatchRecord, new object[] { gamerIndate, _matchType, _matchModeType, matchCardIndate, limit, offset });
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(EndpointRegistry.GetMatchRecord, 400, "BadRequestException", e.Message);
            }

        }

        /// <summary>
        /// 게임룸 활성화 여부 확인 함수입니다.
        /// </summary>
        public BackendReturnObject IsGameRoomActivate()
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.IsGameRoomActivate, null), true);
        }

        /// <summary>
        /// 게임룸 활성화 여부 확인 함수입니다.
        /// </summary>
        public void IsGameRoomActivate(Backend.BackendCallback backendCallback)
        {
            // This uses the same adapter as the callback form of GetMatchList.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.IsGameRoomActivate, null), (callback) => backendCallback(callback), true);
        }
        #endregion

        #region OnHandler - MatchMaking
        private void OnJoinMatchMakingServerHandler(JoinChannelEventArgs args)
        {
            // Every forwarding handler below checks for null first. An event that arrives with no
            // game handler assigned is dropped, not queued.
            if (this.OnJoinMatchMakingServer != null)
            {
                this.OnJoinMatchMakingServer(args);
            }
        }

        private void OnMatchMakingResponseHandler(MatchMakingResponseEventArgs args)
        {
            if (OnMatchMakingResponse != null)
            {
                OnMatchMakingResponse(args);
            }
        }

        private void OnLeaveMatchMakingServerHandler(LeaveChannelEventArgs args)
        {
            if (this.OnLeaveMatchMakingServer != null)
            {
                this.OnLeaveMatchMakingServer(args);
            }
        }

        private void OnMatchMakingRoomCreateHandler(MatchMakingInteractionEventArgs args)
        {
            if (this.OnMatchMakingRoomCreate != null)
            {
                this.OnMatchMakingRoomCreate(args);
            }
        }

        private void OnMatchMakingRoomInviteHandler(MatchMakingInteractionEventArgs args)
        {
            if (this.OnMatchMakingRoomInvite != null)
            {
                this.OnMatchMakingRoomInvite(args);
            }
        }

        private void OnMatchMakingRoomInviteResponseHandler(MatchMakingInteractionEventArgs args)
        {
            if (this.OnMatchMakingRoomInviteResponse != null)
            {
                this.OnMatchMakingRoomInviteResponse(args);
            }
        }

        private void OnMatchMakingRoomKickHandler(MatchMakingInteractionEventArgs args)
        {
            if (this.OnMatchMakingRoomKick != null)
            {
                this.OnMatchMakingRoomKick(args);
            }
        }

        private void OnMatchMakingRoomUserListHandler(MatchMakingGamerInfoListInRoomEventArgs args)
        {
            if (this.OnMatchMakingRoomUserList != null)
            {
                this.OnMatchMakingRoomUserList(args);
            }
        }

        private void OnMatchMakingRoomJoinHandler(MatchMakingGamerInfoInRoomEventArgs args)
        {
            if (this.OnMatchMakingRoomJoin != null)
            {
                this.OnMatchMakingRoomJoin(args);
            }
        }

        private void OnMatchMakingRoomLeaveHandler(MatchMakingGamerInfoInRoomEventArgs args)
        {
            if (this.OnMatchMakingRoomLeave != null)
            {
                this.OnMatchMakingRoomLeave(args);
            }
        }

        private void OnMatchMakingRoomDestoryHandler(MatchMakingInteractionEventArgs args)
        {
            if (this.OnMatchMakingRoomDestory != null)
            {
                this.OnMatchMakingRoomDestory(args);
            }
        }

        private void OnMatchMakingRoomSomeoneInvitedHandler(MatchMakingInvitedRoomEventArgs args)
        {
            if (this.OnMatchMakingRoomSomeoneInvited != null)
            {
                this.OnMatchMakingRoomSomeoneInvited(args);
            }
        }

        private void OnMatchMakingRoomChatHandler(MatchChatEventArgs args)
        {
            if (this.OnMatchMakingRoomChat != null)
            {
                // The chat mode is forced to All before forwarding, so the matchmaking room
                // handler never sees another mode. The args are changed only when a handler is
                // assigned.
                args.ChatModeType = MatchChatModeType.All;
                this.OnMatchMakingRoomChat(args);
            }
        }
        #endregion

        #region OnHandler - InGameServer
        private void OnExceptionHandler(Exception exception)
        {
            if (this.OnException != null)
            {
                this.OnException(exception);
            }
        }

        private void OnSessionJoinInServerHandler(JoinChannelEventArgs args)
        {
            if (this.OnSessionJoinInServer != null)
            {
                this.OnSessionJoinInServer(args);
            }
        }

        private void OnLeaveInGameServerHandler(LeaveChannelEventArgs args)
        {
            if (this.OnLeaveInGameServer != null)
            {
                // The channel-leave args are converted into the session-event shape that
                // OnLeaveInGameServer expects. Only the error category and reason are carried
                // over, and GameRecord is a new, empty record.
                MatchInGameSessionEventArgs newMatchInGameSessionEventArgs = new MatchInGameSessionEventArgs();
                // ErrInfo on args is dereferenced without a check, so this path expects
                // LeaveChannel to always supply it.
                newMatchInGameSessionEventArgs.ErrInfo = args.ErrInfo.Category;
                newMatchInGameSessionEventArgs.Reason = args.ErrInfo.Reason;
                newMatchInGameSessionEventArgs.GameRecord = new MatchUserGameRecord();
                this.OnLeaveInGameServer(newMatchInGameSessionEventArgs);
            }
        }

        private void OnSessionListInServerHandler(MatchInGameSessionListEventArgs args)
        {
            if (this.OnSessionListInServer != null)
            {
                this.OnSessionListInServer(args);
            }
        }

        private void OnMatchInGameAccessHandler(MatchInGameSessionEventArgs args)
        {
            if (this.OnMatchInGameAccess != null)
            {
                this.OnMatchInGameAccess(args);
            }
        }

        /// <summary>
        /// Another session leaving the room arrives here already in session-event form and is
        /// passed through unchanged. It uses the same public handler as this client's own channel
        /// leave.
        /// </summary>
        private void OnMatchInGameLeaveHandler(MatchInGameSessionEventArgs args)
        {
            if (this.OnLeaveInGameServer != null)
            {
                this.OnLeaveInGameServer(args);
            }
        }

        private void OnSessionOnlineHandler(MatchInGameSessionEventArgs args)
        {
            if (this.OnSessionOnline != null)
            {
                this.OnSessionOnline(args);
            }
        }

        private void OnSessionOfflineHandler(MatchInGameSessionEventArgs args)
        {
            if (this.OnSessionOffline != null)
            {
                this.OnSessionOffline(args);
            }
        }

        private void OnChangeSuperGamerHandler(MatchInGameChangeSuperGamerEventArgs args)
        {
            if (this.OnChangeSuperGamer != null)
            {
                this.OnChangeSuperGamer(args);
            }
        }

        /// <summary>
        /// The start event carries no arguments; it only signals that the game has begun.
        /// </summary>
        private void OnMatchInGameStartHandler()
        {
            if (this.OnMatchInGameStart != null)
            {
                this.OnMatchInGameStart();
            }
        }

        private void OnMatchResultHandler(MatchResultEventArgs args)
        {
            if (this.OnMatchResult != null)
            {
                this.OnMatchResult(args);
            }
        }

        private void OnMatchRelayHandler(MatchRelayEventArgs args)
        {
            if (this.OnMatchRelay != null)
            {
                this.OnMatchRelay(args);
            }
        }

        private void OnMatchChatHandler(MatchChatEventArgs args)
        {
            if (this.OnMatchChat != null)
            {
                this.OnMatchChat(args);
            }
        }
        #endregion
    }
}
