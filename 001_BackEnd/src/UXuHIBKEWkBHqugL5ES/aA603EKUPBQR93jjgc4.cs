/*
 * Maintains one TLS-over-TCP connection to a game server and carries the login, chat-channel join,
 * matchmaking and in-game match traffic over it as length-prefixed packets. Public calls build
 * packets and append their bytes to a send byte queue, which BeginSend drains through the
 * SslStream. Received bytes go into a receive byte queue, TryExtractMessages cuts that queue into
 * whole frames, and HandleMessages routes each frame by protocol id to a handler. Handlers reach
 * user code only by queuing closures in pendingCallbacks. The host must call qHTy8oqWWV
 * repeatedly: each Poll advances the connection state machine (timeouts, pings, teardown,
 * reconnect), checks the join deadline and runs the queued callbacks on the calling thread. Almost
 * all mutable state is guarded by the single lock object QawH1uhQsd, which the asynchronous socket
 * and stream completions also take.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using BackEnd.Tcp;
using BackEnd.Util;
using ChannelKind = bAi9HMcji0nVNBOtbEM.Cxs4rTcrHXcrmgxYZLW;
using ConnectionState = jkT5WxxzPyGTN4ntvW2.SsbRR5x6tJjTYx4lsnN;
using ByteQueue = KGg1BFxEkcv5Hym5pij.xnUMuxxUQEE5q64rhm9;
using ProtocolId = Lay6YNxXS3d20WpKtUU.jGeLP0x0wGkg5j1cZ83;
using TcpPacket = kfMTA3P4ngc8bpWBepG.dGWZloPXHYosbVfMjY2;
using MatchPacketType = xQd21GxDa3caPdfOMls.o3pw9PxkSj3SQIf9u0L;
using RouteType = inrYxWxuDEeCL8PSRjs.WX1IJMx4hQ193NrW3l1;
using ChannelCommand = l98Z7DxYk2CNFPhZbJa.E0HY12xRN3Q7oHdDnoG;
using ReceivedMessage = lcXjpTP2lhN3F4Ca8j8.YONRDpPSecLci3bYlmO;
using TcpSettings = oPKEWOP7taMGNYOfnfO.yNrvqHPjyfXj28yTWW3;
using BackendCore = phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ;
using AuthTokenStore = tsRG2TpaMtHuS6H3HoP.WfGXiepCT6aN1eeN9NI;
using SignatureHelper = W2Tp5ctIX6kcbEQbcus.xybkyCtsmweFFgKlLNl;
using AppKeys = BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6;
using DebugSettings = WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M;
namespace UXuHIBKEWkBHqugL5ES
{
    /// <summary>
    /// Moves through the ConnectionState values in a fixed cycle: Connecting while the socket
    /// connects, Connected after the TLS handshake, Disconnecting once GDFyQbipXh has closed the
    /// stream, Disconnected when no I/O or callbacks remain, and Cleaned after kStjhR3ZoaV resets
    /// the fields. Only a Cleaned or Disconnected client can start a new join.
    /// </summary>
    internal class aA603EKUPBQR93jjgc4
    {
        /// <summary>
        /// Lock shared by every state-changing method and by the socket completions. It is
        /// internal, so other classes can lock it too. C# locks are reentrant, so the nested lock
        /// calls that happen when a handler triggers a disconnect or a send on the same thread do
        /// not deadlock.
        /// </summary>
        internal object QawH1uhQsd = new object();
        private System.Net.Sockets.TcpClient tcpClient;
        private SslStream sslStream;
        /// <summary>
        /// Set by GDFyQbipXh after the stream and socket are closed, and cleared only by
        /// kStjhR3ZoaV. While it is set, no new read or write starts, Enqueue drops packets, and
        /// late async completions return without touching the queues.
        /// </summary>
        private bool isClosed;
        /// <summary>
        /// Holds raw bytes from the stream until they form complete frames. Bytes are removed only
        /// after a whole frame has been parsed, so a partial frame stays here until the next read
        /// completes it.
        /// </summary>
        private ByteQueue receiveQueue = new ByteQueue();
        /// <summary>
        /// Holds serialized outgoing packets. Bytes leave the head of this queue only when a write
        /// has completed, so bytes from an unfinished write are never dropped from it.
        /// </summary>
        private ByteQueue sendQueue = new ByteQueue();
        /// <summary>
        /// Each read fills at most this many bytes. The socket receive buffer is set to the same
        /// TcpSettings value in U1qyyxRulm.
        /// </summary>
        private byte[] receiveBuffer = new byte[TcpSettings.XQaPpMPDxx];
        /// <summary>
        /// Each BeginWrite sends at most this many bytes. A larger queue is drained over several
        /// writes that OnSendCompleted chains one after another.
        /// </summary>
        private byte[] sendBuffer = new byte[TcpSettings.wuyPdimP4s];
        /// <summary>
        /// Keeps at most one write outstanding at a time. UpdateState will not move from
        /// Disconnecting to Disconnected while it is set.
        /// </summary>
        private volatile bool isSending;
        /// <summary>
        /// Keeps at most one read outstanding at a time. Cleared in OnReceiveCompleted before the
        /// buffer is processed, so BeginReceive can re-arm the read at the end.
        /// </summary>
        private volatile bool isReceiving;
        /// <summary>
        /// Set to true by gftjhHWCEHK whenever a disconnect is requested, and reset to false by
        /// kStjhR3ZoaV.
        /// </summary>
        internal bool PSgHyAJlyI;
        internal ConnectionState k18HldQaca;
        /// <summary>
        /// Re-entrancy flag for DispatchCallbacks, switched between 0 and 1 with Interlocked so it
        /// can be tested outside the lock.
        /// </summary>
        private volatile int dispatching;
        /// <summary>
        /// Local session. It stays the SessionInfo.None instance until OnLoginResult assigns it.
        /// glOK6cf3fa treats the client as logged in whenever this field holds any other instance.
        /// </summary>
        internal SessionInfo NQlHRtT7QB = SessionInfo.None;
        /// <summary>
        /// Whether the local player holds the super-gamer role in the current match. It selects
        /// which relay quota TryConsumeRelayQuota applies, and it is reset on every cleanup.
        /// </summary>
        private bool isSuperGamer;
        /// <summary>
        /// Set to ten seconds after the end of each join attempt. CheckJoinTimeout compares it with
        /// local DateTime.Now.
        /// </summary>
        private DateTime joinResponseDeadline = DateTime.MinValue;
        /// <summary>
        /// Armed at the end of every U1qyyxRulm call, whether the attempt succeeded or not.
        /// CheckJoinTimeout disarms it once the deadline passes.
        /// </summary>
        internal bool voYHxIRXBf;
        /// <summary>
        /// Set to true when a join attempt fails to connect or when the join deadline passes.
        /// Nothing in this class resets it.
        /// </summary>
        internal bool FwaHcw3soh;
        /// <summary>
        /// Other players known in the current channel or match, keyed by SessionId. It is filled
        /// from in-game match packets and emptied on every cleanup.
        /// </summary>
        private Dictionary<SessionId, SessionInfo> sessions = new Dictionary<SessionId, SessionInfo>();
        /// <summary>
        /// Maps top-level protocol ids to their handlers. It is filled once in the constructor and
        /// only read afterwards.
        /// </summary>
        private readonly Dictionary<ProtocolId, ProtocolHandler> protocolHandlers = new Dictionary<ProtocolId, ProtocolHandler>();
        /// <summary>
        /// Private clone of the join arguments of the current connection, so later changes by the
        /// caller do not affect it. It is null before the first join and after each cleanup.
        /// </summary>
        internal TcpClientJoinArgs vLEHtLESru;
        /// <summary>
        /// Fixed at construction and read only by OnJoinChannelResult. The branches elsewhere use
        /// the channel kind stored in the join arguments instead.
        /// </summary>
        private ChannelKind channelKind;
        /// <summary>
        /// UTC time of the last join request. It is attached to every diagnostic report sent by
        /// cW0ysIFKHF.
        /// </summary>
        private DateTime joinRequestedAt;
        /// <summary>
        /// Public delegate fields, one per event. They are read only when their queued callback
        /// runs inside Poll, so a handler assigned after an event was queued still receives it, and
        /// a null field at that moment silently drops the event.
        /// </summary>
        public SessionListInChannelHandler YSqH2ZPWy3;
        public JoinChannelEventHandler NUiHedEBj4;
        public LeaveChannelEventHandler QLcH0rhLIl;
        public SessionOnlineEventHandler pQ1HXEQCUh;
        public SessionOfflineEventHandler W9PH4Xfolo;
        public SystemNotificationEventHandler XcQHuTo8LQ;
        public MatchMakingCreateRoomEventHandler mLQHkMF2hL;
        public MatchMakingInviteUserEventHandler t1SHD87Rmb;
        public MatchMakingResponseInviteEventHandler h3UHU472J4;
        public MatchMakingKickUserEventHandler JsTHEEwcUN;
        public MatchMakingUserListInRoomEventHandler uwDH5ITP5u;
        public MatchMakingJoinUserInRoomEventHandler a8aHbKKSOR;
        public MatchMakingLeaveUserInRoomEventHandler dyVHwcM8KI;
        public MatchMakingDestoryRoomEventHandler SjnHgc3bks;
        public MatchMakingInvitedRoomEventHandler O66HO52jXN;
        public MatchMakingResponseEventHandler rdeHfRvu9H;
        public MatchInGameSessionListEventHandler BEyH843dm7;
        public MatchInGameAccessEventHandler PK4HF5ZXZt;
        public MatchInGameLeaveSessionEventHandler LmJHBCNLxo;
        public MatchInGameOnlineSessionEventHandler fLjHCi3Dfv;
        public MatchInGameOfflineSessionEventHandler BVaHamZPiS;
        public MatchInGameChangeSuperGamerEventHandler rj8HZqUGCp;
        public MatchInGameStartEventHandler yxxHAQavYF;
        public MatchResultEventHandler hWRHiTvJej;
        public MatchRelayEventHandler SbNH9q0XAp;
        public MatchChatEventHandler oEmHNc8kXM;
        public ExceptionEventHandler R5hHn3jxWN;
        /// <summary>
        /// Context sent with every login. When IsReconnect is true it also carries the previous
        /// session id. Null means no login context, and in that case OnLoginResult stops before any
        /// channel step.
        /// </summary>
        internal RarsInfo P0AHVgjeMk;
        /// <summary>
        /// Last server time received from a login result or a pong. GetServerTime adds the
        /// milliseconds elapsed since lastServerTimeAt to this value.
        /// </summary>
        private long serverTicks = long.MinValue;
        /// <summary>
        /// True after a login result or pong has been received, false again after each ping.
        /// IsPingDue uses it so that only one ping is in flight at a time.
        /// </summary>
        private bool isTimeSynced;
        /// <summary>
        /// Local UTC time of the last server time sync. The ping interval and the connection
        /// timeout are both measured from it.
        /// </summary>
        private DateTime lastServerTimeAt = DateTime.UtcNow;
        /// <summary>
        /// Next receive sequence the client expects. It goes into every ping, vLPjhlCOlGb drops any
        /// server message numbered below it, and it advances past each message that is accepted.
        /// </summary>
        internal uint vDGHhwIWVO;
        /// <summary>
        /// Next send sequence. It is post-incremented for each ClientMessage, and OnLoginResult
        /// seeds it from the server.
        /// </summary>
        internal uint Xt3H6NuUH3;
        /// <summary>
        /// Starts when CanReconnect first allows a reconnect. It measures how long to wait before
        /// the next attempt.
        /// </summary>
        private Stopwatch reconnectStopwatch = new Stopwatch();
        /// <summary>
        /// Wait in milliseconds before the next reconnect attempt. After each elapsed wait it is
        /// multiplied by TcpSettings.bLFPI37KQ3: with a factor of 2 the waits run 1000, 2000, 4000
        /// ms.
        /// </summary>
        private int reconnectDelay = 1000;
        /// <summary>
        /// DateTime.Now ticks when the current reconnect window opened. long.MaxValue means no
        /// window is open. CanReconnect gives up once the window has lasted TcpSettings.bkWPmx9Hn6
        /// milliseconds.
        /// </summary>
        internal long GxqRjMkW6N = long.MaxValue;
        internal Latency eXxR7djAFC = new Latency();
        /// <summary>
        /// Start, in DateTime.Now ticks, of the current fixed window used for relay rate limiting.
        /// </summary>
        private long relayWindowStart = DateTime.Now.Ticks;
        /// <summary>
        /// Relay bytes accepted in the current window. Both the window start and this count are
        /// reset together when the window expires.
        /// </summary>
        private int relayBytesInWindow;
        /// <summary>
        /// FIFO of closures waiting to run inside Poll. Cleanup does not clear it, so events queued
        /// before a disconnect are still delivered afterwards.
        /// </summary>
        private List<Action> pendingCallbacks = new List<Action>();

        /// <summary>
        /// Handler for one top-level message. Its bool result is ignored by HandleMessages.
        /// </summary>
        private delegate bool ProtocolHandler(TcpPacket msg);

        /// <summary>
        /// Registers one handler per protocol id. Any id missing from this table makes
        /// HandleMessages raise an "Unknown protocol" exception event for that message and continue
        /// with the next one.
        /// </summary>
        public aA603EKUPBQR93jjgc4(ChannelKind channelKind)
        {
            protocolHandlers[ProtocolId.LoginResult] = OnLoginResult;
            protocolHandlers[ProtocolId.JoinChannelResult] = OnJoinChannelResult;
            protocolHandlers[ProtocolId.SessionListInChannel] = OnSessionListInChannel;
            protocolHandlers[ProtocolId.SessionOnline] = OnSessionOnline;
            protocolHandlers[ProtocolId.SessionOffline] = OnSessionOffline;
            protocolHandlers[ProtocolId.ServerMessage] = vLPjhlCOlGb;
            protocolHandlers[ProtocolId.SystemNotification] = OnSystemNotification;
            protocolHandlers[ProtocolId.Pong] = OnPong;
            protocolHandlers[ProtocolId.ChatMessage] = OnChatMessage;
            protocolHandlers[ProtocolId.LeaveChannel] = OnLeaveChannel;
            this.channelKind = channelKind;
        }

        /// <summary>
        /// Every event path goes through here. Closures are appended under the lock and run later
        /// by DispatchCallbacks in the order they were added, on whichever thread calls Poll.
        /// </summary>
        internal void IBPl28o094(Action callback)
        {
            lock (QawH1uhQsd)
            {
                pendingCallbacks.Add(callback);
            }
        }

        /// <summary>
        /// Like every raise helper below, it captures the argument object and tests the handler
        /// field only when the closure runs, not when it is queued.
        /// </summary>
        internal void UArleEHyAo(SessionListInChannelEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (YSqH2ZPWy3 != null)
                {
                    YSqH2ZPWy3(e);
                }
            });
        }

        /// <summary>
        /// Queued by OnLoginResult on a successful first login, by gftjhHWCEHK when the client
        /// disconnects before login, and by the in-game session list after a successful reconnect.
        /// </summary>
        internal void fugl0chZKh(JoinChannelEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (NUiHedEBj4 != null)
                {
                    NUiHedEBj4(e);
                }
            });
        }

        /// <summary>
        /// Queued by AddSession when a session id is replaced, and by gftjhHWCEHK for an ordinary
        /// disconnect after login.
        /// </summary>
        internal void PxhlXxsKOW(LeaveChannelEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (QLcH0rhLIl != null)
                {
                    QLcH0rhLIl(e);
                }
            });
        }

        internal void P6Al4nKyxR(SessionOnlineEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (pQ1HXEQCUh != null)
                {
                    pQ1HXEQCUh(e);
                }
            });
        }

        internal void IQtluJKgFH(SessionOfflineEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (W9PH4Xfolo != null)
                {
                    W9PH4Xfolo(e);
                }
            });
        }

        /// <summary>
        /// Queued by OnSystemNotification for each system notification message.
        /// </summary>
        internal void ryJlk8lqIJ(SystemNotificationEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (XcQHuTo8LQ != null)
                {
                    XcQHuTo8LQ(e);
                }
            });
        }

        /// <summary>
        /// Queued from HandleMatchPacket for S_MatchResponseFail packets.
        /// </summary>
        private void RaiseMatchMakingCreateRoom(MatchMakingInteractionEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (mLQHkMF2hL != null)
                {
                    mLQHkMF2hL(e);
                }
            });
        }

        /// <summary>
        /// Queued from HandleMatchPacket for S_MatchFind packets.
        /// </summary>
        private void RaiseMatchMakingInviteUser(MatchMakingInteractionEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (t1SHD87Rmb != null)
                {
                    t1SHD87Rmb(e);
                }
            });
        }

        /// <summary>
        /// Queued from HandleMatchPacket for S_MatchInviteOtherUser packets.
        /// </summary>
        private void RaiseMatchMakingResponseInvite(MatchMakingInteractionEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (h3UHU472J4 != null)
                {
                    h3UHU472J4(e);
                }
            });
        }

        /// <summary>
        /// Queued from HandleMatchPacket for S_MatchInviteResponseFail packets.
        /// </summary>
        private void RaiseMatchMakingKickUser(MatchMakingInteractionEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (JsTHEEwcUN != null)
                {
                    JsTHEEwcUN(e);
                }
            });
        }

        /// <summary>
        /// Queued for S_MatchWaitUserList. The user list is null unless the error code was Success.
        /// </summary>
        private void RaiseMatchMakingUserListInRoom(MatchMakingGamerInfoListInRoomEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (uwDH5ITP5u != null)
                {
                    uwDH5ITP5u(e);
                }
            });
        }

        /// <summary>
        /// Queued for S_MatchJoinUserInfo. The user info is null unless the error code was Success.
        /// </summary>
        private void RaiseMatchMakingJoinUserInRoom(MatchMakingGamerInfoInRoomEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (a8aHbKKSOR != null)
                {
                    a8aHbKKSOR(e);
                }
            });
        }

        /// <summary>
        /// Queued for S_MatchLeaveUserInfo. The user info is filled on Success and also when the
        /// player was kicked by the room owner.
        /// </summary>
        private void RaiseMatchMakingLeaveUserInRoom(MatchMakingGamerInfoInRoomEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (dyVHwcM8KI != null)
                {
                    dyVHwcM8KI(e);
                }
            });
        }

        /// <summary>
        /// Queued from HandleMatchPacket for S_MatchDealOut packets.
        /// </summary>
        private void RaiseMatchMakingDestroyRoom(MatchMakingInteractionEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (SjnHgc3bks != null)
                {
                    SjnHgc3bks(e);
                }
            });
        }

        /// <summary>
        /// Queued for S_MatchHaveInvite. On a non-success code the room id is SessionId.None and
        /// the token is empty.
        /// </summary>
        private void RaiseMatchMakingInvitedRoom(MatchMakingInvitedRoomEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (O66HO52jXN != null)
                {
                    O66HO52jXN(e);
                }
            });
        }

        /// <summary>
        /// Queued for S_MatchStartResponseOk. It carries the match card date and room info only
        /// when the code was Success.
        /// </summary>
        private void RaiseMatchMakingResponse(MatchMakingResponseEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (rdeHfRvu9H != null)
                {
                    rdeHfRvu9H(e);
                }
            });
        }

        /// <summary>
        /// Queued for S_MatchInGameSessionList, after the listed players have been added to the
        /// session table.
        /// </summary>
        private void RaiseMatchInGameSessionList(MatchInGameSessionListEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (BEyH843dm7 != null)
                {
                    BEyH843dm7(e);
                }
            });
        }

        /// <summary>
        /// Queued for S_MatchOtherInGameOkApply, after the session table or the super-gamer flag
        /// has been updated.
        /// </summary>
        private void RaiseMatchInGameAccess(MatchInGameSessionEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (PK4HF5ZXZt != null)
                {
                    PK4HF5ZXZt(e);
                }
            });
        }

        /// <summary>
        /// Queued for S_MatchOtherGameOutApply, and by gftjhHWCEHK when a logged-in in-game client
        /// disconnects without reconnecting.
        /// </summary>
        private void RaiseMatchInGameLeaveSession(MatchInGameSessionEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (LmJHBCNLxo != null)
                {
                    LmJHBCNLxo(e);
                }
            });
        }

        /// <summary>
        /// Queued from HandleMatchPacket for S_MatchOtherGameLose packets.
        /// </summary>
        private void RaiseMatchInGameOnlineSession(MatchInGameSessionEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (fLjHCi3Dfv != null)
                {
                    fLjHCi3Dfv(e);
                }
            });
        }

        /// <summary>
        /// Queued for S_MatchOtherGameWin, and by gftjhHWCEHK for the local player when an in-game
        /// disconnect will try to reconnect.
        /// </summary>
        private void RaiseMatchInGameOfflineSession(MatchInGameSessionEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (BVaHamZPiS != null)
                {
                    BVaHamZPiS(e);
                }
            });
        }

        /// <summary>
        /// Queued for S_MatchOtherGameSuperGamer after isSuperGamer has been recomputed from the
        /// new record.
        /// </summary>
        private void RaiseMatchInGameChangeSuperGamer(MatchInGameChangeSuperGamerEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (rj8HZqUGCp != null)
                {
                    rj8HZqUGCp(e);
                }
            });
        }

        /// <summary>
        /// The only raise helper without an argument. It is queued for S_MatchAutoStart, which
        /// carries no error code or reason.
        /// </summary>
        private void RaiseMatchInGameStart()
        {
            IBPl28o094(delegate
            {
                if (yxxHAQavYF != null)
                {
                    yxxHAQavYF();
                }
            });
        }

        /// <summary>
        /// Queued from HandleMatchPacket for S_MatchEndWithRecord packets.
        /// </summary>
        private void RaiseMatchResult(MatchResultEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (hWRHiTvJej != null)
                {
                    hWRHiTvJej(e);
                }
            });
        }

        /// <summary>
        /// Queued for S_RelayMatch. The binary data is null unless the code was Success.
        /// </summary>
        private void RaiseMatchRelay(MatchRelayEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (SbNH9q0XAp != null)
                {
                    SbNH9q0XAp(e);
                }
            });
        }

        /// <summary>
        /// Queued for S_ChatMatch. The mode defaults to All and the message to empty unless the
        /// code was Success.
        /// </summary>
        private void RaiseMatchChat(MatchChatEventArgs e)
        {
            IBPl28o094(delegate
            {
                if (oEmHNc8kXM != null)
                {
                    oEmHNc8kXM(e);
                }
            });
        }

        /// <summary>
        /// Routes errors from message handling, connect, send and receive through the queue. Errors
        /// thrown by Poll itself or by a callback skip the queue and call R5hHn3jxWN directly.
        /// </summary>
        private void RaiseException(Exception e)
        {
            IBPl28o094(delegate
            {
                if (R5hHn3jxWN != null)
                {
                    R5hHn3jxWN(e);
                }
            });
        }

        /// <summary>
        /// Takes no lock itself. An id that is not in the table resolves to the local session
        /// rather than null, so a chat or relay sender that is unknown, or that is the local
        /// player, is reported as the local session.
        /// </summary>
        private SessionInfo FindSession(SessionId sessionId)
        {
            SessionInfo result;
            if (!sessions.TryGetValue(sessionId, out result))
            {
                return NQlHRtT7QB;
            }
            return result;
        }

        /// <summary>
        /// The check is by reference, so any session installed by OnLoginResult counts as logged
        /// in. gftjhHWCEHK uses it to choose between a join-failure event and a leave event.
        /// </summary>
        internal bool glOK6cf3fa()
        {
            lock (QawH1uhQsd)
            {
                return !ReferenceEquals(NQlHRtT7QB, SessionInfo.None);
            }
        }

        /// <summary>
        /// Replaces an entry with the same id instead of letting Dictionary.Add throw on the
        /// duplicate key. Before the replacement it queues a leave-channel event for the old entry.
        /// </summary>
        private void AddSession(SessionInfo session)
        {
            SessionInfo sessionInfo;
            if (sessions.TryGetValue(session.SessionId, out sessionInfo))
            {
                PxhlXxsKOW(new LeaveChannelEventArgs
                {
                    Session = sessionInfo
                });
                sessions.Remove(sessionInfo.SessionId);
            }
            sessions.Add(session.SessionId, session);
        }

        /// <summary>
        /// Returns false when the id was not present. The in-game leave path ignores the result.
        /// </summary>
        private bool RemoveSession(SessionId sessionId)
        {
            return sessions.Remove(sessionId);
        }

        /// <summary>
        /// Frames are a 4-byte unsigned length followed by the message. Each pass builds a fresh
        /// view over the unread bytes and stops at the first incomplete frame. Nothing is dequeued
        /// in that case, so the same bytes are parsed again after the next read. A false return
        /// means the length field was invalid; the caller then disconnects, and any messages
        /// already collected are discarded.
        /// </summary>
        private bool TryExtractMessages(out List<ReceivedMessage> messages)
        {
            lock (QawH1uhQsd)
            {
                messages = new List<ReceivedMessage>();
                // An empty queue yields an empty list and success, so a read that only completes a
                // partial frame still re-arms the next read.
                if (receiveQueue.WpPx8N1Ts9() <= 0)
                {
                    return true;
                }
                while (true)
                {
                    TcpPacket packet = new TcpPacket(receiveQueue.aHfxNtoG9L(), receiveQueue.QwPxVfZ5ZK(), receiveQueue.WpPx8N1Ts9());
                    // Stops when this value of the view is below TcpSettings.RcoPy1uOVK, leaving
                    // the remaining bytes queued.
                    if (packet.OTqxrcbKJY() < TcpSettings.RcoPy1uOVK)
                    {
                        break;
                    }
                    // Fewer than four bytes cannot hold the length prefix, so parsing waits for
                    // more data.
                    if (packet.SQ8x1ngCJU() <= 0 || packet.SQ8x1ngCJU() < 4)
                    {
                        return true;
                    }
                    uint length = packet.SxPPwyH63x();
                    // A zero length or a length above TcpSettings.c3GPKlynDS cannot be
                    // resynchronized in a byte stream. It is treated as a broken stream rather
                    // than waiting for more data.
                    if (length == 0 || (long)length > TcpSettings.c3GPKlynDS)
                    {
                        return false;
                    }
                    // Partial body: for example, with a length of 10 and only 6 bytes after the
                    // prefix, parsing returns here and the 10 bytes come in on a later read.
                    if (packet.SQ8x1ngCJU() < (long)length)
                    {
                        return true;
                    }
                    byte[] body = packet.Read(Convert.ToInt32(length));
                    ReceivedMessage message = new ReceivedMessage(body, 0, body.Length);
                    // Reads the protocol id from the start of the body. HandleMessages uses it to
                    // pick the handler.
                    message.WJOPeeUgir = message.Lr0P0Jy8ai.xgGPFeSO5c();
                    messages.Add(message);
                    // Consumes exactly the bytes the view reports as read, so the next iteration
                    // starts at the following frame.
                    receiveQueue.Ya7xgN4m7r(packet.wnqx7fqNxt());
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the head of the send queue into sendBuffer and starts one asynchronous write,
        /// without removing the bytes yet. OnSendCompleted removes them and calls back here, which
        /// keeps draining the queue. On a synchronous failure it wipes the connection through
        /// kStjhR3ZoaV and rethrows. When called from UpdateState, Poll's catch reports that
        /// exception.
        /// </summary>
        private void BeginSend()
        {
            lock (QawH1uhQsd)
            {
                if (isSending || sendQueue.WpPx8N1Ts9() <= 0 || isClosed)
                {
                    return;
                }
                // No writes once teardown has begun or finished, even if bytes are still queued.
                // kStjhR3ZoaV empties the queue later.
                if (k18HldQaca == ConnectionState.Cleaned || k18HldQaca == ConnectionState.Disconnecting || k18HldQaca == ConnectionState.Disconnected)
                {
                    return;
                }
                try
                {
                    isSending = true;
                    // For example, 10000 queued bytes and a 4096-byte buffer send 4096 bytes now.
                    // The completion dequeues them and starts the next write.
                    int count = Math.Min(sendQueue.WpPx8N1Ts9(), sendBuffer.Length);
                    sendBuffer.Initialize();
                    Buffer.BlockCopy(sendQueue.aHfxNtoG9L(), sendQueue.QwPxVfZ5ZK(), sendBuffer, 0, count);
                    // The byte count travels as the async state, so the completion removes exactly
                    // what this write covered.
                    sslStream.BeginWrite(sendBuffer, 0, count, OnSendCompleted, count);
                }
                catch (Exception)
                {
                    isSending = false;
                    kStjhR3ZoaV(false);
                    throw;
                }
            }
        }

        /// <summary>
        /// Starts one asynchronous read into receiveBuffer. It is called once after connecting and
        /// again after each read has been processed, so reads are strictly sequential. A
        /// synchronous failure wipes the connection and rethrows to the caller.
        /// </summary>
        private void BeginReceive()
        {
            lock (QawH1uhQsd)
            {
                if (isReceiving || isClosed)
                {
                    return;
                }
                try
                {
                    isReceiving = true;
                    receiveBuffer.Initialize();
                    sslStream.BeginRead(receiveBuffer, 0, receiveBuffer.Length, OnReceiveCompleted, sslStream);
                }
                catch (Exception)
                {
                    isReceiving = false;
                    kStjhR3ZoaV(false);
                    throw;
                }
            }
        }

        /// <summary>
        /// Field order is protocol id, two version numbers, auth info, then the reconnect context.
        /// Like every outgoing packet here, it calls I8tPz31Iem after its last write and before
        /// Enqueue.
        /// </summary>
        private void SendLogin(ushort firstVersion, ushort secondVersion, AuthClientInfo authInfo, RarsInfo rarsInfo)
        {
            TcpPacket packet = new TcpPacket();
            packet.Write(ProtocolId.Login);
            packet.Write(firstVersion);
            packet.Write(secondVersion);
            packet.Write(authInfo);
            packet.Write(rarsInfo);
            packet.I8tPz31Iem();
            Enqueue(packet);
        }

        /// <summary>
        /// Sends the current receive sequence and the locally estimated server time. The pong later
        /// resets the sync clock through SyncServerTime.
        /// </summary>
        private void SendPing()
        {
            lock (QawH1uhQsd)
            {
                long serverTime = GetServerTime();
                TcpPacket packet = new TcpPacket();
                packet.Write(ProtocolId.Ping);
                packet.Write(vDGHhwIWVO);
                packet.Write(serverTime);
                packet.I8tPz31Iem();
                Enqueue(packet);
            }
        }

        /// <summary>
        /// Every application-level request is nested in a ClientMessage that carries the send
        /// sequence. The counter advances even when Enqueue then drops the packet because the
        /// client is not connected.
        /// </summary>
        internal void JyEyvGRcAc(TcpPacket payload)
        {
            lock (QawH1uhQsd)
            {
                TcpPacket packet = new TcpPacket();
                packet.Write(ProtocolId.ClientMessage);
                packet.Write(Xt3H6NuUH3++);
                packet.Write(payload);
                packet.I8tPz31Iem();
                Enqueue(packet);
            }
        }

        /// <summary>
        /// Only appends bytes and never starts a write. The bytes go out when the next Poll calls
        /// BeginSend through UpdateState, or when an earlier write finishes. Empty packets, and any
        /// packet sent while closed or not Connected, are dropped without error.
        /// </summary>
        private void Enqueue(TcpPacket packet)
        {
            lock (QawH1uhQsd)
            {
                if (packet.VqdxQHWLCh().Count <= 0 || isClosed || k18HldQaca != ConnectionState.Connected)
                {
                    return;
                }
                sendQueue.vRmxwH0VZy(packet.VqdxQHWLCh().Array, packet.VqdxQHWLCh().Offset, packet.VqdxQHWLCh().Count);
            }
        }

        /// <summary>
        /// Single disconnect path. With notify it queues exactly one event chosen by state: an
        /// offline event when reconnecting in-game, a join-failure event before login, an in-game
        /// leave, or a channel leave. Then it closes the transport through GDFyQbipXh. Session and
        /// queue teardown is left to later Poll calls: Disconnecting, then Disconnected, then
        /// either TryReconnect or kStjhR3ZoaV.
        /// </summary>
        internal virtual void gftjhHWCEHK(ErrorInfo errorInfo, bool notify = true, bool tryReconnect = false)
        {
            lock (QawH1uhQsd)
            {
                // Matchmaking connections never reconnect, whatever the caller asked for.
                if (vLEHtLESru != null && vLEHtLESru.sdQcLFjO5H == ChannelKind.MatchMaking)
                {
                    tryReconnect = false;
                }
                if (notify)
                {
                    if (tryReconnect)
                    {
                        // A fresh context is built so the next login tells the server this is a
                        // reconnect of the old session id.
                        P0AHVgjeMk = new RarsInfo();
                        P0AHVgjeMk.IsReconnect = true;
                        P0AHVgjeMk.OldSessionId = NQlHRtT7QB.SessionId;
                        // Opens the reconnect window only once. Repeated failures within one
                        // outage keep the original start time, so the total time allowed is
                        // bounded.
                        if (GxqRjMkW6N >= long.MaxValue)
                        {
                            GxqRjMkW6N = DateTime.Now.Ticks;
                        }
                        if (vLEHtLESru.sdQcLFjO5H == ChannelKind.MatchInGame)
                        {
                            MatchUserGameRecord record = new MatchUserGameRecord();
                            record.m_nickname = NQlHRtT7QB.NickName;
                            record.m_sessionId = NQlHRtT7QB.SessionId;
                            RaiseMatchInGameOfflineSession(new MatchInGameSessionEventArgs
                            {
                                ErrInfo = errorInfo.Category,
                                Reason = errorInfo.Reason,
                                GameRecord = record
                            });
                        }
                    }
                    else if (!glOK6cf3fa())
                    {
                        fugl0chZKh(new JoinChannelEventArgs
                        {
                            ErrInfo = errorInfo,
                            Session = SessionInfo.Local,
                            OuYcGXpDTo = vLEHtLESru == null ? ChannelType.None : vLEHtLESru.ChannelType
                        });
                    }
                    else if (vLEHtLESru.sdQcLFjO5H == ChannelKind.MatchInGame)
                    {
                        // A deliberate in-game leave ends any pending reconnect attempt before the
                        // leave event is queued.
                        QfQlQdSuf6();
                        MatchUserGameRecord record = new MatchUserGameRecord();
                        record.m_nickname = NQlHRtT7QB.NickName;
                        record.m_sessionId = NQlHRtT7QB.SessionId;
                        RaiseMatchInGameLeaveSession(new MatchInGameSessionEventArgs
                        {
                            ErrInfo = errorInfo.Category,
                            Reason = errorInfo.Reason,
                            GameRecord = record
                        });
                    }
                    else
                    {
                        PxhlXxsKOW(new LeaveChannelEventArgs
                        {
                            ErrInfo = errorInfo,
                            Session = NQlHRtT7QB,
                            G6Qc3dDlWu = vLEHtLESru.ChannelType
                        });
                    }
                }
                else if (vLEHtLESru.sdQcLFjO5H == ChannelKind.MatchInGame)
                {
                    // Even a silent in-game disconnect drops the reconnect context, so UpdateState
                    // will clean up instead of reconnecting.
                    QfQlQdSuf6();
                }
                PSgHyAJlyI = true;
                GDFyQbipXh();
            }
        }

        private void SetState(ConnectionState state)
        {
            lock (QawH1uhQsd)
            {
                k18HldQaca = state;
            }
        }

        /// <summary>
        /// Idempotent through isClosed. It closes the stream, then the socket, and clears the
        /// in-flight flags so UpdateState can reach Disconnected. Completions still pending after
        /// the close see isClosed and return early.
        /// </summary>
        internal void GDFyQbipXh()
        {
            lock (QawH1uhQsd)
            {
                if (isClosed)
                {
                    return;
                }
                if (sslStream != null)
                {
                    sslStream.Close();
                }
                if (tcpClient != null)
                {
                    tcpClient.Close();
                }
                isClosed = true;
                isReceiving = false;
                isSending = false;
                SetState(ConnectionState.Disconnecting);
            }
        }

        /// <summary>
        /// Returns every per-connection field to its initial value and sets the state to Cleaned.
        /// With keepSession true, the local session, both sequence counters and the latency data
        /// survive, so a reconnect can present the old identity. The reconnect context and pending
        /// callbacks are not touched here.
        /// </summary>
        internal virtual void kStjhR3ZoaV(bool keepSession = false)
        {
            lock (QawH1uhQsd)
            {
                sslStream = null;
                tcpClient = null;
                receiveQueue.H9CxOAaO9R();
                sendQueue.H9CxOAaO9R();
                sendBuffer.Initialize();
                receiveBuffer.Initialize();
                sessions.Clear();
                dispatching = 0;
                isClosed = false;
                PSgHyAJlyI = false;
                vLEHtLESru = null;
                isSuperGamer = false;
                if (!keepSession)
                {
                    NQlHRtT7QB = SessionInfo.None;
                    ResetSequence();
                    eXxR7djAFC.UfvKocVMV1();
                }
                SetState(ConnectionState.Cleaned);
            }
        }

        /// <summary>
        /// Diagnostic report, sent only when DebugSettings.SMAMAMgbN5 is on. With join arguments
        /// present, only chat channels report, and they add server address, channel date and group
        /// name. If formatting those fails, the exception text is appended instead. Without join
        /// arguments, the plain message is reported.
        /// </summary>
        internal void cW0ysIFKHF(string api, int code, string message)
        {
            if (DebugSettings.SMAMAMgbN5)
            {
                if (vLEHtLESru != null)
                {
                    if (vLEHtLESru.sdQcLFjO5H == ChannelKind.Chat)
                    {
                        try
                        {
                            Singleton<BackendCore>.GetInstance.pUnt6GlPNO(api, code, joinRequestedAt, string.Format("{0} : {1} / {2} / {3}", message, vLEHtLESru.ServerAddress, vLEHtLESru.ChannelInDate, vLEHtLESru.GroupName));
                        }
                        catch (Exception ex)
                        {
                            Singleton<BackendCore>.GetInstance.pUnt6GlPNO(api, code, joinRequestedAt, message + " : " + ex.ToString());
                        }
                    }
                }
                else
                {
                    Singleton<BackendCore>.GetInstance.pUnt6GlPNO(api, code, joinRequestedAt, message);
                }
            }
        }

        /// <summary>
        /// Runs once per Poll. Connected checks the timeout first, then ping. Disconnecting waits
        /// for the transport to be idle. Disconnected either attempts a reconnect or cleans up.
        /// Every poll ends with BeginSend, which is what flushes packets queued since the last
        /// call.
        /// </summary>
        private void UpdateState()
        {
            lock (QawH1uhQsd)
            {
                switch (k18HldQaca)
                {
                    case ConnectionState.Connected:
                        if (IsTimedOut())
                        {
                            // Timeout disconnects always notify and never reconnect, even in-game.
                            gftjhHWCEHK(ErrorInfo.From(ErrorCode.NetworkTimeout, "Session Disconnect (0)"), true, false);
                        }
                        else if (IsPingDue())
                        {
                            StartPing();
                        }
                        break;
                    case ConnectionState.Disconnecting:
                        // Waits until the callback queue is empty as well, so the host sees every
                        // queued event, including the disconnect event, before the client is
                        // cleaned.
                        if (!isReceiving && !isSending && isClosed && pendingCallbacks.Count <= 0)
                        {
                            SetState(ConnectionState.Disconnected);
                        }
                        break;
                    case ConnectionState.Disconnected:
                        if (vLEHtLESru != null && vLEHtLESru.sdQcLFjO5H == ChannelKind.MatchInGame && CanReconnect())
                        {
                            // If the backoff wait has not passed, TryReconnect returns with the
                            // state still Disconnected, so the next poll comes back here and tries
                            // again.
                            TryReconnect();
                        }
                        else
                        {
                            kStjhR3ZoaV(false);
                        }
                        break;
                }
                BeginSend();
            }
        }

        /// <summary>
        /// Runs queued closures one at a time, outside the lock, so socket completions can take the
        /// lock while user code runs. Each closure is removed before it runs, so a closure that
        /// throws is not repeated; its exception goes straight to R5hHn3jxWN. Returns how many
        /// closures ran.
        /// </summary>
        private int DispatchCallbacks()
        {
            // When the flag is already set, dispatching goes on only if the lock can be taken
            // right now, and otherwise returns 0 for this poll. The finally block clears the flag
            // in either case.
            if (Interlocked.CompareExchange(ref dispatching, 1, 0) == 1)
            {
                if (!Monitor.TryEnter(QawH1uhQsd))
                {
                    return 0;
                }
                Monitor.Exit(QawH1uhQsd);
            }
            try
            {
                Action callback = null;
                int count = 0;
                while (true)
                {
                    lock (QawH1uhQsd)
                    {
                        if (pendingCallbacks.Count <= 0)
                        {
                            break;
                        }
                        // Takes the oldest closure, so events arrive in the order they were
                        // queued.
                        callback = pendingCallbacks[0];
                        pendingCallbacks.Remove(callback);
                    }
                    try
                    {
                        if (callback != null)
                        {
                            callback();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (R5hHn3jxWN != null)
                        {
                            R5hHn3jxWN(ex);
                        }
                    }
                    count++;
                }
                return count;
            }
            finally
            {
                Interlocked.Exchange(ref dispatching, 0);
            }
        }

        /// <summary>
        /// Public polling step. It returns the number of callbacks run, or -1 when UpdateState or
        /// CheckJoinTimeout threw. In that case the exception goes to R5hHn3jxWN synchronously and
        /// no callbacks run this round.
        /// </summary>
        private int Poll()
        {
            try
            {
                UpdateState();
                CheckJoinTimeout();
                return DispatchCallbacks();
            }
            catch (Exception ex)
            {
                if (R5hHn3jxWN != null)
                {
                    R5hHn3jxWN(ex);
                }
            }
            return -1;
        }

        /// <summary>
        /// Fires at most once per armed deadline: it clears the armed flag and the deadline, sets
        /// the failure flag, and sends report code 77 with the current state. It does not close the
        /// connection.
        /// </summary>
        private void CheckJoinTimeout()
        {
            if (voYHxIRXBf && DateTime.Now > joinResponseDeadline)
            {
                voYHxIRXBf = false;
                joinResponseDeadline = DateTime.MinValue;
                FwaHcw3soh = true;
                cW0ysIFKHF("Backend.Chat.JoinChannel", 77, string.Format("{0}동안 채널 접속에 대한 응답이 없습니다. 상태 : {1}", 10, k18HldQaca.ToString()));
            }
        }

        /// <summary>
        /// Starts a connection and returns true when the connect was started or finished without
        /// error, not when login succeeded; login arrives later through OnLoginResult. A client
        /// that is already Connected throws. On any failure the transport is closed and wiped, the
        /// failure flag is set and report code 76 is sent. The ten-second join deadline is armed in
        /// every case.
        /// </summary>
        internal bool U1qyyxRulm(TcpClientJoinArgs joinArgs, out ErrorInfo errorInfo)
        {
            lock (QawH1uhQsd)
            {
                if (k18HldQaca == ConnectionState.Connected)
                {
                    throw new Exception("TCP Client is working.");
                }
                // The reconnect path in gftjhHWCEHK has already built this context with the old
                // session id. Only a first join creates a new one here.
                if (P0AHVgjeMk == null)
                {
                    P0AHVgjeMk = new RarsInfo();
                    P0AHVgjeMk.IsReconnect = joinArgs.IsReconnect;
                }
            }
            joinRequestedAt = DateTime.UtcNow;
            // Runs outside the lock. Because it sleeps in a loop while polling, this lets socket
            // completions on other threads take the lock in the meantime.
            ResetForJoin(joinArgs.IsReconnect);
            lock (QawH1uhQsd)
            {
                errorInfo = new ErrorInfo();
                bool succeeded = true;
                try
                {
                    // Resolution goes through the system resolver and may block. Any failure
                    // becomes a CriticalError through the generic catch below.
                    IPAddress[] addresses = Dns.GetHostAddresses(joinArgs.ServerAddress);
                    if (addresses.Length == 0)
                    {
                        throw new Exception("Invalid server address.");
                    }
                    EndPoint endPoint = null;
                    foreach (IPAddress address in addresses)
                    {
                        // The loop keeps overwriting the endpoint, so the last IPv4 address wins.
                        // From the list [IPv6, A, B] with A and B IPv4, B is used. IPv6 addresses
                        // are never used.
                        if (address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            endPoint = new IPEndPoint(address, (int)joinArgs.ServerPort);
                        }
                    }
                    if (endPoint == null)
                    {
                        throw new Exception("Chat server has ipv4 not supported.");
                    }
                    // Stored before connecting because OnConnectCompleted reads the versions and
                    // auth info from this copy.
                    vLEHtLESru = joinArgs.Clone() as TcpClientJoinArgs;
                    SocketError socketError = SocketError.Success;
                    tcpClient = new System.Net.Sockets.TcpClient(AddressFamily.InterNetwork);
                    tcpClient.Client.SendBufferSize = TcpSettings.wuyPdimP4s;
                    tcpClient.Client.ReceiveBufferSize = TcpSettings.XQaPpMPDxx;
                    tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                    SocketAsyncEventArgs connectArgs = new SocketAsyncEventArgs();
                    connectArgs.UserToken = this;
                    connectArgs.Completed += OnConnectCompleted;
                    connectArgs.RemoteEndPoint = endPoint;
                    SetState(ConnectionState.Connecting);
                    // ConnectAsync returns false when it completed synchronously. The Completed
                    // event does not fire in that case, so success calls the handler directly and
                    // failure is read from the args.
                    if (!tcpClient.Client.ConnectAsync(connectArgs))
                    {
                        if (connectArgs.SocketError == SocketError.Success)
                        {
                            OnConnectCompleted(this, connectArgs);
                        }
                        else
                        {
                            socketError = connectArgs.SocketError;
                        }
                    }
                    if (socketError != SocketError.Success)
                    {
                        errorInfo = ErrorInfo.From(socketError, ErrorCode.ConnectFailed, string.Empty);
                        succeeded = false;
                    }
                }
                catch (SocketException ex)
                {
                    errorInfo = ErrorInfo.From(ex.SocketErrorCode, ErrorCode.CriticalError, ex.Message);
                    succeeded = false;
                }
                catch (Exception ex)
                {
                    errorInfo = ErrorInfo.From(SocketError.SocketError, ErrorCode.CriticalError, ex.Message);
                    succeeded = false;
                }
                finally
                {
                    if (!succeeded)
                    {
                        GDFyQbipXh();
                        kStjhR3ZoaV(false);
                        FwaHcw3soh = true;
                        cW0ysIFKHF("Backend.Chat.JoinChannel", 76, string.Format("채널 접속 요청에 실패했습니다. {0}", errorInfo));
                    }
                    // Armed in the finally block, so failed attempts also start a deadline, and
                    // CheckJoinTimeout fires ten seconds later unless a new join re-arms it.
                    voYHxIRXBf = true;
                    joinResponseDeadline = DateTime.Now.AddSeconds(10d);
                }
                return succeeded;
            }
        }

        /// <summary>
        /// A reconnect keeps the local session and sequences and skips closing, because the
        /// transport was already closed during the disconnect. A fresh join closes any current
        /// connection and drives Poll every 10 ms until the state is Cleaned. While it waits,
        /// queued callbacks run on this calling thread.
        /// </summary>
        private void ResetForJoin(bool isReconnect = false)
        {
            if (isReconnect)
            {
                kStjhR3ZoaV(isReconnect);
                return;
            }
            GDFyQbipXh();
            while (true)
            {
                lock (QawH1uhQsd)
                {
                    if (k18HldQaca == ConnectionState.Cleaned)
                    {
                        break;
                    }
                }
                Poll();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Counts other players in the table. In-game session lists also add the local player, who
        /// is then counted too.
        /// </summary>
        private int GetSessionCount()
        {
            lock (QawH1uhQsd)
            {
                return sessions.Count;
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can iterate while packets change the
        /// table.
        /// </summary>
        private List<SessionInfo> GetSessionList()
        {
            lock (QawH1uhQsd)
            {
                return new List<SessionInfo>(sessions.Values);
            }
        }

        /// <summary>
        /// Both enum values must fall in 1 to 3 as bytes. For example, a MatchType cast from 4 or 0
        /// throws before anything is sent.
        /// </summary>
        private void RequestMatch(MatchType matchType, MatchModeType matchModeType, string matchCardIndate)
        {
            lock (QawH1uhQsd)
            {
                if (k18HldQaca != ConnectionState.Connected)
                {
                    throw new Exception("Not connected.");
                }
                if ((byte)matchType == 0 || (byte)matchType > 3)
                {
                    throw new Exception(string.Format("Invalid MatchType. MatchType: {0}", matchType));
                }
                if ((byte)matchModeType == 0 || (byte)matchModeType > 3)
                {
                    throw new Exception(string.Format("Invalid MatchModeType. MatchModeType: {0}", matchModeType));
                }
                WriteMatchFind(matchType, matchModeType, matchCardIndate);
            }
        }

        /// <summary>
        /// Like the other match requests, it throws when not Connected instead of letting Enqueue
        /// drop the packet silently.
        /// </summary>
        private void CancelMatch()
        {
            lock (QawH1uhQsd)
            {
                if (k18HldQaca != ConnectionState.Connected)
                {
                    throw new Exception("Not connected.");
                }
                WriteMatchFindCancel();
            }
        }

        private void CreateRoom()
        {
            lock (QawH1uhQsd)
            {
                if (k18HldQaca != ConnectionState.Connected)
                {
                    throw new Exception("Not connected");
                }
                WriteMatchCreate();
            }
        }

        private void RequestRoomInfo()
        {
            lock (QawH1uhQsd)
            {
                if (k18HldQaca != ConnectionState.Connected)
                {
                    throw new Exception("Not connected");
                }
                WriteMatchRoomInfo();
            }
        }

        /// <summary>
        /// Only the nickname goes out. Whether the kick is allowed is decided by the server, and
        /// the result comes back as match packets.
        /// </summary>
        private void KickUser(string nickName)
        {
            lock (QawH1uhQsd)
            {
                if (k18HldQaca != ConnectionState.Connected)
                {
                    throw new Exception("Not connected");
                }
                WriteKickUser(nickName);
            }
        }

        /// <summary>
        /// The room id and nickname are written in that order, and the request is wrapped in a
        /// ClientMessage like all requests.
        /// </summary>
        private void InviteUser(SessionId roomId, string nickName)
        {
            lock (QawH1uhQsd)
            {
                if (k18HldQaca != ConnectionState.Connected)
                {
                    throw new Exception("Not connected");
                }
                WriteInviteUser(roomId, nickName);
            }
        }

        /// <summary>
        /// Echoes the room id and token taken from an earlier invited-room event.
        /// </summary>
        private void AcceptInvite(SessionId roomId, string roomToken)
        {
            lock (QawH1uhQsd)
            {
                if (k18HldQaca != ConnectionState.Connected)
                {
                    throw new Exception("Not connected");
                }
                WriteInviteAccept(roomId, roomToken);
            }
        }

        private void DeclineInvite(string roomToken)
        {
            lock (QawH1uhQsd)
            {
                if (k18HldQaca != ConnectionState.Connected)
                {
                    throw new Exception("Not connected");
                }
                WriteInviteDecline(roomToken);
            }
        }

        /// <summary>
        /// The check counts UTF-8 bytes, not characters. If TcpSettings.p3EPRqvLru were 100, a
        /// token of 200 bytes would pass and one of 201 would throw.
        /// </summary>
        private void ConfirmMatchStart(string token)
        {
            lock (QawH1uhQsd)
            {
                if (k18HldQaca != ConnectionState.Connected)
                {
                    throw new Exception("Not connected.");
                }
                if (Encoding.UTF8.GetBytes(token).Length > TcpSettings.p3EPRqvLru * 2)
                {
                    throw new Exception(string.Format("Maximum chat size is {0} byte.", TcpSettings.p3EPRqvLru));
                }
                WriteMatchStartResponse(token);
            }
        }

        private void SendMatchResult(MatchGameResult result)
        {
            lock (QawH1uhQsd)
            {
                if (k18HldQaca != ConnectionState.Connected)
                {
                    throw new Exception("Not connected.");
                }
                WriteMatchResult(result);
            }
        }

        /// <summary>
        /// The quota is charged before the packet is built, and a rejected send leaves the byte
        /// count unchanged. The error text gives the window in seconds by dividing
        /// TcpSettings.xjPPcxnIgf by 1000, matching the millisecond comparison in
        /// TryConsumeRelayQuota.
        /// </summary>
        private void SendRelay(byte[] data, int offset, int count)
        {
            lock (QawH1uhQsd)
            {
                if (k18HldQaca != ConnectionState.Connected)
                {
                    throw new Exception("Not connected.");
                }
                if (!TryConsumeRelayQuota(count))
                {
                    if (!isSuperGamer)
                    {
                        throw new Exception(string.Format("The Size of user data can't exceed {0} Bytes In {1} sec", TcpSettings.zr7PPHNAqt, TcpSettings.xjPPcxnIgf / 1000L));
                    }
                    throw new Exception(string.Format("The Size of user data can't exceed {0} Bytes In {1} sec", TcpSettings.BGhPxwG1gS, TcpSettings.xjPPcxnIgf / 1000L));
                }
                WriteRelay(data, offset, count);
            }
        }

        /// <summary>
        /// Uses the same doubled UTF-8 byte limit as ConfirmMatchStart. Multi-byte characters use
        /// up the limit faster than ASCII.
        /// </summary>
        private void SendChat(MatchChatModeType chatModeType, string message)
        {
            lock (QawH1uhQsd)
            {
                if (k18HldQaca != ConnectionState.Connected)
                {
                    throw new Exception("Not connected.");
                }
                if (Encoding.UTF8.GetBytes(message).Length > TcpSettings.p3EPRqvLru * 2)
                {
                    throw new Exception(string.Format("Maximum chat size is {0} byte.", TcpSettings.p3EPRqvLru));
                }
                WriteChat(chatModeType, message);
            }
        }

        /// <summary>
        /// An unknown id returns the local player's nickname, because FindSession falls back to the
        /// local session.
        /// </summary>
        private string GetNickName(SessionId sessionId)
        {
            return FindSession(sessionId).NickName;
        }

        /// <summary>
        /// Starts a latency sample, sends the ping, then clears isTimeSynced. IsPingDue stays false
        /// until the pong re-syncs, so at most one ping is in flight. If no pong arrives,
        /// IsTimedOut ends the connection.
        /// </summary>
        private void StartPing()
        {
            lock (QawH1uhQsd)
            {
                eXxR7djAFC.b8sKMkxAWk();
                SendPing();
                isTimeSynced = false;
            }
        }

        /// <summary>
        /// Called from OnReceiveCompleted while holding the lock. A message that fails, or has an
        /// unknown id, becomes a queued exception event, and the remaining messages in the batch
        /// are still handled.
        /// </summary>
        private void HandleMessages(List<ReceivedMessage> messages)
        {
            lock (QawH1uhQsd)
            {
                foreach (ReceivedMessage message in messages)
                {
                    try
                    {
                        ProtocolHandler handler;
                        if (!protocolHandlers.TryGetValue(message.WJOPeeUgir, out handler))
                        {
                            throw new Exception(string.Format("Unknown protocol. id: {0}", message.WJOPeeUgir));
                        }
                        if (handler != null)
                        {
                            handler(message.Lr0P0Jy8ai);
                        }
                    }
                    catch (Exception ex)
                    {
                        RaiseException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Every server reply starts with an error code and a reason, and the payload follows only
        /// on Success (plus a kick for leave info). A failed reply therefore must not be read past
        /// the reason. The sender is resolved before the switch. Unknown packet types are skipped,
        /// and the result is always true.
        /// </summary>
        private bool HandleMatchPacket(SessionId senderId, TcpPacket packet)
        {
            MatchPacketType packetType = packet.RPoPCN37QN();
            SessionInfo sender = FindSession(senderId);
            switch (packetType)
            {
                case MatchPacketType.S_MatchResponseFail:
                    {
                        ErrorCode errorCode = packet.BF3PA8t2OZ();
                        string reason = packet.gg4Pfomhen();
                        MatchMakingInteractionEventArgs args = new MatchMakingInteractionEventArgs
                        {
                            ErrInfo = errorCode,
                            Reason = reason
                        };
                        RaiseMatchMakingCreateRoom(args);
                        break;
                    }
                case MatchPacketType.S_MatchFind:
                    {
                        ErrorCode errorCode = packet.BF3PA8t2OZ();
                        string reason = packet.gg4Pfomhen();
                        MatchMakingInteractionEventArgs args = new MatchMakingInteractionEventArgs
                        {
                            ErrInfo = errorCode,
                            Reason = reason
                        };
                        RaiseMatchMakingInviteUser(args);
                        break;
                    }
                case MatchPacketType.S_MatchInviteOtherUser:
                    {
                        ErrorCode errorCode = packet.BF3PA8t2OZ();
                        string reason = packet.gg4Pfomhen();
                        MatchMakingInteractionEventArgs args = new MatchMakingInteractionEventArgs
                        {
                            ErrInfo = errorCode,
                            Reason = reason
                        };
                        RaiseMatchMakingResponseInvite(args);
                        break;
                    }
                case MatchPacketType.S_MatchInviteResponseFail:
                    {
                        ErrorCode errorCode = packet.BF3PA8t2OZ();
                        string reason = packet.gg4Pfomhen();
                        MatchMakingInteractionEventArgs args = new MatchMakingInteractionEventArgs
                        {
                            ErrInfo = errorCode,
                            Reason = reason
                        };
                        RaiseMatchMakingKickUser(args);
                        break;
                    }
                case MatchPacketType.S_MatchWaitUserList:
                    {
                        ErrorCode errorCode = packet.BF3PA8t2OZ();
                        string reason = packet.gg4Pfomhen();
                        List<MatchMakingUserInfo> users = null;
                        // On an error code the body has no list, so reading it would consume bytes
                        // that are not there.
                        if (errorCode.Equals(ErrorCode.Success))
                        {
                            users = packet.ardP6JMQRo();
                        }
                        MatchMakingGamerInfoListInRoomEventArgs args = new MatchMakingGamerInfoListInRoomEventArgs
                        {
                            ErrInfo = errorCode,
                            Reason = reason,
                            UserInfos = users
                        };
                        RaiseMatchMakingUserListInRoom(args);
                        break;
                    }
                case MatchPacketType.S_MatchJoinUserInfo:
                    {
                        ErrorCode errorCode = packet.BF3PA8t2OZ();
                        string reason = packet.gg4Pfomhen();
                        MatchMakingUserInfo userInfo = null;
                        if (errorCode.Equals(ErrorCode.Success))
                        {
                            userInfo = packet.BHJPhJC0qT();
                        }
                        MatchMakingGamerInfoInRoomEventArgs args = new MatchMakingGamerInfoInRoomEventArgs
                        {
                            ErrInfo = errorCode,
                            Reason = reason,
                            UserInfo = userInfo
                        };
                        RaiseMatchMakingJoinUserInRoom(args);
                        break;
                    }
                case MatchPacketType.S_MatchLeaveUserInfo:
                    {
                        ErrorCode errorCode = packet.BF3PA8t2OZ();
                        string reason = packet.gg4Pfomhen();
                        MatchMakingUserInfo userInfo = null;
                        // A kick by the owner still carries the leaving user's info, unlike other
                        // errors.
                        if (errorCode.Equals(ErrorCode.Success) || errorCode.Equals(ErrorCode.Match_Making_KickedByOwner))
                        {
                            userInfo = packet.BHJPhJC0qT();
                        }
                        MatchMakingGamerInfoInRoomEventArgs args = new MatchMakingGamerInfoInRoomEventArgs
                        {
                            ErrInfo = errorCode,
                            Reason = reason,
                            UserInfo = userInfo
                        };
                        RaiseMatchMakingLeaveUserInRoom(args);
                        break;
                    }
                case MatchPacketType.S_MatchDealOut:
                    {
                        ErrorCode errorCode = packet.BF3PA8t2OZ();
                        string reason = packet.gg4Pfomhen();
                        MatchMakingInteractionEventArgs args = new MatchMakingInteractionEventArgs
                        {
                            ErrInfo = errorCode,
                            Reason = reason
                        };
                        RaiseMatchMakingDestroyRoom(args);
                        break;
                    }
                case MatchPacketType.S_MatchHaveInvite:
                    {
                        ErrorCode errorCode = packet.BF3PA8t2OZ();
                        string reason = packet.gg4Pfomhen();
                        SessionId roomId = SessionId.None;
                        string roomToken = string.Empty;
                        MatchMakingUserInfo inviteUserInfo = null;
                        if (errorCode.Equals(ErrorCode.Success))
                        {
                            roomId = packet.KgNPaXd56r();
                            roomToken = packet.gg4Pfomhen();
                            inviteUserInfo = packet.BHJPhJC0qT();
                        }
                        MatchMakingInvitedRoomEventArgs args = new MatchMakingInvitedRoomEventArgs
                        {
                            ErrInfo = errorCode,
                            Reason = reason,
                            RoomId = roomId,
                            RoomToken = roomToken,
                            InviteUserInfo = inviteUserInfo
                        };
                        RaiseMatchMakingInvitedRoom(args);
                        break;
                    }
                case MatchPacketType.S_MatchStartResponseOk:
                    {
                        ErrorCode errorCode = packet.BF3PA8t2OZ();
                        string reason = packet.gg4Pfomhen();
                        string matchCardIndate = string.Empty;
                        MatchInGameRoomInfo roomInfo = null;
                        if (errorCode == ErrorCode.Success)
                        {
                            matchCardIndate = packet.gg4Pfomhen();
                            roomInfo = packet.Y6dPWYu7tk();
                        }
                        MatchMakingResponseEventArgs args = new MatchMakingResponseEventArgs
                        {
                            ErrInfo = errorCode,
                            Reason = reason,
                            MatchCardIndate = matchCardIndate,
                            RoomInfo = roomInfo
                        };
                        RaiseMatchMakingResponse(args);
                        break;
                    }
                case MatchPacketType.S_MatchInGameSessionList:
                    {
                        ErrorCode errorCode = packet.BF3PA8t2OZ();
                        string reason = packet.gg4Pfomhen();
                        MatchInGameRoomInfo roomInfo = null;
                        List<MatchUserGameRecord> records = null;
                        if (errorCode == ErrorCode.Success)
                        {
                            roomInfo = packet.Y6dPWYu7tk();
                            records = packet.T4IPqRo0AK();
                            foreach (MatchUserGameRecord item in records)
                            {
                                // The local player's own record is added too, flagged false by the
                                // session id comparison. Later duplicates replace earlier entries
                                // through AddSession.
                                AddSession(new SessionInfo(item.m_sessionId, item.m_nickname, NQlHRtT7QB.SessionId != item.m_sessionId));
                            }
                        }
                        MatchInGameSessionListEventArgs args = new MatchInGameSessionListEventArgs
                        {
                            ErrInfo = errorCode,
                            Reason = reason,
                            RoomInfo = roomInfo,
                            GameRecords = records
                        };
                        RaiseMatchInGameSessionList(args);
                        // The session list is what completes a reconnect. OnLoginResult returns
                        // early for reconnects, so the success join event is queued here, and the
                        // reconnect context and window are then cleared.
                        if (P0AHVgjeMk != null && P0AHVgjeMk.IsReconnect && j3ZlTKUwlv())
                        {
                            lock (QawH1uhQsd)
                            {
                                fugl0chZKh(new JoinChannelEventArgs
                                {
                                    ErrInfo = ErrorInfo.From(ErrorCode.Success, ErrorCode.Tcp_Reconnect_Success, "Reconnect Success"),
                                    Session = NQlHRtT7QB
                                });
                                QfQlQdSuf6();
                            }
                        }
                        break;
                    }
                case MatchPacketType.S_MatchOtherInGameOkApply:
                    {
                        ErrorCode errorCode = packet.BF3PA8t2OZ();
                        string reason = packet.gg4Pfomhen();
                        MatchUserGameRecord matchUserGameRecord = null;
                        if (errorCode.Equals(ErrorCode.Success))
                        {
                            matchUserGameRecord = packet.r70PVxsqg0();
                            lock (QawH1uhQsd)
                            {
                                // Another player joining is added to the table. The local player's
                                // own record only updates the super-gamer flag.
                                bool flag = NQlHRtT7QB.SessionId != matchUserGameRecord.m_sessionId;
                                if (flag)
                                {
                                    SessionInfo sessionInfo = new SessionInfo(matchUserGameRecord.m_sessionId, matchUserGameRecord.m_nickname, flag);
                                    AddSession(sessionInfo);
                                }
                                else
                                {
                                    isSuperGamer = matchUserGameRecord.m_isSuperGamer;
                                }
                            }
                        }
                        MatchInGameSessionEventArgs args = new MatchInGameSessionEventArgs
                        {
                            ErrInfo = errorCode,
                            Reason = reason,
                            GameRecord = matchUserGameRecord
                        };
                        RaiseMatchInGameAccess(args);
                        break;
                    }
                case MatchPacketType.S_MatchOtherGameOutApply:
                    {
                        ErrorCode errorCode = packet.BF3PA8t2OZ();
                        string reason = packet.gg4Pfomhen();
                        MatchUserGameRecord matchUserGameRecord = null;
                        if (errorCode.Equals(ErrorCode.Success))
                        {
                            matchUserGameRecord = packet.r70PVxsqg0();
                            FindSession(matchUserGameRecord.m_sessionId);
                            RemoveSession(matchUserGameRecord.m_sessionId);
                        }
                        MatchInGameSessionEventArgs args = new MatchInGameSessionEventArgs
                        {
                            ErrInfo = errorCode,
                            Reason = reason,
                            GameRecord = matchUserGameRecord
                        };
                        RaiseMatchInGameLeaveSession(args);
                        break;
                    }
                case MatchPacketType.S_MatchOtherGameLose:
                    {
                        ErrorCode errorCode = packet.BF3PA8t2OZ();
                        string reason = packet.gg4Pfomhen();
                        MatchUserGameRecord matchUserGameRecord = null;
                        if (errorCode.Equals(ErrorCode.Success))
                        {
                            matchUserGameRecord = packet.r70PVxsqg0();
                        }
                        MatchInGameSessionEventArgs args = new MatchInGameSessionEventArgs
                        {
                            ErrInfo = errorCode,
                            Reason = reason,
                            GameRecord = matchUserGameRecord
                        };
                        RaiseMatchInGameOnlineSession(args);
                        break;
                    }
                case MatchPacketType.S_MatchOtherGameWin:
                    {
                        ErrorCode errorCode = packet.BF3PA8t2OZ();
                        string reason = packet.gg4Pfomhen();
                        MatchUserGameRecord matchUserGameRecord = null;
                        if (errorCode.Equals(ErrorCode.Success))
                        {
                            matchUserGameRecord = packet.r70PVxsqg0();
                        }
                        MatchInGameSessionEventArgs args = new MatchInGameSessionEventArgs
                        {
                            ErrInfo = errorCode,
                            Reason = reason,
                            GameRecord = matchUserGameRecord
                        };
                        RaiseMatchInGameOfflineSession(args);
                        break;
                    }
                case MatchPacketType.S_MatchOtherGameSuperGamer:
                    {
                        ErrorCode errorCode = packet.BF3PA8t2OZ();
                        string reason = packet.gg4Pfomhen();
                        MatchUserGameRecord oldSuperUserRecord = null;
                        MatchUserGameRecord newSuperUserRecord = null;
                        if (errorCode.Equals(ErrorCode.Success))
                        {
                            // The old holder's record comes first, then the new one. Only the new
                            // one decides whether the local player is now super gamer.
                            oldSuperUserRecord = packet.r70PVxsqg0();
                            newSuperUserRecord = packet.r70PVxsqg0();
                            if (newSuperUserRecord.m_sessionId.Equals(NQlHRtT7QB.SessionId))
                            {
                                isSuperGamer = true;
                            }
                            else
                            {
                                isSuperGamer = false;
                            }
                        }
                        MatchInGameChangeSuperGamerEventArgs args = new MatchInGameChangeSuperGamerEventArgs
                        {
                            ErrInfo = errorCode,
                            Reason = reason,
                            OldSuperUserRecord = oldSuperUserRecord,
                            NewSuperUserRecord = newSuperUserRecord
                        };
                        RaiseMatchInGameChangeSuperGamer(args);
                        break;
                    }
                case MatchPacketType.S_MatchAutoStart:
                    RaiseMatchInGameStart();
                    break;
                case MatchPacketType.S_MatchEndWithRecord:
                    {
                        ErrorCode errorCode = packet.BF3PA8t2OZ();
                        string reason = packet.gg4Pfomhen();
                        MatchResultEventArgs args = new MatchResultEventArgs
                        {
                            ErrInfo = errorCode,
                            Reason = reason
                        };
                        RaiseMatchResult(args);
                        break;
                    }
                case MatchPacketType.S_ChatMatch:
                    {
                        ErrorCode errorCode = packet.BF3PA8t2OZ();
                        string reason = packet.gg4Pfomhen();
                        MatchChatModeType chatModeType = MatchChatModeType.All;
                        string message = string.Empty;
                        if (errorCode == ErrorCode.Success)
                        {
                            chatModeType = packet.CLfPnVUol3();
                            message = packet.gg4Pfomhen();
                        }
                        MatchChatEventArgs args = new MatchChatEventArgs
                        {
                            ErrInfo = errorCode,
                            Reason = reason,
                            From = sender,
                            ChatModeType = chatModeType,
                            Message = message
                        };
                        RaiseMatchChat(args);
                        break;
                    }
                case MatchPacketType.S_RelayMatch:
                    {
                        ErrorCode errorCode = packet.BF3PA8t2OZ();
                        string reason = packet.gg4Pfomhen();
                        int length = int.MinValue;
                        byte[] userDataBinary = null;
                        if (errorCode == ErrorCode.Success)
                        {
                            // Mirrors WriteRelay: an int length, then that many raw bytes.
                            length = packet.n14Pb08lrW();
                            userDataBinary = packet.Read(length);
                        }
                        MatchRelayEventArgs args = new MatchRelayEventArgs
                        {
                            ErrInfo = errorCode,
                            Reason = reason,
                            From = sender,
                            BinaryUserData = userDataBinary
                        };
                        RaiseMatchRelay(args);
                        break;
                    }
            }
            return true;
        }

        /// <summary>
        /// Reads nickname, session id, two sequence numbers and server time, in that order. It
        /// installs the session, syncs the clock, and seeds the receive and send counters from the
        /// first and second number. A reconnect stops there. A first login goes on by channel kind:
        /// chat sends a join request, matchmaking reports success, in-game reports success and
        /// pings right away. Any other kind resets the session and disconnects.
        /// </summary>
        private bool OnLoginResult(TcpPacket packet)
        {
            lock (QawH1uhQsd)
            {
                string nickName = packet.gg4Pfomhen();
                SessionId sessionId = packet.KgNPaXd56r();
                uint seqContent = packet.SxPPwyH63x();
                uint expectedRecvContent = packet.SxPPwyH63x();
                long ticksFromServer = packet.udAPgjxVKV();
                NQlHRtT7QB = new SessionInfo(sessionId, nickName, false);
                SyncServerTime(ticksFromServer);
                SetSequence(seqContent, expectedRecvContent);
                if (P0AHVgjeMk == null)
                {
                    // Without a login context the session is installed but no channel step
                    // follows.
                    return false;
                }
                if (P0AHVgjeMk.IsReconnect)
                {
                    return true;
                }
                switch (vLEHtLESru.sdQcLFjO5H)
                {
                    case ChannelKind.Chat:
                        xRnlskgJpM(vLEHtLESru.GroupName, vLEHtLESru.ChannelInDate);
                        break;
                    case ChannelKind.MatchMaking:
                        fugl0chZKh(new JoinChannelEventArgs
                        {
                            Session = NQlHRtT7QB,
                            ErrInfo = ErrorInfo.Success
                        });
                        break;
                    case ChannelKind.MatchInGame:
                        fugl0chZKh(new JoinChannelEventArgs
                        {
                            Session = NQlHRtT7QB,
                            ErrInfo = ErrorInfo.Success
                        });
                        StartPing();
                        break;
                    default:
                        NQlHRtT7QB = SessionInfo.None;
                        gftjhHWCEHK(ErrorInfo.From(ErrorCode.CriticalError, string.Format("Internal critical error: {0}", vLEHtLESru.sdQcLFjO5H)));
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// For a chat client, success closes the connection through gftjhHWCEHK with notify off, so
        /// no leave or join event is queued. A failure code closes it with a notifying event. For
        /// other channel kinds this message always disconnects with DisconnectFromRemote.
        /// </summary>
        private bool OnJoinChannelResult(TcpPacket packet)
        {
            ErrorCode code = packet.BF3PA8t2OZ();
            string reason = packet.gg4Pfomhen();
            if (channelKind == ChannelKind.Chat)
            {
                if (code == ErrorCode.Success)
                {
                    gftjhHWCEHK(ErrorInfo.Success, false);
                }
                else
                {
                    gftjhHWCEHK(ErrorInfo.From(code, ErrorCode.DisconnectFromRemote, reason));
                }
            }
            else
            {
                gftjhHWCEHK(ErrorInfo.From(code, ErrorCode.DisconnectFromRemote, reason));
            }
            return true;
        }

        /// <summary>
        /// Registered only so the id is known and no "Unknown protocol" event is raised. It reads
        /// nothing and returns false.
        /// </summary>
        private bool OnSessionListInChannel(TcpPacket packet)
        {
            return false;
        }

        private bool OnSessionOnline(TcpPacket packet)
        {
            return false;
        }

        private bool OnSessionOffline(TcpPacket packet)
        {
            return false;
        }

        /// <summary>
        /// Reads sequence, sender and route. A sequence below the expected one was already handled
        /// and is dropped without advancing the counter. Other sequences are accepted even with
        /// gaps: with 5 expected, 4 is dropped, while 7 is processed and 8 becomes expected. Only
        /// R2M routes reach a handler, but every accepted message advances the counter.
        /// </summary>
        internal virtual bool vLPjhlCOlGb(TcpPacket packet)
        {
            uint sequence = packet.SxPPwyH63x();
            SessionId senderSessionId = packet.KgNPaXd56r();
            RouteType routeType = packet.GJTPB15AHD();
            if (sequence < vDGHhwIWVO)
            {
                return true;
            }
            switch (routeType)
            {
                case RouteType.R2M:
                    {
                        HandleMatchPacket(senderSessionId, packet);
                        break;
                    }
            }
            ErRlvuZyHU(sequence);
            return true;
        }

        /// <summary>
        /// Passes the type and text through unchanged as a queued notification event.
        /// </summary>
        private bool OnSystemNotification(TcpPacket packet)
        {
            SystemNotificationType type = packet.c0yPiGpdkh();
            string message = packet.gg4Pfomhen();
            ryJlk8lqIJ(new SystemNotificationEventArgs
            {
                Type = type,
                Message = message
            });
            return true;
        }

        /// <summary>
        /// Reads and discards a leading uint, then uses the server time to re-sync. This resets
        /// both the ping interval and the timeout clock.
        /// </summary>
        private bool OnPong(TcpPacket packet)
        {
            packet.SxPPwyH63x();
            long ticksFromServer = packet.udAPgjxVKV();
            SyncServerTime(ticksFromServer);
            return true;
        }

        /// <summary>
        /// Registered so the id is accepted. The body is left unread and false is returned.
        /// </summary>
        private bool OnChatMessage(TcpPacket packet)
        {
            return false;
        }

        private bool OnLeaveChannel(TcpPacket packet)
        {
            return false;
        }

        /// <summary>
        /// Must be called regularly by the host. Without it no events are delivered, queued packets
        /// are not flushed, and timeouts and reconnects never run.
        /// </summary>
        public int qHTy8oqWWV()
        {
            return Poll();
        }

        /// <summary>
        /// Virtual so derived clients can wrap the join. The base version forwards to U1qyyxRulm
        /// unchanged.
        /// </summary>
        public virtual bool W8bjhYHKJRg(TcpClientJoinArgs joinArgs, out ErrorInfo errorInfo)
        {
            return U1qyyxRulm(joinArgs, out errorInfo);
        }

        /// <summary>
        /// User-initiated disconnect. It notifies but never reconnects, so an in-game client gets a
        /// leave-session event and other clients a leave-channel event.
        /// </summary>
        public void BCQyFYpquj()
        {
            gftjhHWCEHK(ErrorInfo.From(ErrorCode.Success, ErrorCode.Disconnected));
        }

        public int YpDyBIwJ9F()
        {
            return GetSessionCount();
        }

        public List<SessionInfo> fkhyCfYXTH()
        {
            return GetSessionList();
        }

        public void le5ya8FOmW(MatchType matchType, MatchModeType matchModeType, string matchCardIndate)
        {
            RequestMatch(matchType, matchModeType, matchCardIndate);
        }

        public void PdEyZRQlRK()
        {
            CancelMatch();
        }

        public void V7pyAFBhTv()
        {
            CreateRoom();
        }

        public void ogNyikvray()
        {
            RequestRoomInfo();
        }

        public void jCSy9yDuo1(string nickName)
        {
            KickUser(nickName);
        }

        public void N3lyNdsp08(SessionId roomId, string nickName)
        {
            InviteUser(roomId, nickName);
        }

        public void M1qyncrw7Y(SessionId roomId, string roomToken)
        {
            AcceptInvite(roomId, roomToken);
        }

        public void dKuyVuonIk(string roomToken)
        {
            DeclineInvite(roomToken);
        }

        public void Cc4yq7awV0(string token)
        {
            ConfirmMatchStart(token);
        }

        public void SZWyTCFdsd(MatchGameResult result)
        {
            SendMatchResult(result);
        }

        public void v90yWaa852(byte[] data, int offset, int count)
        {
            SendRelay(data, offset, count);
        }

        public void F2myh3Fcb3(MatchChatModeType chatModeType, string message)
        {
            SendChat(chatModeType, message);
        }

        public string C9Ky6jqwFq(SessionId sessionId)
        {
            return GetNickName(sessionId);
        }

        /// <summary>
        /// Reads the state without the lock, so the answer can already be out of date when the
        /// caller acts on it.
        /// </summary>
        public bool j3ZlTKUwlv()
        {
            return k18HldQaca == ConnectionState.Connected;
        }

        /// <summary>
        /// Returns SessionInfo.None before login and after any cleanup that does not keep the
        /// session.
        /// </summary>
        public SessionInfo cXClhH9xoS()
        {
            return NQlHRtT7QB;
        }

        public bool pvPlzD3kgi()
        {
            return isSuperGamer;
        }

        public Latency xiWHjsiYAm()
        {
            return eXxR7djAFC;
        }

        /// <summary>
        /// Milliseconds since the last sync, rounded by Convert.ToInt64 to the nearest whole
        /// number, with halves going to the even neighbour.
        /// </summary>
        private long GetElapsedSinceServerTime()
        {
            return Convert.ToInt64((DateTime.UtcNow - lastServerTimeAt).TotalMilliseconds);
        }

        /// <summary>
        /// Counterpart to StartPing. It calls VohKtkhZ67 on the latency object, marks time as
        /// synced, and restarts the local clock from which GetServerTime, IsPingDue and IsTimedOut
        /// measure.
        /// </summary>
        private void SyncServerTime(long ticksFromServer)
        {
            lock (QawH1uhQsd)
            {
                eXxR7djAFC.VohKtkhZ67();
                isTimeSynced = true;
                serverTicks = ticksFromServer;
                lastServerTimeAt = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Estimate from the last server value plus elapsed milliseconds. For example, 1,000,000
        /// received 250 ms ago gives 1,000,250.
        /// </summary>
        private long GetServerTime()
        {
            lock (QawH1uhQsd)
            {
                return serverTicks + GetElapsedSinceServerTime();
            }
        }

        /// <summary>
        /// True only after a sync and once TcpSettings.io9PQj3lnW milliseconds have passed since
        /// it. While a ping is waiting for its pong, this stays false.
        /// </summary>
        private bool IsPingDue()
        {
            lock (QawH1uhQsd)
            {
                if (!isTimeSynced)
                {
                    return false;
                }
                if (GetElapsedSinceServerTime() < TcpSettings.io9PQj3lnW)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Measured from the last login result or pong, or from the last ResetSequence. Read
        /// without the lock, but only ever called from UpdateState, which holds it.
        /// </summary>
        private bool IsTimedOut()
        {
            if (GetElapsedSinceServerTime() > TcpSettings.rcxPs8KHBR)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Restarts the timeout clock as well, so a fresh connection does not time out immediately
        /// because of an old sync time.
        /// </summary>
        private void ResetSequence()
        {
            lock (QawH1uhQsd)
            {
                isTimeSynced = false;
                vDGHhwIWVO = 0u;
                Xt3H6NuUH3 = 0u;
                lastServerTimeAt = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Needs a context marked as reconnect. Once the window opened by gftjhHWCEHK has lasted
        /// TcpSettings.bkWPmx9Hn6 milliseconds (ticks divided by 10000), it reports "Fail To
        /// Reconnect" and refuses, and UpdateState then cleans up. Otherwise it starts the backoff
        /// stopwatch if it is not already running.
        /// </summary>
        private bool CanReconnect()
        {
            lock (QawH1uhQsd)
            {
                if (P0AHVgjeMk == null)
                {
                    return false;
                }
                if (!P0AHVgjeMk.IsReconnect)
                {
                    return false;
                }
                if ((DateTime.Now.Ticks - GxqRjMkW6N) / 10000L >= TcpSettings.bkWPmx9Hn6)
                {
                    gftjhHWCEHK(ErrorInfo.From(ErrorCode.CriticalError, "Fail To Reconnect"));
                    return false;
                }
                if (!reconnectStopwatch.IsRunning)
                {
                    reconnectStopwatch.Start();
                }
            }
            return true;
        }

        /// <summary>
        /// The first value becomes the expected receive sequence, the second the next send
        /// sequence.
        /// </summary>
        private void SetSequence(uint receiveSequence, uint sendSequence)
        {
            lock (QawH1uhQsd)
            {
                vDGHhwIWVO = receiveSequence;
                Xt3H6NuUH3 = sendSequence;
            }
        }

        /// <summary>
        /// In an unchecked context a sequence of uint.MaxValue wraps the expected value to 0.
        /// </summary>
        internal void ErRlvuZyHU(uint sequence)
        {
            lock (QawH1uhQsd)
            {
                vDGHhwIWVO = sequence + 1;
            }
        }

        /// <summary>
        /// True once the stopwatch passes the current delay. It then grows the delay and stops and
        /// resets the stopwatch, so CanReconnect starts a new wait on the next Disconnected poll.
        /// </summary>
        private bool IsReconnectDelayElapsed()
        {
            lock (QawH1uhQsd)
            {
                if (reconnectStopwatch.ElapsedMilliseconds > reconnectDelay)
                {
                    reconnectDelay *= TcpSettings.bLFPI37KQ3;
                    reconnectStopwatch.Stop();
                    reconnectStopwatch.Reset();
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Runs only after the backoff wait. It marks the stored join arguments as a reconnect,
        /// clones them, and refreshes the access token and client date. In-game joins also get a
        /// new signature computed from that date. Chat joins are re-sent without a signature, and
        /// any other kind disconnects instead. A failed connect is tagged NetworkOffline and handed
        /// back to gftjhHWCEHK with reconnect requested.
        /// </summary>
        private void TryReconnect()
        {
            ErrorInfo errorInfo = null;
            if (!IsReconnectDelayElapsed())
            {
                return;
            }
            vLEHtLESru.IsReconnect = true;
            TcpClientJoinArgs joinArgs = vLEHtLESru.Clone() as TcpClientJoinArgs;
            string text = Singleton<BackendCore>.GetInstance.q0MJQTvA5U();
            joinArgs.AuthInfo.AccessToken = AuthTokenStore.accessToken;
            joinArgs.AuthInfo.ClientDate = text;
            if (joinArgs.sdQcLFjO5H != ChannelKind.Chat)
            {
                if (joinArgs.sdQcLFjO5H == ChannelKind.MatchInGame)
                {
                    joinArgs.AuthInfo.Signature = SignatureHelper.zGGtcYNxVx(Singleton<BackendCore>.GetInstance.UWyJIDUgNb(), AppKeys.zUPmyN9xe8, AppKeys.DNZmPUyRx1, text);
                }
                else
                {
                    gftjhHWCEHK(ErrorInfo.From(ErrorCode.Disconnected, "unknown reconnect type : " + joinArgs.sdQcLFjO5H), true, false);
                    return;
                }
            }
            if (!U1qyyxRulm(joinArgs, out errorInfo))
            {
                errorInfo.Detail = ErrorCode.NetworkOffline;
                gftjhHWCEHK(errorInfo, true, true);
            }
        }

        /// <summary>
        /// Ends the current reconnect attempt: the context is dropped, the backoff stopwatch reset
        /// and the window marked closed, so CanReconnect answers false afterwards.
        /// </summary>
        internal void QfQlQdSuf6()
        {
            lock (QawH1uhQsd)
            {
                P0AHVgjeMk = null;
                reconnectStopwatch.Reset();
                GxqRjMkW6N = long.MaxValue;
            }
        }

        /// <summary>
        /// Chat join request on the R2S route, sent by OnLoginResult. The reply comes back through
        /// OnJoinChannelResult.
        /// </summary>
        internal void xRnlskgJpM(string groupName, string channelInDate)
        {
            TcpPacket packetWriter = new TcpPacket();
            packetWriter.Write(RouteType.R2S);
            packetWriter.Write(ChannelCommand.JoinChannel);
            packetWriter.Write(groupName);
            packetWriter.Write(channelInDate);
            JyEyvGRcAc(packetWriter);
        }

        /// <summary>
        /// The card date is written before the two enums, which is not the parameter order. The
        /// server reads the fields in this written order.
        /// </summary>
        private void WriteMatchFind(MatchType matchType, MatchModeType matchModeType, string matchCardIndate)
        {
            TcpPacket packetWriter = new TcpPacket();
            packetWriter.Write(RouteType.R2M);
            packetWriter.Write(MatchPacketType.C_MatchFind);
            packetWriter.Write(matchCardIndate);
            packetWriter.Write(matchType);
            packetWriter.Write(matchModeType);
            JyEyvGRcAc(packetWriter);
        }

        private void WriteMatchFindCancel()
        {
            TcpPacket packetWriter = new TcpPacket();
            packetWriter.Write(RouteType.R2M);
            packetWriter.Write(MatchPacketType.C_MatchFindCancel);
            JyEyvGRcAc(packetWriter);
        }

        private void WriteMatchCreate()
        {
            TcpPacket packetWriter = new TcpPacket();
            packetWriter.Write(RouteType.R2M);
            packetWriter.Write(MatchPacketType.C_MatchCreate);
            JyEyvGRcAc(packetWriter);
        }

        private void WriteMatchRoomInfo()
        {
            TcpPacket packetWriter = new TcpPacket();
            packetWriter.Write(RouteType.R2M);
            packetWriter.Write(MatchPacketType.C_MatchRoomInfo);
            JyEyvGRcAc(packetWriter);
        }

        private void WriteKickUser(string nickName)
        {
            TcpPacket packetWriter = new TcpPacket();
            packetWriter.Write(RouteType.R2M);
            packetWriter.Write(MatchPacketType.C_MatchKickOutUser);
            packetWriter.Write(nickName);
            JyEyvGRcAc(packetWriter);
        }

        private void WriteInviteUser(SessionId roomId, string nickName)
        {
            TcpPacket packetWriter = new TcpPacket();
            packetWriter.Write(RouteType.R2M);
            packetWriter.Write(MatchPacketType.C_MatchInviteOtherUser);
            packetWriter.Write(roomId);
            packetWriter.Write(nickName);
            JyEyvGRcAc(packetWriter);
        }

        private void WriteInviteAccept(SessionId roomId, string roomToken)
        {
            TcpPacket packetWriter = new TcpPacket();
            packetWriter.Write(RouteType.R2M);
            packetWriter.Write(MatchPacketType.C_MatchInviteResponseOk);
            packetWriter.Write(roomId);
            packetWriter.Write(roomToken);
            JyEyvGRcAc(packetWriter);
        }

        private void WriteInviteDecline(string roomToken)
        {
            TcpPacket packetWriter = new TcpPacket();
            packetWriter.Write(RouteType.R2M);
            packetWriter.Write(MatchPacketType.C_MatchInviteResponseCancel);
            packetWriter.Write(roomToken);
            JyEyvGRcAc(packetWriter);
        }

        private void WriteMatchStartResponse(string token)
        {
            TcpPacket packetWriter = new TcpPacket();
            packetWriter.Write(RouteType.R2M);
            packetWriter.Write(MatchPacketType.C_MatchStartResponseOk);
            packetWriter.Write(token);
            JyEyvGRcAc(packetWriter);
        }

        private void WriteMatchResult(MatchGameResult result)
        {
            TcpPacket packetWriter = new TcpPacket();
            packetWriter.Write(RouteType.R2M);
            packetWriter.Write(MatchPacketType.C_MatchEndWithRecord);
            packetWriter.Write(result);
            JyEyvGRcAc(packetWriter);
        }

        /// <summary>
        /// The explicit count comes first, so the receiver knows how many raw bytes follow. This
        /// matches the S_RelayMatch reader.
        /// </summary>
        private void WriteRelay(byte[] data, int offset, int count)
        {
            TcpPacket packetWriter = new TcpPacket();
            packetWriter.Write(RouteType.R2M);
            packetWriter.Write(MatchPacketType.C_RelayMatch);
            packetWriter.Write(count);
            packetWriter.Write(data, offset, count, false);
            JyEyvGRcAc(packetWriter);
        }

        private void WriteChat(MatchChatModeType chatModeType, string message)
        {
            TcpPacket packetWriter = new TcpPacket();
            packetWriter.Write(RouteType.R2M);
            packetWriter.Write(MatchPacketType.C_ChatMatch);
            packetWriter.Write(chatModeType);
            packetWriter.Write(message);
            JyEyvGRcAc(packetWriter);
        }

        /// <summary>
        /// Accepts the server certificate only when the platform reports no policy errors. A name
        /// mismatch or a broken chain makes AuthenticateAsClient throw, and that surfaces as a
        /// connect error.
        /// </summary>
        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Runs on a socket thread, or synchronously from U1qyyxRulm when the connect finished at
        /// once. A connect that finishes after the client was closed is ignored. Failures
        /// disconnect with a notifying event and no reconnect.
        /// </summary>
        private void OnConnectCompleted(object sender, SocketAsyncEventArgs args)
        {
            lock (QawH1uhQsd)
            {
                try
                {
                    if (isClosed)
                    {
                        return;
                    }
                    if (args.SocketError != SocketError.Success || !tcpClient.Connected)
                    {
                        gftjhHWCEHK(ErrorInfo.From(args.SocketError, ErrorCode.Disconnected, ErrorCode.ConnectFailed, "Connect failed."), true, false);
                        return;
                    }
                    sslStream = new SslStream(tcpClient.GetStream(), false, ValidateServerCertificate, null);
                    // The TLS handshake is synchronous and runs while holding the lock, so other
                    // lock users wait until it finishes.
                    sslStream.AuthenticateAsClient("talrobex");
                    // The state must be Connected before SendLogin, because Enqueue drops packets
                    // in any other state. The login bytes then go out on the next Poll's
                    // BeginSend.
                    SetState(ConnectionState.Connected);
                    SendLogin(vLEHtLESru.TVZcKCYKrV, vLEHtLESru.Bn9cySSEdh, vLEHtLESru.AuthInfo, P0AHVgjeMk);
                    BeginReceive();
                }
                catch (Exception ex)
                {
                    RaiseException(ex);
                    gftjhHWCEHK(ErrorInfo.From(ex), true, false);
                }
            }
        }

        /// <summary>
        /// Clears the sending flag first so a chained BeginSend is allowed. It ends the write, then
        /// removes exactly the bytes that write covered and starts the next one. After a close it
        /// returns without dequeuing. Any error raises an exception event and disconnects without
        /// reconnect.
        /// </summary>
        private void OnSendCompleted(IAsyncResult result)
        {
            lock (QawH1uhQsd)
            {
                try
                {
                    isSending = false;
                    int sent = (int)result.AsyncState;
                    sslStream.EndWrite(result);
                    if (isClosed)
                    {
                        return;
                    }
                    sendQueue.Ya7xgN4m7r(sent);
                    BeginSend();
                }
                catch (Exception ex)
                {
                    RaiseException(ex);
                    gftjhHWCEHK(ErrorInfo.From(ex), true, false);
                }
            }
        }

        /// <summary>
        /// Processes one finished read: append, frame, dispatch, then re-arm. A stream error or a
        /// TLS authentication error disconnects without reconnect.
        /// </summary>
        private void OnReceiveCompleted(IAsyncResult result)
        {
            lock (QawH1uhQsd)
            {
                try
                {
                    isReceiving = false;
                    if (isClosed)
                    {
                        return;
                    }
                    int received = sslStream.EndRead(result);
                    // A zero-byte read means the server closed the stream. This is the only place
                    // in the receive path that asks gftjhHWCEHK to reconnect, which takes effect
                    // only for in-game connections.
                    if (received <= 0)
                    {
                        gftjhHWCEHK(ErrorInfo.From(ErrorCode.CriticalError, ErrorCode.DisconnectFromRemote, "Disconnected from server."), true, true);
                        return;
                    }
                    receiveQueue.vRmxwH0VZy(receiveBuffer, 0, received);
                    List<ReceivedMessage> messages;
                    if (!TryExtractMessages(out messages))
                    {
                        // An invalid length field makes the rest of the byte stream unreadable, so
                        // the connection is dropped instead of trying to resynchronize.
                        gftjhHWCEHK(ErrorInfo.From(ErrorCode.Disconnected, ErrorCode.ProtocolError, "Local receive stream is broken."), true, false);
                        return;
                    }
                    HandleMessages(messages);
                    BeginReceive();
                }
                catch (AuthenticationException ex)
                {
                    RaiseException(ex);
                    gftjhHWCEHK(ErrorInfo.From(ex), true, false);
                }
                catch (Exception ex)
                {
                    RaiseException(ex);
                    gftjhHWCEHK(ErrorInfo.From(ex), true, false);
                }
            }
        }

        /// <summary>
        /// Fixed window of TcpSettings.xjPPcxnIgf milliseconds (ticks divided by 10000). The limit
        /// depends on the super-gamer role. For example, with a 1000-byte limit, sends of 600 and
        /// then 500 in one window give 1100: the second is rolled back to 600 and refused. After
        /// the window expires the count starts again from zero.
        /// </summary>
        private bool TryConsumeRelayQuota(int count)
        {
            long now = DateTime.Now.Ticks;
            if ((now - relayWindowStart) / 10000L >= TcpSettings.xjPPcxnIgf)
            {
                relayWindowStart = now;
                relayBytesInWindow = 0;
            }
            relayBytesInWindow += count;
            if (!isSuperGamer)
            {
                if (relayBytesInWindow > TcpSettings.zr7PPHNAqt)
                {
                    // Rolls back the tentative addition, so a refused send does not use up quota
                    // for later smaller sends in the same window.
                    relayBytesInWindow -= count;
                    return false;
                }
            }
            else if (relayBytesInWindow > TcpSettings.BGhPxwG1gS)
            {
                relayBytesInWindow -= count;
                return false;
            }
            return true;
        }
    }
}
