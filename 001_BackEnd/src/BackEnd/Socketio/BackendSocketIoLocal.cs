/*
 * Keeps one Socket.IO connection to the notification endpoint and turns its server events into
 * calls on the public delegate fields that callers assign. Connect builds a websocket-only socket
 * and registers every handler. On connect it emits an authorize message with the app id and token,
 * and the authorize reply sets IsConnect. IsServerConnected reports IsConnect, and the connect,
 * disconnect and reconnect-failed handlers consult it. DisConnect closes and drops the socket, so
 * Connect must run again before UserIsConnectByIndate can emit. SendConsole sends EVENT-level
 * entries to the request logger at once and batches all other levels, sending at most one batch
 * per minute. A second namespace holds a write-only Json.NET converter that writes natural-number
 * dictionary keys first, in ascending numeric order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quobject.SocketIoClientDotNet.Client;
using Quobject.EngineIoClientDotNet.Client.Transports;


namespace BackEnd.Socketio
{
    public partial class BackendSocketIo
    {
        /// <summary>
        /// Each delegate below stays null until a caller assigns one; the handlers registered in
        /// Connect either check for null or sit inside a try whose catch reports the resulting
        /// exception.
        /// </summary>
        public OnDisconnect OnDisConnect;
        public OnReconnectFailed OnReconnectFailed;

        /// <summary>
        /// Receives the result flag and reason string from the server's authorize reply.
        /// </summary>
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

        /// <summary>
        /// Both receive the friend's reformatted gamerInDate first and the nickname second.
        /// </summary>
        public OnFriendConnect OnFriendConnected;
        public OnFriendConnect OnFriendDisconnected;

        public OnNotification EmitIsConnect;

        public OnServerStatusChangeNotification OnServerStatusChanged;

        public OnNewEventCreateNotification OnNewEventCreated;

        public OnNewNoticeCreateNotification OnNewNoticeCreated;

        public OnNewPostCreateNotification OnNewPostCreated;
        public OnIsConnectUser OnIsConnectUser;
        /// <summary>
        /// Receives exceptions from authorize-reply parsing, socket error events and
        /// console-notification parsing.
        /// </summary>
        public OnException OnException;

        /// <summary>
        /// Created by Connect and set to null by DisConnect; UserIsConnectByIndate and the connect
        /// handler emit through it.
        /// </summary>
        Socket socket;

        string clientAppId;
        /// <summary>
        /// True only after an authorize reply with result true; DisConnect, the disconnect event
        /// and reconnect failure clear it.
        /// </summary>
        bool IsConnect;
        /// <summary>
        /// Set once reconnect attempts are exhausted so that the failure is reported once per
        /// Connect; Connect resets it.
        /// </summary>
        bool IsReconnect;
        /// <summary>
        /// Time of the last batched error flush; it starts at construction, so the first batch can
        /// go out only after a minute has passed.
        /// </summary>
        DateTime consoleDateTime;
        /// <summary>
        /// Non-EVENT log lines waiting for the next flush in SendConsole.
        /// </summary>
        Queue<string> errorQueue;
        /// <summary>
        /// Stores the app id that goes into the authorize and IsConnectedUser payloads; no
        /// connection is opened here.
        /// </summary>
        public BackendSocketIo(string clientAppId)
        {
            this.OnDisConnect = null;
            this.OnReconnectFailed = null;
            this.OnAuthorize = null;

            this.OnReceivedFriendRequest = null;
            this.OnAcceptedFriendRequest = null;
            this.OnRejectedFriendRequest = null;

            this.OnReceivedMessage = null;
            this.OnReceivedGuildApplicant = null;
            this.OnApprovedGuildJoin = null;
            this.OnRejectedGuildJoin = null;
            this.OnGuildMemberExpelled = null;

            this.OnReceivedUserPost = null;

            this.OnRefundRequest = null;

            // delegate 기본값 초기화
            this.OnFriendConnected = null;
            this.OnFriendDisconnected = null;
            this.EmitIsConnect = null;
            this.OnServerStatusChanged = null;
            this.OnNewEventCreated = null;
            this.OnNewNoticeCreated = null;
            this.OnNewPostCreated = null;
            this.OnIsConnectUser = null;
            this.OnException = null;

            this.IsConnect = false;
            this.IsReconnect = false;
            this.consoleDateTime = DateTime.UtcNow;
            this.errorQueue = new Queue<string>();

            this.clientAppId = clientAppId;
        }
        /// <summary>
        /// Returns once handlers are registered, before the socket connects, so IsConnect is still
        /// false here. Any exception while building the socket goes to SendConsole at ERROR level
        /// and is not rethrown to the caller.
        /// </summary>
        public void Connect(string token, bool reconnection, Int64 reconnectionDelay, Int64 reconnectionDelayMax, int reconnectionAttempts)
        {
            try
            {
                // Clearing this lets a later exhausted-reconnect failure on this connection be
                // reported again.
                this.IsReconnect = false;

                // Clamps the delays. For example, delay 50 and max 80 become 100 and 101. Delay
                // 500 with max 200 gives max 501. Delay 200 with max 1000 stays as given.
                if (reconnectionDelay < 100)
                {
                    reconnectionDelay = 100;
                }
                if (reconnectionDelayMax < reconnectionDelay)
                {
                    reconnectionDelayMax = reconnectionDelay + 1;
                }

                // The transport list holds only websocket, so the client does not start with HTTP
                // polling.
                IO.Options op = new IO.Options
                {
                    Reconnection = reconnection,
                    ReconnectionDelay = reconnectionDelay,
                    ReconnectionDelayMax = reconnectionDelayMax,
                    ReconnectionAttempts = reconnectionAttempts,
                    Transports = System.Collections.Immutable.ImmutableList.Create<string>("websocket"),
                };

                this.socket = IO.Socket(EndpointRegistry.GetNotificationUrl, op);

                // Runs on the first connect and after each automatic reconnect. If IsConnect is
                // still true the socket is closed instead of re-authorizing; otherwise the
                // authorize payload is sent and the reply handler below decides IsConnect.
                this.socket.On(Socket.EVENT_CONNECT, () =>
                {
                    if (IsConnect)
                    {
                        DisConnect();
                        return;
                    }

                    // DisConnect may already have cleared the field before this event arrives.
                    if (this.socket == null) return;

                    JObject emitMsg = new JObject
                    {
                        { "clientAppId", clientAppId },
                        { "accessToken", token },
                        { "authVersion", "any" }
                    };

                    this.socket.Emit(NotificationEvent.authorize.ToString(), emitMsg);
                });
                // Expects an object with a bool result and a string reason. If data is not a
                // JToken, jd is null and the resulting exception goes to OnException. A false
                // result calls DisConnect, which drops the socket.
                this.socket.On(NotificationEvent.authorize.ToString(), (data) =>
                {
                    try
                    {
                        JToken jd = data as JToken;
                        bool result = jd.Value<bool>("result");
                        string reason = jd.Value<string>("reason");

                        // Setting the flag before OnAuthorize runs means IsServerConnected already
                        // returns true inside that callback.
                        if (result)
                        {
                            this.IsConnect = true;
                        }
                        else
                        {
                            DisConnect();
                        }

                        if (OnAuthorize != null)
                        {
                            OnAuthorize((bool)result, (string)reason);
                        }

                        // RUN level is queued by SendConsole, not sent immediately.
                        SendConsole(LogLevel.RUN, "Backend.Notification(OnAuthorize)", $"{result} {reason}");
                    }
                    catch (Exception e)
                    {
                        if (OnException != null)
                        {
                            OnException(e);
                        }

                        SendConsole(LogLevel.RUN, "Backend.Notification(Exception)", e.Message);
                    }
                });

                // The IsReconnect guard makes this run once per Connect call, even if the event is
                // raised again.
                this.socket.On(Socket.EVENT_RECONNECT_FAILED, () =>
                {
                    if (this.IsReconnect) return;

                    try
                    {
                        this.IsConnect = false;

                        this.IsReconnect = true;

                        if (OnReconnectFailed != null)
                        {
                            OnReconnectFailed();
                        }

                        SendConsole(LogLevel.RUN, "Backend.Notification(Reconnent Failed)", "Reconnect attempts is over");
                    }
                    catch (Exception exception)
                    {
                        SendConsole(LogLevel.RUN, "Backend.Notification(Reconnent Failed) Exception", exception.Message);
                    }
                });

                // The guard skips the callback when authorization never succeeded and after
                // DisConnect, because DisConnect clears IsConnect first; only server-side or
                // network drops reach OnDisConnect.
                this.socket.On(Socket.EVENT_DISCONNECT, (reason) =>
                {
                    if (this.IsConnect == false) return;

                    try
                    {
                        this.IsConnect = false;
                        if (OnDisConnect != null) OnDisConnect((string)reason);
                        SendConsole(LogLevel.RUN, "Backend.Notification.Disconnect(Event)", (string)reason);
                    }
                    catch (Exception exception)
                    {
                        SendConsole(LogLevel.RUN, "Backend.Notification.Disconnect(Event) Exception", exception.Message);
                    }
                });

                // The payload is cast to Exception; if it is some other object the cast throws,
                // and the catch logs that message instead.
                this.socket.On(Socket.EVENT_ERROR, (e) =>
                {
                    try
                    {
                        if (OnException != null) OnException((Exception)e);
                        SendConsole(LogLevel.ERROR, "Backend.Notification(Event Error)", ((Exception)e).ToString());
                    }
                    catch (Exception exception)
                    {
                        SendConsole(LogLevel.ERROR, "Backend.Notification(Event Error)", exception.Message);
                    }
                });

                //[친구]요청이 온걸 감지했을 때
                this.socket.On(NotificationEvent.ReceivedFriendRequest.ToString(), () =>
                {
                    // Payload-free events like this one forward straight to their delegate. The
                    // socket event name is the NotificationEvent member name, so renaming a member
                    // changes the event the server must send.
                    if (OnReceivedFriendRequest != null) OnReceivedFriendRequest();
                });

                //[친구]요청이 승락된걸 감지했을 때
                this.socket.On(NotificationEvent.AcceptedFriendRequest.ToString(), () =>
                {
                    if (OnAcceptedFriendRequest != null) OnAcceptedFriendRequest();
                });

                //[친구]요청이 거부된걸 감지했을 때
                this.socket.On(NotificationEvent.RejectedFriendRequest.ToString(), () =>
                {
                    if (OnRejectedFriendRequest != null) OnRejectedFriendRequest();
                });

                //쪽지가 온 걸 감지 했을 때
                this.socket.On(NotificationEvent.ReceivedMessage.ToString(), () =>
                {
                    if (OnReceivedMessage != null) OnReceivedMessage();
                });

                //[길드] 가입 신청이 온걸 감지 했을 때
                this.socket.On(NotificationEvent.ReceivedGuildApplicant.ToString(), () =>
                {
                    if (OnReceivedGuildApplicant != null) OnReceivedGuildApplicant();
                });

                //[길드] 길드 가입이 받아들여 졌을 때
                this.socket.On(NotificationEvent.ApprovedGuildJoin.ToString(), () =>
                {
                    if (OnApprovedGuildJoin != null) OnApprovedGuildJoin();
                });

                //[길드] 길드 가입이 거부 되었을 때
                this.socket.On(NotificationEvent.RejectedGuildJoin.ToString(), () =>
                {
                    if (OnRejectedGuildJoin != null) OnRejectedGuildJoin();
                });

                //[길드] 길드에서 추박 당했을 때
                this.socket.On(NotificationEvent.GuildMemberExpelled.ToString(), () =>
                {
                    if (OnGuildMemberExpelled != null) OnGuildMemberExpelled();
                });

                //[우편]에 우편물이 도착 했을 때
                this.socket.On(NotificationEvent.ReceivedUserPost.ToString(), () =>
                {
                    if (OnReceivedUserPost != null) OnReceivedUserPost();
                });

                // [친구] 친구 접속 감지
                this.socket.On(NotificationEvent.FriendConnected.ToString(), (data) =>
                {
                    // Json.NET parses gamerInDate as a DateTime, and the value is rewritten with a
                    // fixed invariant-culture pattern. The T and trailing Z are written as literal
                    // characters; the value is not converted to UTC first.
                    string inDate = string.Empty;
                    string nickname = string.Empty;

                    JToken jd = data as JToken;

                    inDate = jd.Value<DateTime>("gamerInDate").ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
                    nickname = jd.Value<string>("nickname");

                    if (OnFriendConnected != null) OnFriendConnected(inDate, nickname);
                });

                // [친구] 친구 접속 해제 감지
                this.socket.On(NotificationEvent.FriendDisconnected.ToString(), (data) =>
                {
                    // Parsed the same way as the connected handler, then passed to
                    // OnFriendDisconnected.
                    string inDate = string.Empty;
                    string nickname = string.Empty;

                    JToken jd = data as JToken;

                    inDate = jd.Value<DateTime>("gamerInDate").ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
                    nickname = jd.Value<string>("nickname");

                    if (OnFriendDisconnected != null) OnFriendDisconnected(inDate, nickname);
                });

                // [친구] 다른 친구의 접속 여부를 확인
                this.socket.On(NotificationEvent.IsConnectedUser.ToString(), (data) =>
                {
                    // Answers a query sent by UserIsConnectByIndate. The nickname field is either
                    // an empty string or an object whose S member holds the name; ToString on an
                    // empty string token yields an empty string, which selects the first branch.
                    string inDate = string.Empty;
                    string nickname = string.Empty;

                    JToken jd = data as JToken;
                    inDate = jd.Value<DateTime>("gamerInDate").ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);

                    // nickname이 비어있는 string인 경우
                    if (jd["nickname"].ToString() == string.Empty)
                    {
                        nickname = "";
                    }
                    else
                    {
                        nickname = jd["nickname"]["S"].ToString();
                    }

                    // The callback takes isConnected first and inDate last, the reverse of the
                    // friend connect callbacks.
                    bool isConnect = jd.Value<bool>("isConnected");

                    if (OnIsConnectUser != null) OnIsConnectUser(isConnect, nickname, inDate);
                });

                // [콘솔 알림] 콘솔에서 발생하는 각종 알림을 전송할 때
                this.socket.On(NotificationEvent.ConsoleNotification.ToString(), (data) =>
                {
                    // Dispatches on the type field. An unknown type throws, so it lands in the
                    // catch and reaches OnException and an ERROR log instead of escaping to the
                    // socket library.
                    try
                    {
                        JToken jd = data as JToken;
                        switch (jd["type"].ToString())
                        {
                            // 0. 업데이트 사항
                            case "projectStatus":
                                // The content must be one of the three Korean status words shown:
                                // "온라인" maps to Online, "오프라인" to Offline and "점검" to Maintenance.
                                // Any other text throws into the catch below.
                                string status = jd["content"].ToString();
                                ServerStatusType type;
                                switch (status)
                                {
                                    case "온라인":
                                        type = ServerStatusType.Online;
                                        break;
                                    case "오프라인":
                                        type = ServerStatusType.Offline;
                                        break;
                                    case "점검":
                                        type = ServerStatusType.Maintenance;
                                        break;
                                    default:
                                        throw new Exception("Backend.Notification Exception : " + status + " is not contained in ServerStatusType");
                                }
                                // This call and the event and notice calls below have no null
                                // check; an unassigned delegate raises a NullReferenceException
                                // that the catch passes to OnException.
                                OnServerStatusChanged(type);
                                SendConsole(LogLevel.EVENT, "Backend.Notification(ProjectStatus)", status ?? "");
                                break;
                            // 1. 이벤트 알림
                            case "event":
                                string eventTitle = jd["title"].ToString();
                                string eventContent = jd["content"].ToString();
                                OnNewEventCreated(eventTitle, eventContent);
                                SendConsole(LogLevel.EVENT, "Backend.Notification(Event)", eventTitle + " " + eventContent);
                                break;
                            case "notice":
                                string noticeTitle = jd["title"].ToString();
                                string noticeContent = jd["content"].ToString();
                                OnNewNoticeCreated((string)noticeTitle, (string)noticeContent);
                                SendConsole(LogLevel.EVENT, "Backend.Notification(Notice)", noticeTitle + " " + noticeContent);
                                break;
                            case "post":
                                // Missing title, content or author become empty strings, but a
                                // missing subType throws. Enum.TryParse also accepts numeric
                                // strings, even ones that match no named member.
                                string title = jd["title"] == null ? string.Empty : jd["title"].ToString();
                                string content = jd["content"] == null ? string.Empty : jd["content"].ToString();
                                string author = jd["author"] == null ? string.Empty : jd["author"].ToString();
                                PostRepeatType postType;
                                if (Enum.TryParse(jd["subType"].ToString(), out postType)) 
                                    OnNewPostCreated(postType, title, content, author);
                                // When TryParse fails, the callback is skipped and postType holds
                                // the enum's zero value, which is what gets logged.
                                SendConsole(LogLevel.EVENT, "Backend.Notification(Post)", $"{postType} {title} {content} {author}");
                                break;
                            default:
                                throw new Exception("Backend.Notification Exception : " + jd["type"].ToString() + " is not contained in ConsoleType");
                        }
                    }
                    catch (Exception exception)
                    {
                        if (OnException != null)
                        {
                            OnException(exception);
                        }

                        SendConsole(LogLevel.ERROR, "Backend.Notification(ConsoleException)", exception.Message);
                    }
                });

                // Parses only when OnNewPostCreated is assigned. Unlike the post branch above,
                // every field must be present and Enum.Parse throws on an unknown subType.
                // Failures are logged at EVENT level and never reach OnException.
                this.socket.On(NotificationEvent.IndividualPost.ToString(), (data) =>
                {
                    try
                    {
                        if (OnNewPostCreated != null)
                        {
                            JToken jd = data as JToken;

                            string title = jd["title"].ToString();
                            string content = jd["content"].ToString();
                            string author = jd["author"].ToString();

                            PostRepeatType type = (PostRepeatType)Enum.Parse(typeof(PostRepeatType), jd["subType"].ToString());

                            OnNewPostCreated(type, title, content, author);

                            SendConsole(LogLevel.EVENT, "Backend.Notification(Post)", $"{type} {title} {content} {author}");
                        }
                    }
                    catch (Exception exception)
                    {
                        SendConsole(LogLevel.EVENT, "Backend.Notification(Post)", exception.Message);
                    }
                });

                // Any payload is ignored; only the event itself is forwarded.
                this.socket.On(NotificationEvent.RefundRequest.ToString(), (data) =>
                {
                    if (OnRefundRequest != null) OnRefundRequest();
                });
            }
            catch (Exception e)
            {
                SendConsole(LogLevel.ERROR, "Backend.Notification(Exception)", e.Message);
            }
        }
        /// <summary>
        /// Clearing IsConnect before Disconnect makes the disconnect event handler return early, so
        /// OnDisConnect is not raised for a close the caller asked for. Nulling the socket makes a
        /// second call return at once.
        /// </summary>
        public void DisConnect()
        {
            try
            {
                if (this.socket == null)
                {
                    return;
                }

                this.IsConnect = false;

                this.socket.Disconnect();

                this.socket = null;

                SendConsole(LogLevel.RUN, "Backend.Notification.Disconnect", "Disconnect userself");
            }
            catch (Exception e)
            {
                SendConsole(LogLevel.ERROR, "Backend.Notification.Disconnect", e.Message);
                // Failures here go both to the batched queue and to the Unity console.
                Debug.LogError("Backend.Notification Exception : " + e.ToString());
            }
        }

        /// <summary>
        /// 백엔드에서 지원하는 이벤트를 보낸다.
        /// </summary>
        public void UserIsConnectByIndate(string gamerIndate)
        {
            // The answer comes back asynchronously through the IsConnectedUser handler and
            // OnIsConnectUser. Connect must have run and DisConnect must not have, since the
            // socket is used without a null check.
            JObject emitMsg = new JObject
            {
                { "clientAppId", clientAppId },
                { "gamerInDate", gamerIndate }
            };

            this.socket.Emit(NotificationEvent.IsConnectedUser.ToString(), emitMsg);
        }

        /// <summary>
        /// 서버와의 Socket 연결 상태를 반환합니다.
        /// </summary>
        /// <returns>true면 서버와 연결이 되어있어 온라인 이벤트를 전송 받을 수 있는 상태, false면 네트워크 연결 문제 등으로 서버와 연결이 끊겨 이벤트를 전송 받지 못하는 상태</returns>
        public bool IsServerConnected()
        {
            // Reflects authorization, not just transport state: it is true only between a
            // successful authorize reply and the next disconnect, reconnect failure or DisConnect.
            return this.IsConnect;
        }

        /// <summary>
        /// EVENT entries go to the request logger at once. Other levels are queued, and a batch
        /// goes out only when a call arrives at least a minute after the last flush; there is no
        /// timer. Example: an error 30 seconds after construction is only queued, and a second
        /// error at 70 seconds sends both lines together and moves consoleDateTime to 70 seconds.
        /// </summary>
        void SendConsole(LogLevel type, string consoleName, string consoleContent)
        {
            DateTime timestamp = DateTime.UtcNow;

            if( type == LogLevel.EVENT )
            {
                Backend.GetRequestLogger().SendLogRequest(consoleName, EndpointRegistry.GetNotificationUrl, timestamp, timestamp, 300, consoleContent, string.Empty);
            }
            else
            {
                this.errorQueue.Enqueue($"{consoleName} : {consoleContent}");

                if( this.consoleDateTime.AddMinutes(1) > timestamp )
                {
                    return;
                }

                this.consoleDateTime = timestamp;

                // The batch is drained on the thread pool and includes the line just enqueued; the
                // same timestamp is passed as both the start and end time.
                Task.Run(() =>
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    while( this.errorQueue.Count > 0 )
                    {
                        stringBuilder.AppendLine(this.errorQueue.Dequeue());
                    }
                    
                    Backend.GetRequestLogger().SendLogRequest("Backend.Notification.Error", EndpointRegistry.GetNotificationUrl, timestamp, timestamp, 300, stringBuilder.ToString(), string.Empty);
                });
            }
        }

        /// <summary>
        /// Members are sent verbatim through ToString as socket event names, so spelling and case,
        /// including the lowercase authorize, must match what the server uses.
        /// </summary>
        private enum NotificationEvent
        {
            authorize,
            ReceivedFriendRequest,
            AcceptedFriendRequest,
            RejectedFriendRequest,
            ReceivedMessage,
            ReceivedGuildApplicant,
            ApprovedGuildJoin,
            RejectedGuildJoin,
            GuildMemberExpelled,
            ReceivedUserPost,
            IsConnectedUser,
            FriendConnected,
            FriendDisconnected,
            ConsoleNotification,
            IndividualPost,
            RefundRequest,
        }
    }
}

namespace Serialization.Converters
{
    /// <summary>
    /// Applies to any IDictionary and only affects writing. Example: keys "b", "10", "2", "a" and
    /// "02", enumerated in that order, are written as "2", "10", "b", "a", "02". "02" is not
    /// numeric because of its leading zero, so it keeps its enumeration place among the other
    /// non-numeric keys.
    /// </summary>
    internal class NumericKeyFirstConverter : JsonConverter
    {
        /// <summary>
        /// Because of this, Json.NET deserializes dictionaries normally and never calls ReadJson.
        /// </summary>
        public override bool CanRead => false;

        public override bool CanConvert(Type objectType)
        {
            return typeof(System.Collections.IDictionary).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException("Unnecessary because CanRead is false. The type will skip the converter.");
        }

        /// <summary>
        /// Accepts only plain natural-number text. "0" passes, but "007", "-1" and "1.5" fail.
        /// "4294967295" fails the final comparison, and a 25-digit string fails ulong.TryParse.
        /// </summary>
        static bool IsNumeric(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            // 앞에 0 제한
            if (value.Length > 1 && value[0] == '0')
                return false;

            foreach (char c in value)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            // 자연수 범위
            if (!ulong.TryParse(value, out ulong result))
                return false;

            // The bound keeps every accepted key below 4294967295, so the ulong parsing in
            // WriteJson's sort cannot fail.
            return result < 4294967295ul;
        }

        /// <summary>
        /// Keys are turned into text with ToString, and a null key becomes an empty string that
        /// counts as non-numeric. Values go through the supplied serializer, so its settings and
        /// other converters still apply to nested values.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            System.Collections.IDictionary dictionary = (System.Collections.IDictionary)value;
            var numericKeys = new List<KeyValuePair<string, object>>();
            var nonNumericKeys = new List<KeyValuePair<string, object>>();

            foreach (System.Collections.DictionaryEntry entry in dictionary)
            {
                string keyStr = entry.Key == null ? string.Empty : entry.Key.ToString();

                if (IsNumeric(keyStr))
                {
                    numericKeys.Add(new KeyValuePair<string, object>(keyStr, entry.Value));
                }
                else
                {
                    nonNumericKeys.Add(new KeyValuePair<string, object>(keyStr, entry.Value));
                }
            }

            // 숫자인 Key를 오름차순으로 정렬합니다.
            numericKeys.Sort((left, right) => ulong.Parse(left.Key).CompareTo(ulong.Parse(right.Key)));

            writer.WriteStartObject();

            // Write numeric keys in the sorted order
            for (int i = 0; i < numericKeys.Count; i++)
            {
                writer.WritePropertyName(numericKeys[i].Key);
                serializer.Serialize(writer, numericKeys[i].Value);
            }

            // Write non-numeric keys in the original order
            for (int i = 0; i < nonNumericKeys.Count; i++)
            {
                writer.WritePropertyName(nonNumericKeys[i].Key);
                serializer.Serialize(writer, nonNumericKeys[i].Value);
            }

            writer.WriteEndObject();
        }
    }
}
