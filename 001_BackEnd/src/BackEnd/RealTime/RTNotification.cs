/*
 * Relays real-time notifications from one BackendSocketIo connection to the game through public
 * delegate fields. The constructor creates the socket with
 * WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.iQ7MbLu1Yk and attaches one private forwarder to each
 * socket event. Connect, DisConnect and UserIsConnectByIndate pass straight through to that
 * socket. When the socket raises an event, the matching forwarder calls the public field of the
 * same name with the same arguments, or does nothing if that field is null. Each forwarder reads
 * its field at the moment the event arrives, so listeners can be assigned before or after Connect.
 */
using BackEnd;
using BackEnd.Socketio;
using BackEnd.Util;
using LitJson;
using UnityEngine;

namespace BackEnd.RealTime
{
    public class RTNotification : Singleton<RTNotification>
    {
        /// <summary>
        /// These are public delegate fields, not events. Assigning with = replaces every handler
        /// already attached, while += adds one. A null field makes the matching forwarder drop the
        /// notification.
        /// </summary>
        public OnException       OnException;
        public OnDisconnect      OnDisConnect;

        // 인증 성공/실패
        public OnNotificationAuthorize     OnAuthorize;
        /// <summary>
        /// The forwarders for these fields pass no arguments, so a handler learns only that a
        /// notification of this kind arrived.
        /// </summary>
        public OnNotification    OnReceivedFriendRequest;
        public OnNotification    OnAcceptedFriendRequest;
        public OnNotification    OnRejectedFriendRequest;
        public OnNotification    OnReceivedMessage;
        public OnNotification    OnReceivedGuildApplicant;
        public OnNotification    OnApprovedGuildJoin;
        public OnNotification    OnRejectedGuildJoin;
        public OnNotification    OnReceivedUserPost;
        /// <summary>
        /// Both friend presence fields use OnFriendConnect and receive the friend's gamerIndate and
        /// nickname, in that order.
        /// </summary>
        public OnFriendConnect   OnFriendConnected;
        public OnFriendConnect   OnFriendDisconnected;
        /// <summary>
        /// Receives a connected flag plus a gamerIndate and nickname, as forwarded from the
        /// socket's OnIsConnectUser event.
        /// </summary>
        public OnIsConnectUser   OnIsConnectUser;
        public OnServerStatusChangeNotification OnServerStatusChanged;
        public OnNewEventCreateNotification     OnNewEventCreated;
        public OnNewNoticeCreateNotification    OnNewNoticeCreated;
        public OnNewPostCreateNotification      OnNewPostCreated;
        /// <summary>
        /// This is the only connection the class owns. It is created once in the constructor and
        /// used by every public method.
        /// </summary>
        BackEnd.Socketio.BackendSocketIo backendSocketIo;

        public RTNotification()
        {
            backendSocketIo = new BackEnd.Socketio.BackendSocketIo(WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.iQ7MbLu1Yk);

            // Each socket event is wired to exactly one private forwarder, and only here. A second
            // RTNotification built with this public constructor would hold its own separate socket
            // and wiring.
            backendSocketIo.OnAuthorize                 += OnAuthorizeCallback;
            backendSocketIo.OnDisConnect                += OnDisConnectCallback;
            backendSocketIo.OnException                += OnExceptionCallback;
            backendSocketIo.OnReceivedFriendRequest     += OnReceivedFriendRequestCallback;
            backendSocketIo.OnAcceptedFriendRequest     += OnAcceptedFriendRequestCallback;
            backendSocketIo.OnRejectedFriendRequest     += OnRejectedFriendRequestCallback;
            backendSocketIo.OnReceivedMessage           += OnReceivedMessageCallback;
            backendSocketIo.OnReceivedGuildApplicant    += OnReceivedGuildApplicantCallback;
            backendSocketIo.OnApprovedGuildJoin         += OnApprovedGuildJoinCallback;
            backendSocketIo.OnRejectedGuildJoin         += OnRejectedGuildJoinCallback;
            backendSocketIo.OnReceivedUserPost          += OnReceivedUserPostCallback;
            backendSocketIo.OnFriendConnected           += OnFriendConnectedCallback;
            backendSocketIo.OnFriendDisconnected        += OnFriendDisconnectedCallback;
            backendSocketIo.OnIsConnectUser             += OnIsConnectUserCallback;
            backendSocketIo.OnServerStatusChanged       += OnServerStatusChangedCallback;
            backendSocketIo.OnNewEventCreated           += OnNewEventCreatedCallback;
            backendSocketIo.OnNewNoticeCreated          += OnNewNoticeCreatedCallback;
            backendSocketIo.OnNewPostCreated            += OnNewPostCreatedCallback;
        }

