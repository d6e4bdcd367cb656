using System;
using BackEnd;
using BackEnd.Utils;
using BackEnd.Socketio;
using BackEnd.Socketio;
using Authentication;

namespace BackEnd.Functions
{
	/// <summary>
	/// Singleton facade over one BackendSocketIo connection that relays every socket callback to
	/// the public delegates below, so game code subscribes here and never holds the socket itself.
	/// </summary>
	public class RTNotification : Singleton<RTNotification>
	{
		/// <summary>
		/// Each public delegate may be left null; every relay method uses ?.Invoke, so an
		/// unsubscribed event is dropped silently rather than throwing.
		/// </summary>
		public OnException OnException;
		public OnDisconnect OnDisConnect;
        public OnReconnectFailed OnReconnectFailed;
		public OnNotificationAuthorize OnAuthorize;
        public OnNotification OnReceivedFriendRequest;
        public OnNotification OnAcceptedFriendRequest;
        public OnNotification OnRejectedFriendRequest;
        public OnNotification OnReceivedMessage;
        public OnNotification OnReceivedGuildApplicant;
        public OnNotification OnApprovedGuildJoin;
        public OnNotification OnRejectedGuildJoin;
        public OnNotification OnGuildMemberExpelled;
        public OnNotification OnReceivedUserPost;
        public OnNotification OnRefundRequest;
        public OnFriendConnect OnFriendConnected;
        public OnFriendConnect OnFriendDisconnected;
        public OnIsConnectUser  OnIsConnectUser;
        public OnServerStatusChangeNotification OnServerStatusChanged;
        public OnNewEventCreateNotification OnNewEventCreated;
        public OnNewNoticeCreateNotification OnNewNoticeCreated;
        public OnNewPostCreateNotification OnNewPostCreated;

		/// <summary>
		/// Null until the first Connect; replaced on every later Connect.
		/// </summary>
		BackendSocketIo m_backendSocketIo;

		/// <summary>
		/// RT 프로토콜을 통해 서버와 연결되어 있는지 확인합니다.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				// Before the first Connect there is no socket, so this reports false instead of
				// throwing.
				if (m_backendSocketIo == null)
					return false;