        #region connect & disconnect
        public void Connect()
        {
            // The access token is read from tsRG2TpaMtHuS6H3HoP.WfGXiepCT6aN1eeN9NI at call time,
            // so each Connect uses whatever token is held there at that moment.
            backendSocketIo.Connect(tsRG2TpaMtHuS6H3HoP.WfGXiepCT6aN1eeN9NI.accessToken);
        }

        /// <summary>
        /// This only forwards to the socket. The public delegate fields keep their handlers, so a
        /// later Connect delivers to the same listeners.
        /// </summary>
        public void DisConnect()
        {
            backendSocketIo.DisConnect();
        }

        /// <summary>
        /// Returns nothing. Any answer has to come back through one of the socket events forwarded
        /// below.
        /// </summary>
        public void UserIsConnectByIndate(string gamerIndate)
        {
            backendSocketIo.UserIsConnectByIndate(gamerIndate);
        }
        #endregion

        #region OnCallback
        /// <summary>
        /// Every forwarder follows one pattern: null-check the public field, then call it with the
        /// socket's arguments unchanged. Nothing is filtered, transformed or queued here.
        /// </summary>
        private void OnAuthorizeCallback(bool IsAuthorize, string eventName)
        {
            if(OnAuthorize != null)
                OnAuthorize(IsAuthorize, eventName);
        }

        void OnDisConnectCallback(string msg)
        {
            if(OnDisConnect != null)
                OnDisConnect(msg);
        }

        void OnExceptionCallback(System.Exception exception)
        {
            if(OnException != null)
                OnException(exception);
        }

        private void OnReceivedFriendRequestCallback()
        {
            if(OnReceivedFriendRequest != null)
                OnReceivedFriendRequest();
        }

        private void OnAcceptedFriendRequestCallback()
        {
            if(OnAcceptedFriendRequest != null)
                OnAcceptedFriendRequest();
        }

        private void OnRejectedFriendRequestCallback()
        {
            if(OnRejectedFriendRequest != null)
                OnRejectedFriendRequest();
        }

        private void OnReceivedMessageCallback()
        {
            if(OnReceivedMessage != null)
                OnReceivedMessage();
        }

        private void OnReceivedGuildApplicantCallback()
        {
            if(OnReceivedGuildApplicant != null)
                OnReceivedGuildApplicant();
        }

        private void OnApprovedGuildJoinCallback()
        {
            if(OnApprovedGuildJoin != null)
                OnApprovedGuildJoin();
        }

        private void OnRejectedGuildJoinCallback()
        {
            if(OnRejectedGuildJoin != null)
                OnRejectedGuildJoin();
        }

        private void OnReceivedUserPostCallback()
        {
            if(OnReceivedUserPost != null)
                OnReceivedUserPost();
        }

        private void OnFriendConnectedCallback(string gamerIndate, string nickname)
        {
            if(OnFriendConnected != null)
                OnFriendConnected(gamerIndate, nickname);
        }

        private void OnFriendDisconnectedCallback(string gamerIndate, string nickname)
        {
            if(OnFriendDisconnected != null)
                OnFriendDisconnected(gamerIndate, nickname);
        }

        /// <summary>
        /// isConnected comes first, followed by gamerIndate and nickname in the same order the
        /// presence forwarders use.
        /// </summary>
        private void OnIsConnectUserCallback(bool isConnected, string gamerIndate, string nickname)
        {
            if(OnIsConnectUser != null)
                OnIsConnectUser(isConnected, gamerIndate, nickname);
        }

        private void OnServerStatusChangedCallback(ServerStatusType type)
        {
            if(OnServerStatusChanged != null)
                OnServerStatusChanged(type);
        }

        private void OnNewEventCreatedCallback(string eventCategory, string eventName)
        {
            if(OnNewEventCreated != null)
                OnNewEventCreated(eventCategory, eventName);
        }

        private void OnNewNoticeCreatedCallback(string noticeCategory, string noticeTitle)
        {
            if(OnNewNoticeCreated != null)
                OnNewNoticeCreated(noticeCategory, noticeTitle);
        }

        /// <summary>
        /// Passes all four values of the new post through unchanged.
        /// </summary>
        private void OnNewPostCreatedCallback(PostRepeatType repeatType, string key, string title, string userIndate)
        {
            if(OnNewPostCreated != null)
                OnNewPostCreated(repeatType, key, title, userIndate);
        }
        #endregion
    }
}