				return m_backendSocketIo.IsServerConnected();
			}
		}

		/// <summary>
		/// Builds a fresh socket and wires every callback to this instance; called only from
		/// Connect.
		/// </summary>
		private void SetSocket()
		{
			// Any previous socket is disconnected before being dropped, so a repeated Connect does
			// not leave an old link open and still firing callbacks into the same delegates.
			if (m_backendSocketIo != null)
			{
				m_backendSocketIo.DisConnect();
				m_backendSocketIo = null;
			}

			// The app ID is read from Backend.AppConfig at the moment of connecting, so app config
			// must already be loaded.
			m_backendSocketIo = new BackendSocketIo(Backend.AppConfig.Config.clientAppID);
			// Callbacks are wrapped in lambdas that call the relay methods, so subscribers
			// assigned to the public delegates after Connect are still reached.
			m_backendSocketIo.OnAuthorize = (r1, message) => { OnPollingAuthorize(r1, message); };
			m_backendSocketIo.OnDisConnect = (e) => { OnPollingDisConnect(e); };
            m_backendSocketIo.OnReconnectFailed = () => { OnPollingReconnectFailed(); };
			m_backendSocketIo.OnException = (e) => { OnPollingException(e); };

			// 친구 요청 도착
			m_backendSocketIo.OnReceivedFriendRequest = () => { OnPollingReceivedFriendRequest(); };

			// 친구 요청 수락됨
			m_backendSocketIo.OnAcceptedFriendRequest = () => { OnPollingAcceptedFriendRequest(); };

			// 친구 요청 거절됨
			m_backendSocketIo.OnRejectedFriendRequest = () => { OnPollingRejectedFriendRequest(); };
			
            // 쪽지가 도착함
            m_backendSocketIo.OnReceivedMessage = () => { OnPollingReceivedMessage(); };
            
            // 새 길드 가입 신청이 옴 (*길드장 전용)
            m_backendSocketIo.OnReceivedGuildApplicant = () => { OnPollingReceivedGuildApplicant(); };
            
            // 길드 가입 신청이 승인 됨
            m_backendSocketIo.OnApprovedGuildJoin = () => { OnPollingApprovedGuildJoin(); };

            // 길드 가입 신청이 거절 됨
            m_backendSocketIo.OnRejectedGuildJoin = () => { OnPollingRejectedGuildJoin(); };
            
            // 길드 멤버가 추방 됨 (*추방 된 사람 전용)
            m_backendSocketIo.OnGuildMemberExpelled = () => { OnPollingGuildMemberExpelled(); };

            // 사용자 개인 우편함에 우편이 도착 함
            m_backendSocketIo.OnReceivedUserPost = () => { OnPollingReceivedUserPost(); };

            // 친구가 연결 됨
            m_backendSocketIo.OnFriendConnected = (inDate, gamerNickname) => { OnPollingFriendConnect(inDate, gamerNickname); };

            // 친구가 연결 끊김
            m_backendSocketIo.OnFriendDisconnected = (inDate, gamerNickname) => { OnPollingFriendDisconnect(inDate, gamerNickname); };

            // 유저 연결 여부 확인 결과
            m_backendSocketIo.OnIsConnectUser = (r1, gamerIndate, gamerNickName) => { OnPollingIsConnectUser(r1, gamerIndate, gamerNickName); };

            // 백엔드 서버 상태 변경됨
            m_backendSocketIo.OnServerStatusChanged = (r1) => { OnPollingServerStatusChange(r1); };

            // 새로운 게임 이벤트 생성 됨
            m_backendSocketIo.OnNewEventCreated = (eventTableName, eventIndate) => { OnPollingNewEventCreate(eventTableName, eventIndate); };

            // 새로운 게임 공지사항 생성 됨
            m_backendSocketIo.OnNewNoticeCreated = (noticeTableName, noticeIndate) => { OnPollingNewNoticeCreate(noticeTableName, noticeIndate); };

            // 새로운 게시물 생성 됨
            m_backendSocketIo.OnNewPostCreated = (repeatType, postTableName, postIndate, postUuid) => { OnPollingNewPostCreate(repeatType, postTableName, postIndate, postUuid); };

            // 환불 요청에 대한 승인 또는 기각
            m_backendSocketIo.OnRefundRequest = () => { OnPollingRefundRequest(); };
		}

        /// <summary>
        /// Replaces any existing socket and connects with the current access token; the token must
        /// already be issued, because it is read once here and not refreshed by this class. Default
        /// reconnect settings: back off from 1000 ms up to 5000 ms, for at most 1000 attempts.
        /// </summary>
        public void Connect(bool reconnection = true, long reconnectionDelay = 1000, long reconnectionDelayMax = 5000,
            int reconnectionAttempts = 1000)
        {
			// 폴링 객체 저장
            SetSocket();

            // 소켓 서버 접속
            m_backendSocketIo.Connect(TokenStore.accessToken, reconnection, reconnectionDelay, reconnectionDelayMax, reconnectionAttempts);
        }

        /// <summary>
        /// RT 프로토콜과 연결을 해제합니다.
        /// </summary>
        public void DisConnect()
        {
	        // Safe to call before Connect: with no socket this does nothing. The socket object is
	        // kept, so IsConnected still asks it afterwards.
	        m_backendSocketIo?.DisConnect();
        }

        /// <summary>
        /// 해당 유저가 연결되어 있는지 확인합니다.
        /// </summary>
        public void UserIsConnectByIndate(string gamerIndate)
        {
            // The answer comes back asynchronously through OnIsConnectUser, not as a return value;
            // before Connect the request is silently ignored.
            m_backendSocketIo?.UserIsConnectByIndate(gamerIndate);
        }

        /// <summary>
        /// The relay methods below only forward their arguments unchanged; they run on whatever
        /// thread BackendSocketIo raises its callbacks on.
        /// </summary>
        private void OnPollingAuthorize(bool r1, string message)
        {
            OnAuthorize?.Invoke(r1, message);
        }

        private void OnPollingDisConnect(string e)
        {
            OnDisConnect?.Invoke(e);
        }

        private void OnPollingReconnectFailed()
        {
            OnReconnectFailed?.Invoke();
        }

        private void OnPollingException(Exception e)
        {
            OnException?.Invoke(e);
        }

        private void OnPollingReceivedFriendRequest()
        {
            OnReceivedFriendRequest?.Invoke();
        }

        private void OnPollingAcceptedFriendRequest()
        {
            OnAcceptedFriendRequest?.Invoke();
        }

        private void OnPollingRejectedFriendRequest()
        {
            OnRejectedFriendRequest?.Invoke();
        }

        private void OnPollingReceivedMessage()
        {
            OnReceivedMessage?.Invoke();
        }

        private void OnPollingReceivedGuildApplicant()
        {
            OnReceivedGuildApplicant?.Invoke();
        }

        private void OnPollingApprovedGuildJoin()
        {
            OnApprovedGuildJoin?.Invoke();
        }

        private void OnPollingRejectedGuildJoin()
        {
            OnRejectedGuildJoin?.Invoke();
        }

        private void OnPollingGuildMemberExpelled()
        {
            OnGuildMemberExpelled?.Invoke();
        }

        private void OnPollingReceivedUserPost()
        {
            OnReceivedUserPost?.Invoke();
        }

        private void OnPollingFriendConnect(string inDate, string gamerNickname)
        {
            OnFriendConnected?.Invoke(inDate, gamerNickname);
        }

        private void OnPollingFriendDisconnect(string inDate, string gamerNickname)
        {
            OnFriendDisconnected?.Invoke(inDate, gamerNickname);
        }

        private void OnPollingIsConnectUser(bool r1, string gamerIndate, string gamerNickName)
        {
            OnIsConnectUser?.Invoke(r1, gamerIndate, gamerNickName);
        }

        private void OnPollingServerStatusChange(ServerStatusType r1)
        {
            OnServerStatusChanged?.Invoke(r1);
        }

        private void OnPollingNewEventCreate(string eventTableName, string eventIndate)
        {
            OnNewEventCreated?.Invoke(eventTableName, eventIndate);
        }

        private void OnPollingNewNoticeCreate(string noticeTableName, string noticeIndate)
        {
            OnNewNoticeCreated?.Invoke(noticeTableName, noticeIndate);
        }

        private void OnPollingNewPostCreate(PostRepeatType repeatType, string postTableName, string postIndate, string postUuid)
        {
            OnNewPostCreated?.Invoke(repeatType, postTableName, postIndate, postUuid);
        }

        private void OnPollingRefundRequest()
        {
            OnRefundRequest?.Invoke();
        }
	}
}
