/*
 * Keeps one TLS-over-TCP connection to a chat and match server, turns the byte stream into
 * length-prefixed packets, and turns the server's replies into queued events for the caller.
 * Network completions run on I/O threads. OnConnectCompleted queues the join request and starts
 * reading, OnReadCompleted frames packets and routes them through packetHandlers, and every Raise
 * method only queues a callback into pendingActions. The owner must call ProcessUpdate again and
 * again. Each call advances the connection state through None, Connecting, Connect, Cancel and
 * Terminate, flushes queued outgoing bytes, and then runs the queued callbacks on the calling
 * thread. Mutable state is guarded by the reentrant lock on SyncRoot, so helpers that lock again
 * from inside a locked caller do not deadlock.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Api;
using Authentication;
using BackEnd.Tcp;
using Connection;
using HttpMethods;
using MessageSerialization;
using Messaging;
using RequestSigning;
using RequestUtilities;
using StreamBuffers;
using TcpLimits;
using ServiceKinds;

namespace ChatClient
{
    /// <summary>
    /// One instance serves one connection at a time for the ChannelType2 kind given to the
    /// constructor, and is reused across reconnects and later connects.
    /// </summary>
    internal class TcpSessionClient
    {
        /// <summary>
        /// The single lock for the fields below, taken both by I/O completion callbacks and by the
        /// thread that calls ProcessUpdate. Monitor locks are reentrant, and the nested lock blocks
        /// throughout rely on that.
        /// </summary>
        internal object SyncRoot;
        private TcpClient tcpClient;
        private SslStream sslStream;
        private bool isClosed;
        /// <summary>
        /// Holds bytes read from the TLS stream that are not yet cut into whole packets; a partial
        /// packet stays here until a later read completes it.
        /// </summary>
        private ReceiveBuffer receiveBuffer;
        /// <summary>
        /// Holds outgoing bytes waiting to be written. EnqueueSend appends, OnWriteCompleted
        /// consumes them one finished write at a time, and Cleanup drops them all.
        /// </summary>
        private ReceiveBuffer sendBuffer;
        /// <summary>
        /// Scratch buffer for one BeginRead; its length caps how many bytes a single read can
        /// deliver.
        /// </summary>
        private byte[] readBytes;
        /// <summary>
        /// Staging copy of the front of sendBuffer for one BeginWrite; its length caps one write,
        /// and the rest waits for the next chained BeginSend.
        /// </summary>
        private byte[] writeBytes;
        /// <summary>
        /// At most one BeginWrite and one BeginRead are outstanding. These flags gate new ones, and
        /// UpdateState waits for both to clear before moving from Cancel to Terminate.
        /// </summary>
        private volatile bool isWriting;
        private volatile bool isReading;
        internal bool IsErrorReported;
        internal ConnectionState State;
        /// <summary>
        /// Set to 1 while RunPendingActions drains the queue. It is switched with Interlocked so a
        /// second caller can see a drain already running.
        /// </summary>
        private volatile int isProcessing;
        /// <summary>
        /// SessionInfo.None is the sentinel for not joined. IsInChannel compares by reference, so
        /// only that exact instance counts as not joined.
        /// </summary>
        internal SessionInfo LocalSession;
        /// <summary>
        /// Taken from the server's access and super-gamer records for the local session; it selects
        /// the larger relay quota in TryReserveRelayBytes.
        /// </summary>
        private bool isSuperGamer;
        /// <summary>
        /// Set by every TryConnect call. Once the deadline passes, UpdateConnectPending clears
        /// IsConnectPending and sets IsReconnectRequested.
        /// </summary>
        private DateTime connectPendingUntil;
        internal bool IsConnectPending;
        internal bool IsReconnectRequested;
        /// <summary>
        /// Known sessions of the current channel or room, keyed by id; in-game session lists add
        /// the local session here too.
        /// </summary>
        private Dictionary<SessionId, SessionInfo> sessions;
        /// <summary>
        /// Maps each incoming packet kind to its reader; filled once in the constructor.
        /// </summary>
        private readonly Dictionary<PacketId, PacketHandler> packetHandlers;
        /// <summary>
        /// Clone of the arguments of the current connect attempt. Cleanup sets it to null, and
        /// TryConnect or Reconnect sets it again.
        /// </summary>
        internal TcpClientJoinArgs JoinArgs;
        /// <summary>
        /// Fixed by the constructor. Only OnLeaveReply reads it; every other branch uses
        /// JoinArgs.connectionKind.
        /// </summary>
        private ChannelType2 channelKind;
        private DateTime lastConnectAttempt;
        public SessionListInChannelHandler SessionListInChannel;
        public JoinChannelEventHandler JoinChannel;
        public LeaveChannelEventHandler LeaveChannel;
        public SessionOnlineEventHandler SessionOnline;
        public SessionOfflineEventHandler SessionOffline;
        public SystemNotificationEventHandler SystemNotification;
        public MatchMakingCreateRoomEventHandler MatchMakingCreateRoom;
        public MatchMakingInviteUserEventHandler MatchMakingInviteUser;
        public MatchMakingResponseInviteEventHandler MatchMakingResponseInvite;
        public MatchMakingKickUserEventHandler MatchMakingKickUser;
        public MatchMakingUserListInRoomEventHandler MatchMakingUserList;
        public MatchMakingJoinUserInRoomEventHandler MatchMakingJoinUser;
        public MatchMakingLeaveUserInRoomEventHandler MatchMakingLeaveUser;
        public MatchMakingDestoryRoomEventHandler MatchMakingDestroyRoom;
        public MatchMakingInvitedRoomEventHandler MatchMakingInvitedRoom;
        public MatchMakingResponseEventHandler MatchMakingResponse;
        public MatchInGameSessionListEventHandler MatchInGameSessionList;
        public MatchInGameAccessEventHandler MatchInGameAccess;

        public MatchInGameLeaveSessionEventHandler MatchInGameLeave;

        public MatchInGameOnlineSessionEventHandler MatchInGameOnline;

        public MatchInGameOfflineSessionEventHandler MatchInGameOffline;

        public MatchInGameChangeSuperGamerEventHandler MatchInGameSuperGamer;

        public MatchInGameStartEventHandler MatchInGameStart;

        public MatchResultEventHandler MatchResult;

        public MatchRelayEventHandler MatchRelay;
        public MatchChatEventHandler MatchChat;

        public ExceptionEventHandler ExceptionRaised;

        /// <summary>
        /// Sent with every join request. A non-null instance with IsReconnect set marks a rejoin:
        /// OnJoinReply then skips the normal join event, and OnInGameSessionList reports reconnect
        /// success instead.
        /// </summary>
        internal RarsInfo ReconnectInfo;

        /// <summary>
        /// Last timestamp received from the server; long.MinValue until the first join or ping
        /// reply.
        /// </summary>
        private long serverTime;

        /// <summary>
        /// False while a ping is outstanding. IsPingDue stays false until a reply sets it again, so
        /// only one ping is in flight at a time.
        /// </summary>
        private bool hasServerTime;

        /// <summary>
        /// Local UTC time at which the last server timestamp arrived; both the ping interval and
        /// the heartbeat timeout are measured from it.
        /// </summary>
        private DateTime serverTimeReceivedAt;

        /// <summary>
        /// Next incoming relay sequence expected. HandleSequencedPacket drops older ones, and the
        /// value is echoed in each ping.
        /// </summary>
        internal uint ReceiveSequence;

        /// <summary>
        /// Next outgoing relay sequence; the start value comes from the server's join reply.
        /// </summary>
        internal uint SendSequence;

        /// <summary>
        /// Measures the wait before the next reconnect attempt against reconnectDelayMs. The delay
        /// grows after each attempt and returns to 1000 ms in ClearReconnectInfo.
        /// </summary>
        private System.Diagnostics.Stopwatch reconnectWatch;

        private int reconnectDelayMs;

        /// <summary>
        /// Local ticks of the first drop in the current reconnect run. long.MaxValue means no run
        /// is active, so HandleError stamps it only once per run.
        /// </summary>
        internal long ReconnectStartTicks;

        internal Latency LatencyTracker;

        /// <summary>
        /// Start ticks and byte total of the current fixed relay-quota window used by
        /// TryReserveRelayBytes.
        /// </summary>
        private long relayWindowStartTicks;

        private int relayBytesInWindow;

        /// <summary>
        /// FIFO queue of event callbacks, filled from any thread and run by RunPendingActions on
        /// the thread that calls ProcessUpdate.
        /// </summary>
        private List<Action> pendingActions;

        /// <summary>
        /// DispatchPackets ignores the bool result.
        /// </summary>
        private delegate bool PacketHandler(PacketBuffer packet);

        /// <summary>
        /// Builds an idle client in state None; nothing connects until Connect is called. readBytes
        /// and writeBytes take the same Limits sizes that TryConnect later gives the socket's
        /// receive and send buffers.
        /// </summary>
        public TcpSessionClient(ChannelType2 kind)
        {
            SyncRoot = new object();
            tcpClient = null;
            sslStream = null;
            isClosed = false;
            receiveBuffer = new ReceiveBuffer();
            sendBuffer = new ReceiveBuffer();
            readBytes = new byte[Limits.DefaultBufferSize];
            writeBytes = new byte[Limits.MaxBufferSize];
            isWriting = false;
            isReading = false;
            IsErrorReported = false;
            State = ConnectionState.None;
            isProcessing = 0;
            LocalSession = SessionInfo.None;
            isSuperGamer = false;
            connectPendingUntil = DateTime.MinValue;
            IsConnectPending = false;
            IsReconnectRequested = false;
            sessions = new Dictionary<SessionId, SessionInfo>();
            packetHandlers = new Dictionary<PacketId, PacketHandler>();
            JoinArgs = null;
            channelKind = ChannelType2.None;
            SessionListInChannel = null;
            JoinChannel = null;
            LeaveChannel = null;
            SessionOnline = null;
            SessionOffline = null;
            SystemNotification = null;
            MatchMakingCreateRoom = null;
            MatchMakingInviteUser = null;
            MatchMakingResponseInvite = null;
            MatchMakingKickUser = null;
            MatchMakingUserList = null;
            MatchMakingJoinUser = null;
            MatchMakingLeaveUser = null;
            MatchMakingDestroyRoom = null;
            MatchMakingInvitedRoom = null;
            MatchMakingResponse = null;
            MatchInGameSessionList = null;
            MatchInGameAccess = null;
            MatchInGameLeave = null;
            MatchInGameOnline = null;
            MatchInGameOffline = null;
            MatchInGameSuperGamer = null;
            MatchInGameStart = null;
            MatchResult = null;
            MatchRelay = null;
            MatchChat = null;
            ExceptionRaised = null;
            ReconnectInfo = null;
            // long.MinValue only marks that no timestamp has arrived yet; hasServerTime is the
            // flag the code actually tests.
            serverTime = long.MinValue;
            hasServerTime = false;
            serverTimeReceivedAt = DateTime.UtcNow;
            ReceiveSequence = 0U;
            SendSequence = 0U;
            reconnectWatch = new System.Diagnostics.Stopwatch();
            reconnectDelayMs = 1000;
            ReconnectStartTicks = long.MaxValue;
            LatencyTracker = new Latency();
            relayWindowStartTicks = DateTime.Now.Ticks;
            relayBytesInWindow = 0;
            pendingActions = new List<Action>();
            // Only these packet kinds are accepted. Any other arriving kind makes DispatchPackets
            // queue an Unknown protocol exception and skip that packet. All match traffic arrives
            // as RelayInGame and is unpacked by HandleSequencedPacket.
            packetHandlers[PacketId.JoinReply] = OnJoinReply;
            packetHandlers[PacketId.LeaveReply] = OnLeaveReply;
            packetHandlers[PacketId.MatchInGame_AccessInRoom] = OnAccessInRoom;
            packetHandlers[PacketId.MatchInGame_LeaveInRoom] = OnLeaveInRoom;
            packetHandlers[PacketId.MatchInGame_OnlineInRoom] = OnOnlineInRoom;
            packetHandlers[PacketId.RelayInGame] = HandleSequencedPacket;
            packetHandlers[PacketId.SystemNotification] = OnSystemNotification;
            packetHandlers[PacketId.PingReply] = OnPingReply;
            packetHandlers[PacketId.HeartBeat] = OnHeartBeat;
            packetHandlers[PacketId.UdpHeartBeat] = OnUdpHeartBeat;
            channelKind = kind;
        }

        /// <summary>
        /// Unknown ids fall back to the local session. So a chat or relay from a session not in the
        /// dictionary is attributed to the local user, and RequestNickName returns the local
        /// nickname.
        /// </summary>
        private SessionInfo FindSession(SessionId sessionId)
        {
            SessionInfo session;
            if (!sessions.TryGetValue(sessionId, out session))
            {
                return LocalSession;
            }
            else
            {
                return session;
            }
        }

        internal bool IsInChannel()
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                return !ReferenceEquals(LocalSession, SessionInfo.None);
            }
        }

        /// <summary>
        /// Replacing an id that is already present first queues a LeaveChannel event for the old
        /// entry; the new record then takes its place without a join event.
        /// </summary>
        private void AddSession(SessionInfo session)
        {
            SessionInfo existing;
            if (sessions.TryGetValue(session.SessionId, out existing))
            {
                RaiseLeaveChannel(new LeaveChannelEventArgs() { Session = existing });

                sessions.Remove(existing.SessionId);
            }

            sessions.Add(session.SessionId, session);
        }

        private bool RemoveSession(SessionId sessionId)
        {
            return sessions.Remove(sessionId);
        }

        /// <summary>
        /// Cuts as many complete frames as the buffer holds. A frame is a 4-byte unsigned length
        /// followed by that many body bytes, and the body's first field is its kind. Returns false
        /// only for a length of 0 or above Limits.ReceiveBufferSize, which the caller treats as a
        /// broken stream. An incomplete frame just ends the loop to wait for more bytes, so a true
        /// result may carry no packets.
        /// </summary>
        private bool TryExtractPackets(out List<PacketEnvelope> packets)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                packets = new List<PacketEnvelope>();

                if (receiveBuffer.DataCount() > 0)
                {
                    while (true)
                    {
                        // The reader is rebuilt on each pass because Consume moves receiveBuffer's
                        // read position past the previous frame.
                        PacketBuffer reader = new PacketBuffer(receiveBuffer.Data(), receiveBuffer.ReadPosition(), receiveBuffer.DataCount());

                        // The loop continues only while the unread length is at least
                        // Limits.ThreadCount and some bytes remain.
                        if (reader.Length() >= Limits.ThreadCount && reader.Remaining() > 0)
                        {
                            if (reader.Remaining() >= 4)
                            {
                                uint size = reader.ReadUInt32();

                                if (size > 0 && size <= Limits.ReceiveBufferSize)
                                {
                                    if (reader.Remaining() >= size)
                                    {
                                        byte[] body = reader.Read(Convert.ToInt32(size));

                                        PacketEnvelope envelope = new PacketEnvelope(body, 0, body.Length);

                                        envelope.Kind = envelope.Payload.ReadServerKind();

                                        packets.Add(envelope);

                                        // Position covers the header plus the body: a length of 10
                                        // consumes 14 bytes, which leaves the next frame at the
                                        // read position.
                                        receiveBuffer.Consume(reader.Position());
                                    }
                                    else
                                    {

                                        break;
                                    }
                                }
                                else
                                {

                                    return false;
                                }
                            }
                            else
                            {

                                break;
                            }
                        }
                        else
                        {

                            break;
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Starts at most one write, taken from the front of sendBuffer. Nothing is sent in state
        /// None, Cancel or Terminate. The byte count rides along as the async state so
        /// OnWriteCompleted consumes exactly what was written. If the write cannot start, Cleanup
        /// clears the stream and buffers and the exception is rethrown.
        /// </summary>
        private void BeginSend()
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (!isWriting && sendBuffer.DataCount() > 0)
                {
                    if (!isClosed)
                    {
                        if (State != ConnectionState.None && State != ConnectionState.Cancel && State != ConnectionState.Terminate)
                        {
                            try
                            {
                                isWriting = true;

                                // With 5000 bytes queued and a larger writeBytes, all 5000 go out
                                // in one write. If more is queued than writeBytes holds, the
                                // remainder goes out in the chained write.
                                int count = Math.Min(sendBuffer.DataCount(), writeBytes.Length);

                                Array.Clear(writeBytes, 0, writeBytes.Length);

                                Buffer.BlockCopy(sendBuffer.Data(), sendBuffer.ReadPosition(), writeBytes, 0, count);

                                sslStream.BeginWrite(writeBytes, 0, count, OnWriteCompleted, count);
                            }
                            catch (Exception)
                            {
                                isWriting = false;

                                Cleanup();

                                throw;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps one read outstanding. The stream itself is passed as the async state so
        /// OnReadCompleted can tell a completion from this stream apart from one of an earlier
        /// connection.
        /// </summary>
        private void BeginReceive()
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (!isReading)
                {
                    if (!isClosed)
                    {
                        try
                        {
                            isReading = true;

                            Array.Clear(readBytes, 0, readBytes.Length);

                            sslStream.BeginRead(readBytes, 0, readBytes.Length, OnReadCompleted, sslStream);
                        }
                        catch (Exception)
                        {
                            isReading = false;

                            Cleanup();

                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The join request carries both ports, the authentication data and ReconnectInfo. It is
        /// only queued in sendBuffer, so it goes out on the next BeginSend.
        /// </summary>
        private void SendJoin(ushort primaryPort, ushort secondaryPort, AuthClientInfo authInfo, RarsInfo reconnectInfo)
        {
            PacketBuffer writer = new PacketBuffer();

            writer.Write(PacketId.Join);
            writer.Write(primaryPort);
            writer.Write(secondaryPort);
            writer.Write(authInfo);
            writer.Write(reconnectInfo);

            writer.WriteLength();

            EnqueueSend(writer);
        }

        /// <summary>
        /// The ping reports the next expected relay sequence and the client's estimate of server
        /// time, both read under one lock so they belong together.
        /// </summary>
        private void SendPing()
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                long now = GetServerTime();

                PacketBuffer writer = new PacketBuffer();

                writer.Write(PacketId.Ping);
                writer.Write(ReceiveSequence);
                writer.Write(now);

                writer.WriteLength();

                EnqueueSend(writer);
            }
        }

        /// <summary>
        /// Wraps a payload as a Relay packet numbered by a post-incremented SendSequence: with
        /// SendSequence at 3, the packet carries 3 and the next one gets 4. The lock keeps
        /// numbering order and enqueue order the same across threads.
        /// </summary>
        internal void SendWrappedPacket(PacketBuffer payload)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                PacketBuffer writer = new PacketBuffer();

                writer.Write(PacketId.Relay);

                writer.Write(SendSequence++);
                writer.Write(payload);

                writer.WriteLength();

                EnqueueSend(writer);
            }
        }

        /// <summary>
        /// Empty packets are dropped without notice, and so is anything queued outside state
        /// Connect or after Close. Requests made while connecting or tearing down are lost, not
        /// buffered.
        /// </summary>
        private void EnqueueSend(PacketBuffer packet)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (packet.AsSegment().Count > 0 && !isClosed)
                {
                    if (State == ConnectionState.Connect)
                    {
                        sendBuffer.Append(packet.AsSegment().Array, packet.AsSegment().Offset, packet.AsSegment().Count);
                    }
                }
            }
        }

        /// <summary>
        /// Main teardown path. It picks one notification from the flags and the current membership,
        /// queues it, marks the error as reported and closes the sockets. The rest of the teardown
        /// happens on later ticks in UpdateState. With notify false it closes without an event.
        /// </summary>
        internal virtual void HandleError(ErrorInfo error, bool notify = true, bool reconnect = false)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (JoinArgs != null)
                {
                    // Matchmaking connections never reconnect, whatever the caller asked for.
                    if (JoinArgs.connectionKind == ChannelType2.MatchMaking)
                    {
                        reconnect = false;
                    }
                }

                if (notify)
                {
                    // Reconnect path: a fresh ReconnectInfo carries the old session id, so the
                    // next join request includes it; no leave is reported.
                    if (reconnect)
                    {
                        ReconnectInfo = new RarsInfo();
                        ReconnectInfo.IsReconnect = true;
                        ReconnectInfo.OldSessionId = LocalSession.SessionId;

                        // Only the first failure of a run stamps the start, so retries within the
                        // run do not extend the window that CanReconnect checks.
                        if (ReconnectStartTicks == long.MaxValue)
                        {
                            ReconnectStartTicks = DateTime.Now.Ticks;
                        }

                        // In a game, the local player is reported offline instead of as having
                        // left.
                        if (JoinArgs.connectionKind == ChannelType2.MatchInGame)
                        {
                            MatchUserGameRecord record = new MatchUserGameRecord();
                            record.m_nickname = LocalSession.NickName;
                            record.m_sessionId = LocalSession.SessionId;
                            RaiseMatchInGameOffline(new MatchInGameSessionEventArgs() { ErrInfo = error.Category, Reason = error.Reason, GameRecord = record });
                        }
                    }
                    else if (!IsInChannel())
                    {
                        // Not yet joined, so the failure is reported as a failed join.
                        RaiseJoinChannel(new JoinChannelEventArgs() { ErrInfo = error, Session = SessionInfo.Local, Channel = JoinArgs == null ? ChannelType.None : JoinArgs.ChannelType });
                    }
                    else
                    {
                        if (JoinArgs.connectionKind == ChannelType2.MatchInGame)
                        {
                            // A final in-game leave ends any reconnect run and resets its backoff.
                            ClearReconnectInfo();

                            MatchUserGameRecord record = new MatchUserGameRecord();
                            record.m_nickname = LocalSession.NickName;
                            record.m_sessionId = LocalSession.SessionId;
                            RaiseMatchInGameLeave(new MatchInGameSessionEventArgs() { ErrInfo = error.Category, Reason = error.Reason, GameRecord = record });
                        }
                        else
                        {
                            RaiseLeaveChannel(new LeaveChannelEventArgs() { ErrInfo = error, Session = LocalSession, Channel = JoinArgs.ChannelType });
                        }
                    }
                }
                else
                {
                    if (JoinArgs.connectionKind == ChannelType2.MatchInGame)
                    {
                        ClearReconnectInfo();
                    }
                }

                IsErrorReported = true;

                Close();
            }
        }

        private void SetState(ConnectionState state)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                State = state;
            }
        }

        /// <summary>
        /// Idempotent through isClosed. Clearing isReading and isWriting here lets UpdateState move
        /// on from Cancel without waiting for outstanding I/O callbacks.
        /// </summary>
        internal void Close()
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (!isClosed)
                {
                    if (sslStream != null)
                    {
                        sslStream.Close();
                    }

                    if (tcpClient != null)
                    {
                        tcpClient.Close();
                    }

                    isClosed = true;
                    isReading = false;
                    isWriting = false;

                    SetState(ConnectionState.Cancel);
                }
            }
        }

        /// <summary>
        /// Returns the client to state None with empty buffers and no sessions, ready for a new
        /// TryConnect. With isReconnect set it keeps LocalSession, the sequence counters and the
        /// latency data. IsInChannel then stays true during the rejoin, and HandleError can still
        /// read the old session id.
        /// </summary>
        internal virtual void Cleanup(bool isReconnect = false)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                sslStream = null;
                tcpClient = null;

                receiveBuffer.ConsumeAll();
                sendBuffer.ConsumeAll();

                Array.Clear(writeBytes, 0, writeBytes.Length);
                Array.Clear(readBytes, 0, readBytes.Length);

                sessions.Clear();

                isProcessing = 0;
                // isClosed goes back to false so the next connection's reads and writes are not
                // refused.
                isClosed = false;
                IsErrorReported = false;
                JoinArgs = null;
                isSuperGamer = false;

                if (!isReconnect)
                {
                    LocalSession = SessionInfo.None;
                    ResetSequences();
                    LatencyTracker.Reset();
                }

                SetState(ConnectionState.None);
            }
        }

        /// <summary>
        /// One tick of the connection state machine, run on each ProcessUpdate. Connect checks that
        /// the link is alive. Cancel waits until no read or write is flagged, the stream is closed
        /// and the event queue is empty, then moves to Terminate. Terminate either starts an
        /// in-game reconnect or cleans up back to None. Every tick ends by trying to flush
        /// sendBuffer.
        /// </summary>
        private void UpdateState()
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                switch (State)
                {
                    case ConnectionState.None:
                        break;
                    case ConnectionState.Connecting:
                        break;
                    case ConnectionState.Connect:
                        // The heartbeat check comes before pinging: no server timestamp for longer
                        // than Limits.HeartbeatTimeoutMs closes the link without a reconnect.
                        if (IsHeartbeatTimedOut())
                        {
                            HandleError(ErrorInfo.From(ErrorCode.NetworkTimeout, "Session Disconnect (0)"), true, false);
                        }
                        else if (IsPingDue())
                        {
                            PingServer();
                        }
                        break;
                    case ConnectionState.Cancel:
                        if (!isReading && !isWriting)
                        {
                            if (isClosed)
                            {
                                // Requiring an empty queue means the events queued during the
                                // close are delivered before the client reaches Terminate.
                                if (pendingActions.Count == 0)
                                {
                                    SetState(ConnectionState.Terminate);
                                }
                            }
                        }
                        break;
                    case ConnectionState.Terminate:
                        if (JoinArgs != null)
                        {
                            if (JoinArgs.connectionKind == ChannelType2.MatchInGame)
                            {
                                // If the reconnect delay has not passed, Reconnect returns without
                                // changing State. Terminate then repeats on the next tick until an
                                // attempt starts or CanReconnect gives up.
                                if (CanReconnect())
                                {
                                    Reconnect();
                                    break;
                                }
                            }
                        }

                        Cleanup();
                        break;
                }

                BeginSend();
            }
        }

        /// <summary>
        /// Drains pendingActions in FIFO order and returns how many ran. Each action is taken under
        /// the lock but invoked outside it, and actions queued in the meantime are picked up by the
        /// same loop. A handler exception goes straight to ExceptionRaised and the loop continues.
        /// </summary>
        private int RunPendingActions()
        {
            // If isProcessing is already 1, the call returns 0 only when SyncRoot cannot be taken
            // at once; when the lock is free, it releases it and drains anyway.
            if (Interlocked.CompareExchange(ref isProcessing, 1, 0) == 1)
            {
                if (!Monitor.TryEnter(SyncRoot))
                {

                    return 0;
                }
                else
                {
                    Monitor.Exit(SyncRoot);
                }
            }

            try
            {
                Action action = null;

                int count = 0;

                while (true)
                {
                    object syncRoot = SyncRoot;
                    lock (syncRoot)
                    {
                        if (pendingActions.Count > 0)
                        {
                            action = pendingActions[0];

                            pendingActions.Remove(action);
                        }
                        else
                        {
                            break;
                        }
                    }

                    try
                    {
                        action?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        ExceptionRaised?.Invoke(ex);
                    }

                    count++;
                }

                return count;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The flag is reset even when an action or the loop throws.
                Interlocked.Exchange(ref isProcessing, 0);
            }
        }

        /// <summary>
        /// Returns the number of callbacks run, or -1 after an exception from the state machine.
        /// That exception goes to ExceptionRaised directly, not through the queue.
        /// </summary>
        private int Update()
        {
            int result;

            try
            {
                UpdateState();

                UpdateConnectPending();

                result = RunPendingActions();
            }
            catch (Exception ex)
            {
                ExceptionRaised?.Invoke(ex);
                result = -1;
            }

            return result;
        }

        /// <summary>
        /// Ten seconds after any TryConnect, successful or not, this sets IsReconnectRequested;
        /// only this method clears IsConnectPending.
        /// </summary>
        private void UpdateConnectPending()
        {
            if (IsConnectPending)
            {
                if (connectPendingUntil <= DateTime.Now)
                {
                    IsConnectPending = false;
                    connectPendingUntil = DateTime.MinValue;
                    IsReconnectRequested = true;
                }
            }
        }

        /// <summary>
        /// Starts an asynchronous connect and returns whether it began without error; the TLS
        /// handshake, the join request and the join reply follow through callbacks and
        /// ProcessUpdate. Throws if the client is already in state Connect. A ReconnectInfo left by
        /// HandleError is kept so the join announces a rejoin; otherwise a fresh one takes
        /// IsReconnect from args.
        /// </summary>
        internal bool TryConnect(TcpClientJoinArgs args, out ErrorInfo error)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (State == ConnectionState.Connect)
                {
                    throw new Exception("TCP Client is working.");
                }

                if (ReconnectInfo == null)
                {
                    ReconnectInfo = new RarsInfo();
                    ReconnectInfo.IsReconnect = args.IsReconnect;
                }
            }

            lastConnectAttempt = DateTime.UtcNow;

            // A normal connect tears down any previous connection and pumps Update until state
            // None. A reconnect only cleans up, because UpdateState has already closed the old
            // link.
            ResetConnection(args.IsReconnect);

            object syncRoot2 = SyncRoot;
            lock (syncRoot2)
            {
                error = new ErrorInfo();

                bool succeeded = true;

                try
                {

                    var servers = System.Net.Dns.GetHostAddresses(args.ServerAddress);

                    if (servers.Length == 0)
                    {
                        throw new Exception("Invalid server address.");
                    }

                    System.Net.EndPoint endPoint = null;

                    // Each IPv4 address overwrites the one before, so the last IPv4 entry in the
                    // resolved list is used; IPv6 addresses are skipped.
                    foreach (var ip in servers)
                    {
                        if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            endPoint = new System.Net.IPEndPoint(ip, (int)args.ServerPort);
                        }
                    }

                    if (endPoint == null)
                    {
                        throw new Exception("Chat server has ipv4 not supported.");
                    }

                    // Cloned so later changes to the caller's args do not reach this connection or
                    // a later Reconnect.
                    JoinArgs = args.Clone() as TcpClientJoinArgs;

                    SocketError socketError = SocketError.Success;

                    tcpClient = new TcpClient(System.Net.Sockets.AddressFamily.InterNetwork);

                    tcpClient.Client.SendBufferSize = Limits.MaxBufferSize;

                    tcpClient.Client.ReceiveBufferSize = Limits.DefaultBufferSize;

                    tcpClient.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.KeepAlive, true);

                    SocketAsyncEventArgs connectArgs = new SocketAsyncEventArgs();

                    connectArgs.UserToken = this;

                    connectArgs.Completed += OnConnectCompleted;

                    connectArgs.RemoteEndPoint = endPoint;

                    SetState(ConnectionState.Connecting);

                    // ConnectAsync returns false when it finished synchronously, and then
                    // Completed is not raised. So a successful synchronous connect calls
                    // OnConnectCompleted directly.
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
                        error = ErrorInfo.From(socketError, ErrorCode.ConnectFailed, string.Empty);

                        succeeded = false;
                    }
                }
                catch (SocketException ex)
                {
                    error = ErrorInfo.From(ex.SocketErrorCode, ErrorCode.Exception, ex.Message);

                    succeeded = false;
                }
                catch (Exception ex2)
                {
                    error = ErrorInfo.From(SocketError.SocketError, ErrorCode.Exception, ex2.Message);

                    succeeded = false;
                }
                finally
                {
                    // On failure the socket is closed and cleaned up at once. State returns to
                    // None, no Terminate-based reconnect follows, and IsReconnectRequested is set
                    // instead.
                    if (!succeeded)
                    {
                        Close();

                        Cleanup(args.IsReconnect);

                        IsReconnectRequested = true;
                    }

                    // The 10-second pending window starts whether or not the connect began.
                    IsConnectPending = true;

                    connectPendingUntil = DateTime.Now.AddSeconds(10.0);
                }

                return succeeded;
            }
        }

        /// <summary>
        /// For a normal connect, Close moves to Cancel, and each Update then steps through
        /// Terminate and Cleanup until None, polling every 10 ms. From an idle client this takes
        /// two Update passes: Cancel to Terminate, then Terminate to None. These passes also run
        /// queued callbacks on the calling thread.
        /// </summary>
        private void ResetConnection(bool isReconnect = false)
        {
            if (isReconnect)
            {
                Cleanup(isReconnect);
            }
            else
            {
                Close();

                while (true)
                {
                    object syncRoot = SyncRoot;
                    lock (syncRoot)
                    {
                        if (State == ConnectionState.None)
                        {
                            break;
                        }
                    }

                    Update();

                    Thread.Sleep(10);
                }
            }
        }

        private int CountSessions()
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                return sessions.Count;
            }
        }

        /// <summary>
        /// Returns a snapshot, so callers can iterate it while the dictionary changes.
        /// </summary>
        private List<SessionInfo> CopySessions()
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                return new List<SessionInfo>(sessions.Values);
            }
        }

        /// <summary>
        /// Like the other Request*Checked methods, this throws unless the state is Connect and
        /// sends nothing in that case. It also rejects None and any value beyond MMR or TeamOnTeam
        /// before a packet is built.
        /// </summary>
        private void RequestMatchChecked(MatchType matchType, MatchModeType modeType, string roomToken)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (State != ConnectionState.Connect)
                {
                    throw new Exception("Not connected.");
                }

                if (matchType == MatchType.None || matchType > MatchType.MMR)
                {
                    throw new Exception(string.Format("Invalid MatchType. MatchType: {0}", matchType));
                }

                if (modeType == MatchModeType.None || modeType > MatchModeType.TeamOnTeam)
                {
                    throw new Exception(string.Format("Invalid MatchModeType. MatchModeType: {0}", modeType));
                }

                SendCreateRoom(matchType, modeType, roomToken);
            }
        }

        private void RequestRoomListChecked()
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (State != ConnectionState.Connect)
                {
                    throw new Exception("Not connected.");
                }

                SendLeaveUser();
            }
        }

        private void RequestRoomInfoChecked()
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (State != ConnectionState.Connect)
                {
                    throw new Exception("Not connected");
                }

                SendDestroyRoom();
            }
        }

        private void RequestMatchGameEndChecked()
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (State != ConnectionState.Connect)
                {
                    throw new Exception("Not connected");
                }

                SendUserListRequest();
            }
        }

        private void RequestRoomTokenChecked(string value)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (State != ConnectionState.Connect)
                {
                    throw new Exception("Not connected");
                }

                SendChangeLocalInfo(value);
            }
        }

        private void RequestInviteUserChecked(SessionId sessionId, string value)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (State != ConnectionState.Connect)
                {
                    throw new Exception("Not connected");
                }

                SendInviteUser(sessionId, value);
            }
        }

        private void RequestKickUserChecked(SessionId sessionId, string value)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (State != ConnectionState.Connect)
                {
                    throw new Exception("Not connected");
                }

                SendKickUser(sessionId, value);
            }
        }

        private void RequestJoinRoomChecked(string value)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (State != ConnectionState.Connect)
                {
                    throw new Exception("Not connected");
                }

                SendReplyInvite(value);
            }
        }

        private void RequestMatchTextChatChecked(string message)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (State != ConnectionState.Connect)
                {
                    throw new Exception("Not connected.");
                }

                // The limit is counted in UTF-8 bytes, not characters, and is twice
                // Limits.PacketHeaderSize; a character that encodes to 3 bytes uses 3 of it.
                if (System.Text.Encoding.UTF8.GetBytes(message).Length > Limits.PacketHeaderSize * 2)
                {
                    throw new Exception(string.Format("Maximum chat size is {0} byte.", Limits.PacketHeaderSize));
                }

                SendTextChat(message);
            }
        }

        private void RequestMatchResultChecked(MatchGameResult result)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (State != ConnectionState.Connect)
                {
                    throw new Exception("Not connected.");
                }

                SendMatchResult(result);
            }
        }

        private void RequestBinaryRelayChecked(byte[] data, int offset, int count)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (State != ConnectionState.Connect)
                {
                    throw new Exception("Not connected.");
                }

                // The quota is reserved before sending. A refused call leaves the window total
                // unchanged and throws, naming the cap that applies to this user.
                if (!TryReserveRelayBytes(count))
                {
                    if (!isSuperGamer)
                    {
                        throw new Exception(string.Format("The Size of user data can't exceed {0} Bytes In {1} sec", Limits.MaxPacketSize, Limits.PingIntervalMs / 1000L));
                    }
                    else
                    {
                        throw new Exception(string.Format("The Size of user data can't exceed {0} Bytes In {1} sec", Limits.MaxBatchSize, Limits.PingIntervalMs / 1000L));
                    }
                }

                SendRelay(data, offset, count);
            }
        }

        private void RequestMatchChatChecked(MatchChatModeType mode, string message)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (State != ConnectionState.Connect)
                {
                    throw new Exception("Not connected.");
                }

                if (System.Text.Encoding.UTF8.GetBytes(message).Length > Limits.PacketHeaderSize * 2)
                {
                    throw new Exception(string.Format("Maximum chat size is {0} byte.", Limits.PacketHeaderSize));
                }

                SendChat(mode, message);
            }
        }

        private string GetNickName(SessionId sessionId)
        {
            return FindSession(sessionId).NickName;
        }

        /// <summary>
        /// Notes the send for latency, queues the ping, and clears hasServerTime so IsPingDue stays
        /// false until the reply arrives.
        /// </summary>
        private void PingServer()
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                LatencyTracker.MarkSent();

                SendPing();

                hasServerTime = false;
            }
        }

        /// <summary>
        /// Reads the match sub-protocol id and routes the packet to its reader. The sender is
        /// resolved first but only chat and relay use it. Unlisted ids are ignored, and the result
        /// is always true.
        /// </summary>
        private bool DispatchBroadcast(SessionId from, PacketBuffer reader)
        {
            AuthProvider protocol = reader.ReadAuthProvider();

            SessionInfo sender = FindSession(from);

            bool result = true;

            switch (protocol)
            {
                case AuthProvider.MatchMaking_CreateRoom_Notification:
                    OnCreateRoomNotification(reader);
                    break;
                case AuthProvider.MatchMaking_JoinUser_Notification:
                    OnJoinUserNotification(reader);
                    break;
                case AuthProvider.MatchMaking_LeaveUser_Notification:
                    OnLeaveUserNotification(reader);
                    break;
                case AuthProvider.MatchMaking_InviteUser_Notification:
                    OnInviteUserNotification(reader);
                    break;
                case AuthProvider.MatchMaking_GetUserList:
                    OnUserList(reader);
                    break;
                case AuthProvider.MatchMaking_GetUserInfo:
                    OnUserInfo(reader);
                    break;
                case AuthProvider.MatchMaking_KickUser_Notification:
                    OnKickUserNotification(reader);
                    break;
                case AuthProvider.MatchMaking_ResponseInvite:
                    OnResponseInvite(reader);
                    break;
                case AuthProvider.MatchMaking_NotifyInvited:
                    OnInvited(reader);
                    break;
                case AuthProvider.MatchMaking_RequestMatchMakingRoom:
                    OnMatchMakingResponse(reader);
                    break;
                case AuthProvider.MatchInGame_SessionList:
                    OnInGameSessionList(reader);
                    break;
                case AuthProvider.MatchInGame_Access:
                    OnInGameAccess(reader);
                    break;
                case AuthProvider.MatchInGame_Leave:
                    OnInGameLeave(reader);
                    break;
                case AuthProvider.MatchInGame_Online:
                    OnInGameOnline(reader);
                    break;
                case AuthProvider.MatchInGame_Offline:
                    OnInGameOffline(reader);
                    break;
                case AuthProvider.MatchInGame_ChangeSuperGamer:
                    OnSuperGamerChanged(reader);
                    break;
                case AuthProvider.MatchInGame_Start:
                    OnInGameStart();
                    break;
                case AuthProvider.MatchInGame_Result:
                    OnMatchResult(reader);
                    break;
                case AuthProvider.ChatChat:
                    OnChat(sender, reader);
                    break;
                case AuthProvider.MatchInGame_Relay:
                    OnRelay(sender, reader);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Each notification reader first takes an error code and a reason string. The readers
        /// below read a payload only when the code allows one, so a failure event carries null or
        /// empty fields.
        /// </summary>
        private bool OnCreateRoomNotification(PacketBuffer reader)
        {
            ErrorCode code = reader.ReadErrorCode();

            string reason = reader.ReadString();

            RaiseMatchMakingCreateRoom(new MatchMakingInteractionEventArgs() { ErrInfo = code, Reason = reason });

            return true;
        }

        private bool OnJoinUserNotification(PacketBuffer reader)
        {
            ErrorCode code = reader.ReadErrorCode();

            string reason = reader.ReadString();

            RaiseMatchMakingInviteUser(new MatchMakingInteractionEventArgs() { ErrInfo = code, Reason = reason });

            return true;
        }

        private bool OnLeaveUserNotification(PacketBuffer reader)
        {
            ErrorCode code = reader.ReadErrorCode();

            string reason = reader.ReadString();

            RaiseMatchMakingResponseInvite(new MatchMakingInteractionEventArgs() { ErrInfo = code, Reason = reason });

            return true;
        }

        private bool OnInviteUserNotification(PacketBuffer reader)
        {
            ErrorCode code = reader.ReadErrorCode();

            string reason = reader.ReadString();

            RaiseMatchMakingKickUser(new MatchMakingInteractionEventArgs() { ErrInfo = code, Reason = reason });

            return true;
        }

        private bool OnUserList(PacketBuffer reader)
        {
            ErrorCode code = reader.ReadErrorCode();

            string reason = reader.ReadString();

            // The user list is present only on Success; otherwise UserInfos stays null.
            List<MatchMakingUserInfo> userInfos = null;

            if (code == ErrorCode.Success)
            {
                userInfos = reader.ReadMatchMakingUserInfoList();
            }

            RaiseMatchMakingUserList(new MatchMakingGamerInfoListInRoomEventArgs() { ErrInfo = code, Reason = reason, UserInfos = userInfos });

            return true;
        }

        private bool OnUserInfo(PacketBuffer reader)
        {
            ErrorCode code = reader.ReadErrorCode();

            string reason = reader.ReadString();

            MatchMakingUserInfo userInfo = null;

            if (code == ErrorCode.Success)
            {

                userInfo = reader.ReadMatchMakingUserInfo();
            }

            RaiseMatchMakingJoinUser(new MatchMakingGamerInfoInRoomEventArgs() { ErrInfo = code, Reason = reason, UserInfo = userInfo });

            return true;
        }

        private bool OnKickUserNotification(PacketBuffer reader)
        {
            ErrorCode code = reader.ReadErrorCode();

            string reason = reader.ReadString();

            MatchMakingUserInfo userInfo = null;

            // A user record also follows when the code says the owner kicked the user, so that
            // event carries a record too.
            if (code == ErrorCode.Success || code == ErrorCode.Match_Making_KickedByOwner)
            {

                userInfo = reader.ReadMatchMakingUserInfo();
            }

            RaiseMatchMakingLeaveUser(new MatchMakingGamerInfoInRoomEventArgs() { ErrInfo = code, Reason = reason, UserInfo = userInfo });

            return true;
        }

        private bool OnResponseInvite(PacketBuffer reader)
        {
            ErrorCode code = reader.ReadErrorCode();

            string reason = reader.ReadString();

            RaiseMatchMakingDestroyRoom(new MatchMakingInteractionEventArgs() { ErrInfo = code, Reason = reason });

            return true;
        }

        private bool OnInvited(PacketBuffer reader)
        {
            ErrorCode code = reader.ReadErrorCode();

            string reason = reader.ReadString();

            SessionId roomId = SessionId.None;

            string roomToken = string.Empty;

            MatchMakingUserInfo inviter = null;

            // Room id, token and inviter follow only on Success. On failure the event carries
            // SessionId.None, an empty token and a null inviter.
            if (code == ErrorCode.Success)
            {
                roomId = reader.ReadSessionId();

                roomToken = reader.ReadString();

                inviter = reader.ReadMatchMakingUserInfo();
            }

            RaiseMatchMakingInvitedRoom(new MatchMakingInvitedRoomEventArgs() { ErrInfo = code, Reason = reason, RoomId = roomId, RoomToken = roomToken, InviteUserInfo = inviter });

            return true;
        }

        private bool OnMatchMakingResponse(PacketBuffer reader)
        {
            ErrorCode code = reader.ReadErrorCode();

            string reason = reader.ReadString();

            string matchCardIndate = string.Empty;

            MatchInGameRoomInfo roomInfo = null;

            // The match card string and room info follow only on Success; otherwise they stay
            // empty and null.
            if (code == ErrorCode.Success)
            {
                matchCardIndate = reader.ReadString();

                roomInfo = reader.ReadMatchInGameRoomInfo();
            }

            RaiseMatchMakingResponse(new MatchMakingResponseEventArgs() { ErrInfo = code, Reason = reason, MatchCardIndate = matchCardIndate, RoomInfo = roomInfo });

            return true;
        }

        private bool OnInGameSessionList(PacketBuffer reader)
        {
            ErrorCode code = reader.ReadErrorCode();

            string reason = reader.ReadString();

            MatchInGameRoomInfo roomInfo = null;

            List<MatchUserGameRecord> records = null;

            // Rebuilds the session table from the game's records, marking each as remote unless
            // its id is the local one, so the local session is stored too. AddSession turns a
            // repeated id into a leave event plus a replacement.
            if (code == ErrorCode.Success)
            {
                roomInfo = reader.ReadMatchInGameRoomInfo();

                records = reader.ReadMatchUserGameRecordList();

                foreach (MatchUserGameRecord record in records)
                {
                    AddSession(new SessionInfo(record.m_sessionId, record.m_nickname, LocalSession.SessionId == record.m_sessionId ? false : true));
                }
            }

            RaiseMatchInGameSessionList(new MatchInGameSessionListEventArgs() { ErrInfo = code, Reason = reason, RoomInfo = roomInfo, GameRecords = records });

            // During a rejoin, this list is where the reconnect counts as done: a success
            // JoinChannel is queued, and ClearReconnectInfo ends the run and resets the backoff.
            if (ReconnectInfo != null)
            {
                if (ReconnectInfo.IsReconnect)
                {
                    if (IsConnected())
                    {
                        object syncRoot = SyncRoot;
                        lock (syncRoot)
                        {
                            RaiseJoinChannel(new JoinChannelEventArgs() { ErrInfo = ErrorInfo.From(ErrorCode.Success, ErrorCode.ReconnectSuccess, "Reconnect Success"), Session = LocalSession });

                            ClearReconnectInfo();
                        }
                    }
                }
            }

            return true;
        }

        private bool OnInGameAccess(PacketBuffer reader)
        {
            ErrorCode code = reader.ReadErrorCode();

            string reason = reader.ReadString();

            MatchUserGameRecord record = null;

            // A remote record joins the session table; the local record instead sets isSuperGamer
            // from the server's flag.
            if (code == ErrorCode.Success)
            {
                record = reader.ReadMatchUserGameRecord();
                object syncRoot = SyncRoot;
                lock (syncRoot)
                {
                    bool isRemote = LocalSession.SessionId != record.m_sessionId ? true : false;

                    if (isRemote)
                    {
                        SessionInfo session = new SessionInfo(record.m_sessionId, record.m_nickname, isRemote);
                        AddSession(session);
                    }
                    else
                    {
                        isSuperGamer = record.m_isSuperGamer;
                    }
                }
            }

            RaiseMatchInGameAccess(new MatchInGameSessionEventArgs() { ErrInfo = code, Reason = reason, GameRecord = record });

            return true;
        }

        private bool OnInGameLeave(PacketBuffer reader)
        {
            ErrorCode code = reader.ReadErrorCode();

            string reason = reader.ReadString();

            MatchUserGameRecord record = null;

            // Removes the leaving session from the table. The online and offline readers below
            // leave the table unchanged.
            if (code == ErrorCode.Success)
            {
                record = reader.ReadMatchUserGameRecord();

                RemoveSession(record.m_sessionId);
            }

            RaiseMatchInGameLeave(new MatchInGameSessionEventArgs() { ErrInfo = code, Reason = reason, GameRecord = record });

            return true;
        }

        private bool OnInGameOnline(PacketBuffer reader)
        {
            ErrorCode code = reader.ReadErrorCode();

            string reason = reader.ReadString();

            MatchUserGameRecord record = null;

            if (code == ErrorCode.Success)
            {
                record = reader.ReadMatchUserGameRecord();
            }

            RaiseMatchInGameOnline(new MatchInGameSessionEventArgs() { ErrInfo = code, Reason = reason, GameRecord = record });

            return true;
        }

        private bool OnInGameOffline(PacketBuffer reader)
        {
            ErrorCode code = reader.ReadErrorCode();

            string reason = reader.ReadString();

            MatchUserGameRecord record = null;

            if (code == ErrorCode.Success)
            {
                record = reader.ReadMatchUserGameRecord();
            }

            RaiseMatchInGameOffline(new MatchInGameSessionEventArgs() { ErrInfo = code, Reason = reason, GameRecord = record });

            return true;
        }

        private bool OnSuperGamerChanged(PacketBuffer reader)
        {
            ErrorCode code = reader.ReadErrorCode();

            string reason = reader.ReadString();

            MatchUserGameRecord oldRecord = null;

            MatchUserGameRecord newRecord = null;

            if (code == ErrorCode.Success)
            {
                oldRecord = reader.ReadMatchUserGameRecord();

                newRecord = reader.ReadMatchUserGameRecord();

                // The local flag follows the new record: true only when it names the local
                // session, false for anyone else.
                if (newRecord.m_sessionId.Equals(LocalSession.SessionId))
                {
                    isSuperGamer = true;
                }
                else
                {
                    isSuperGamer = false;
                }
            }

            RaiseMatchInGameSuperGamer(new MatchInGameChangeSuperGamerEventArgs() { ErrInfo = code, Reason = reason, OldSuperUserRecord = oldRecord, NewSuperUserRecord = newRecord });

            return true;
        }

        private bool OnInGameStart()
        {
            RaiseMatchInGameStart();

            return true;
        }

        private bool OnMatchResult(PacketBuffer reader)
        {
            ErrorCode code = reader.ReadErrorCode();

            string reason = reader.ReadString();

            RaiseMatchResult(new MatchResultEventArgs() { ErrInfo = code, Reason = reason });

            return true;
        }

        private bool OnChat(SessionInfo sender, PacketBuffer reader)
        {
            ErrorCode code = reader.ReadErrorCode();

            string reason = reader.ReadString();

            MatchChatModeType mode = MatchChatModeType.All;

            string message = string.Empty;

            // Mode and text follow only on Success; a failure reports mode All and an empty
            // message.
            if (code == ErrorCode.Success)
            {
                mode = reader.ReadMatchChatModeType();

                message = reader.ReadString();
            }

            RaiseMatchChat(new MatchChatEventArgs() { ErrInfo = code, Reason = reason, From = sender, ChatModeType = mode, Message = message });

            return true;
        }

        private bool OnRelay(SessionInfo sender, PacketBuffer reader)
        {
            ErrorCode code = reader.ReadErrorCode();

            string reason = reader.ReadString();

            int size = int.MinValue;

            byte[] data = null;

            // The payload is a 32-bit length followed by that many bytes. On failure
            // BinaryUserData is null and size keeps its int.MinValue marker.
            if (code == ErrorCode.Success)
            {
                size = reader.ReadInt32();

                data = reader.Read(size);
            }

            RaiseMatchRelay(new MatchRelayEventArgs() { ErrInfo = code, Reason = reason, From = sender, BinaryUserData = data });

            return true;
        }

        /// <summary>
        /// Runs readers in arrival order under the lock. A reader's bool result is ignored. An
        /// unknown kind or a throwing reader becomes a queued exception, and the remaining packets
        /// still run.
        /// </summary>
        private void DispatchPackets(List<PacketEnvelope> packets)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                foreach (PacketEnvelope packet in packets)
                {
                    try
                    {
                        PacketHandler handler;

                        if (!packetHandlers.TryGetValue(packet.Kind, out handler))
                        {
                            throw new Exception(string.Format("Unknown protocol. id: {0}", packet.Kind));
                        }

                        handler?.Invoke(packet.Payload);
                    }
                    catch (Exception ex)
                    {
                        RaiseException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Adopts the server's nickname, session id, sequence counters and timestamp, which also
        /// makes IsInChannel true. What follows depends on the join. A rejoin stops here because
        /// the session list reports success. Chat continues with a group join. Matchmaking and
        /// in-game joins report success at once.
        /// </summary>
        private bool OnJoinReply(PacketBuffer reader)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                string nickName = reader.ReadString();

                SessionId sessionId = reader.ReadSessionId();

                uint receiveSequence = reader.ReadUInt32();

                uint sendSequence = reader.ReadUInt32();

                long now = reader.ReadInt64();

                LocalSession = new SessionInfo(sessionId, nickName, false);

                // UpdateServerTime also starts the ping and heartbeat clocks for this connection.
                UpdateServerTime(now);

                // The server's counters replace any that were kept across a reconnect.
                SetSequences(receiveSequence, sendSequence);

                // With no ReconnectInfo the reply returns false and queues no event; TryConnect
                // normally creates one before connecting.
                if (ReconnectInfo == null)
                {
                    return false;
                }
                else
                {
                    if (ReconnectInfo.IsReconnect)
                    {
                        return true;
                    }

                    switch (JoinArgs.connectionKind)
                    {
                        case ChannelType2.Chat:

                            SendGroupJoin(JoinArgs.GroupName, JoinArgs.ChannelInDate);

                            break;

                        case ChannelType2.MatchMaking:

                            RaiseJoinChannel(new JoinChannelEventArgs() { Session = LocalSession, ErrInfo = ErrorInfo.Success });

                            break;
                        case ChannelType2.MatchInGame:

                            RaiseJoinChannel(new JoinChannelEventArgs() { Session = LocalSession, ErrInfo = ErrorInfo.Success });

                            // In-game connections ping immediately instead of waiting for the
                            // first interval.
                            PingServer();

                            break;
                        default:
                            // LocalSession is reset first so HandleError treats this as a failed
                            // join and queues a JoinChannel failure.
                            LocalSession = SessionInfo.None;
                            HandleError(ErrorInfo.From(ErrorCode.Exception, string.Format("Internal critical error: {0}", JoinArgs.connectionKind)), true, false);
                            break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// A successful leave on a chat client closes without an event. Any other result, or any
        /// other channel kind, is reported as a disconnect from the remote side.
        /// </summary>
        private bool OnLeaveReply(PacketBuffer reader)
        {
            ErrorCode code = reader.ReadErrorCode();

            string reason = reader.ReadString();

            if (channelKind == ChannelType2.Chat)
            {
                if (code == ErrorCode.Success)
                {
                    HandleError(ErrorInfo.Success, false, false);
                }
                else
                {
                    HandleError(ErrorInfo.From(code, ErrorCode.DisconnectFromRemote, reason), true, false);
                }
            }
            else
            {
                HandleError(ErrorInfo.From(code, ErrorCode.DisconnectFromRemote, reason), true, false);
            }

            return true;
        }

        private bool OnAccessInRoom(PacketBuffer packet)
        {
            return false;
        }
        private bool OnLeaveInRoom(PacketBuffer packet)
        {
            return false;
        }

        private bool OnOnlineInRoom(PacketBuffer packet)
        {
            return false;
        }

        /// <summary>
        /// The header is sequence, sender and message kind. A sequence below ReceiveSequence is
        /// dropped without acknowledgement; any other is acknowledged, even when it skips ahead.
        /// Expecting 5: packet 4 is ignored, packet 7 is handled and the next expected becomes 8.
        /// Only MatchCtrl messages are dispatched; ChannelComm and SystemCtrl are acknowledged
        /// without reading further.
        /// </summary>
        internal virtual bool HandleSequencedPacket(PacketBuffer reader)
        {
            uint sequence = reader.ReadUInt32();

            SessionId from = reader.ReadSessionId();

            MessageKind kind = reader.ReadStatusCode();

            if (sequence < ReceiveSequence)
            {
                return true;
            }

            switch (kind)
            {
                case MessageKind.ChannelComm:

                    break;

                case MessageKind.SystemCtrl:

                    break;

                case MessageKind.MatchCtrl:

                    DispatchBroadcast(from, reader);

                    break;
            }

            AcknowledgeSequence(sequence);

            return true;
        }

        private bool OnSystemNotification(PacketBuffer reader)
        {
            SystemNotificationType type = reader.ReadSystemNotificationType();

            string message = reader.ReadString();

            RaiseSystemNotification(new SystemNotificationEventArgs() { Type = type, Message = message });

            return true;
        }

        /// <summary>
        /// Only the timestamp is used. Refreshing it restarts both the ping interval and the
        /// heartbeat timer.
        /// </summary>
        private bool OnPingReply(PacketBuffer reader)
        {
            uint sequence = reader.ReadUInt32();
            long now = reader.ReadInt64();

            UpdateServerTime(now);

            return true;
        }

        private bool OnHeartBeat(PacketBuffer packet)
        {
            return false;
        }

        private bool OnUdpHeartBeat(PacketBuffer packet)
        {
            return false;
        }

        /// <summary>
        /// The owner must call this regularly. This is where state changes, sends are flushed and
        /// queued events fire, all on the calling thread.
        /// </summary>
        public int ProcessUpdate()
        {
            return Update();
        }

        public virtual bool Connect(TcpClientJoinArgs args, out ErrorInfo error)
        {
            return TryConnect(args, out error);
        }

        /// <summary>
        /// Reports a local disconnect, as a leave or as a failed join if not yet joined, and then
        /// closes. State returns to None over later ProcessUpdate calls.
        /// </summary>
        public void CloseByUser()
        {
            HandleError(ErrorInfo.From(ErrorCode.Success, ErrorCode.DisconnectFromLocal), true, false);
        }

        public int GetSessionCount()
        {
            return CountSessions();
        }

        public List<SessionInfo> GetSessions()
        {
            return CopySessions();
        }

        public void RequestMatch(MatchType matchType, MatchModeType modeType, string roomToken)
        {
            RequestMatchChecked(matchType, modeType, roomToken);
        }

        public void RequestRoomList()
        {
            RequestRoomListChecked();
        }

        public void RequestRoomInfo()
        {
            RequestRoomInfoChecked();
        }

        public void RequestMatchGameEnd()
        {
            RequestMatchGameEndChecked();
        }

        public void RequestRoomToken(string value)
        {
            RequestRoomTokenChecked(value);
        }

        public void RequestInviteUser(SessionId sessionId, string value)
        {
            RequestInviteUserChecked(sessionId, value);
        }

        public void RequestKickUser(SessionId sessionId, string value)
        {
            RequestKickUserChecked(sessionId, value);
        }

        public void RequestJoinRoom(string value)
        {
            RequestJoinRoomChecked(value);
        }

        public void RequestMatchTextChat(string message)
        {
            RequestMatchTextChatChecked(message);
        }

        public void RequestMatchResult(MatchGameResult result)
        {
            RequestMatchResultChecked(result);
        }

        public void RequestBinaryRelay(byte[] data, int offset, int count)
        {
            RequestBinaryRelayChecked(data, offset, count);
        }

        public void RequestMatchChat(MatchChatModeType mode, string message)
        {
            RequestMatchChatChecked(mode, message);
        }

        public string RequestNickName(SessionId sessionId)
        {
            return GetNickName(sessionId);
        }

        public bool IsConnected()
        {
            return State == ConnectionState.Connect;
        }

        public SessionInfo LocalSessionInfo()
        {
            return LocalSession;
        }

        public bool IsSuperGamer()
        {
            return isSuperGamer;
        }

        public Latency Latency()
        {
            return LatencyTracker;
        }

        /// <summary>
        /// Milliseconds since the last server timestamp arrived.
        /// </summary>
        private long ElapsedSinceServerTime()
        {
            return Convert.ToInt64((DateTime.UtcNow - serverTimeReceivedAt).TotalMilliseconds);
        }

        private void UpdateServerTime(long now)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                LatencyTracker.RecordReceive();

                hasServerTime = true;
                serverTime = now;

                serverTimeReceivedAt = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Estimates current server time as the last timestamp plus elapsed local milliseconds: a
        /// stamp of 1,000,000 received 250 ms ago gives 1,000,250.
        /// </summary>
        private long GetServerTime()
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                return serverTime + ElapsedSinceServerTime();
            }
        }

        /// <summary>
        /// True once Limits.ConnectTimeoutMs has passed since the last timestamp, and only while no
        /// ping is outstanding.
        /// </summary>
        private bool IsPingDue()
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (hasServerTime)
                {
                    if (ElapsedSinceServerTime() >= Limits.ConnectTimeoutMs)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Not tied to hasServerTime, so an unanswered ping still ends in a timeout once
        /// Limits.HeartbeatTimeoutMs passes.
        /// </summary>
        private bool IsHeartbeatTimedOut()
        {
            if (ElapsedSinceServerTime() > Limits.HeartbeatTimeoutMs)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Also restarts the heartbeat clock from now, so a new connection gets a full timeout
        /// before its first reply.
        /// </summary>
        private void ResetSequences()
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                hasServerTime = false;
                ReceiveSequence = 0U;
                SendSequence = 0U;

                serverTimeReceivedAt = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Allows a reconnect only while a reconnect run is active and fewer than
        /// Limits.MaxMessageSize milliseconds have passed since ReconnectStartTicks; it also starts
        /// the delay watch. Once that window is over, it reports Fail To Reconnect through
        /// HandleError and returns false, so UpdateState cleans up.
        /// </summary>
        private bool CanReconnect()
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (ReconnectInfo == null)
                {
                    return false;
                }
                else
                {
                    if (!ReconnectInfo.IsReconnect)
                    {
                        return false;
                    }
                    else
                    {
                        long nowTicks = DateTime.Now.Ticks;

                        // When no drop has been stamped, ReconnectStartTicks is long.MaxValue, so
                        // elapsed comes out negative and falls inside the window.
                        long elapsedMs = (nowTicks - ReconnectStartTicks) / TimeSpan.TicksPerMillisecond;

                        if (elapsedMs < Limits.MaxMessageSize)
                        {
                            if (!reconnectWatch.IsRunning)
                            {
                                reconnectWatch.Start();
                            }
                        }
                        else
                        {
                            HandleError(ErrorInfo.From(ErrorCode.Exception, "Fail To Reconnect"), true, false);

                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private void SetSequences(uint receiveSequence, uint sendSequence)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                ReceiveSequence = receiveSequence;
                SendSequence = sendSequence;
            }
        }

        /// <summary>
        /// Moves the expected sequence one past the packet just handled.
        /// </summary>
        internal void AcknowledgeSequence(uint sequence)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                ReceiveSequence = sequence + 1U;
            }
        }

        /// <summary>
        /// Backoff: once the watch passes the current delay, the delay is multiplied by
        /// Limits.MaxConnectionRetries and the watch is reset; CanReconnect restarts it on the next
        /// tick. The first attempt waits just over 1000 ms.
        /// </summary>
        private bool IsReconnectDelayElapsed()
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                if (reconnectWatch.ElapsedMilliseconds > reconnectDelayMs)
                {
                    reconnectDelayMs *= Limits.MaxConnectionRetries;

                    reconnectWatch.Stop();
                    reconnectWatch.Reset();

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Rebuilds credentials for the stored join. The client date and access token are
        /// refreshed, and in-game connections get a fresh signature over the relay endpoint. Chat
        /// keeps the cloned signature. Any other kind ends in an error instead of a connect.
        /// </summary>
        private void Reconnect()
        {
            ErrorInfo error = null;

            if (!IsReconnectDelayElapsed())
            {
                return;
            }
            else
            {
                JoinArgs.IsReconnect = true;

                TcpClientJoinArgs args = JoinArgs.Clone() as TcpClientJoinArgs;

                string clientDate = RequestHelper.GetUtcTimestamp();

                args.AuthInfo.AccessToken = TokenStore.accessToken;
                args.AuthInfo.ClientDate = clientDate;

                if (args.connectionKind == ChannelType2.Chat)
                {

                }
                else if (args.connectionKind == ChannelType2.MatchInGame)
                {
                    // The signature covers the session key, the STREAM method, the relay URL and
                    // the same client date written into AuthInfo.
                    args.AuthInfo.Signature = RequestSigner.ComputeSortedSignature(RequestHelper.GetSessionKey(), HttpMethod2.STREAM, EndpointRegistry.GetRelayUrl, clientDate);
                }
                else
                {
                    HandleError(ErrorInfo.From(ErrorCode.DisconnectFromLocal, "unknown reconnect type : " + args.connectionKind.ToString()), true, false);
                    return;
                }

                // When TryConnect fails it has already cleaned up and cleared JoinArgs, so the
                // args are put back before HandleError starts another round with reconnect set.
                // That round keeps the original ReconnectStartTicks.
                if (!TryConnect(args, out error))
                {
                    error.Detail = ErrorCode.NetworkOffline;
                    JoinArgs = args;
                    HandleError(error, true, true);
                }
            }
        }

        internal void ClearReconnectInfo()
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                ReconnectInfo = null;

                reconnectWatch.Reset();

                reconnectDelayMs = 1000;

                ReconnectStartTicks = long.MaxValue;
            }
        }

        /// <summary>
        /// The group join goes out as a SystemCtrl relay, numbered like every wrapped packet.
        /// </summary>
        internal void SendGroupJoin(string groupName, string channelInDate)
        {
            PacketBuffer writer = new PacketBuffer();

            writer.Write(MessageKind.SystemCtrl);
            writer.Write(ChatCommand.ChannelJoinStep1);
            writer.Write(groupName);
            writer.Write(channelInDate);

            SendWrappedPacket(writer);
        }
        private void SendCreateRoom(MatchType matchType, MatchModeType modeType, string roomToken)
        {
            PacketBuffer writer = new PacketBuffer();

            writer.Write(MessageKind.MatchCtrl);
            writer.Write(AuthProvider.MatchMaking_CreateRoom);
            writer.Write(roomToken);
            writer.Write(matchType);
            writer.Write(modeType);

            SendWrappedPacket(writer);
        }
        private void SendLeaveUser()
        {
            PacketBuffer writer = new PacketBuffer();

            writer.Write(MessageKind.MatchCtrl);
            writer.Write(AuthProvider.MatchMaking_LeaveUser);

            SendWrappedPacket(writer);
        }

        private void SendDestroyRoom()
        {
            PacketBuffer writer = new PacketBuffer();

            writer.Write(MessageKind.MatchCtrl);
            writer.Write(AuthProvider.MatchMaking_DestroyRoom);

            SendWrappedPacket(writer);
        }

        private void SendUserListRequest()
        {
            PacketBuffer writer = new PacketBuffer();

            writer.Write(MessageKind.MatchCtrl);
            writer.Write(AuthProvider.MatchMaking_RequestUserList);

            SendWrappedPacket(writer);
        }
        private void SendChangeLocalInfo(string value)
        {
            PacketBuffer writer = new PacketBuffer();

            writer.Write(MessageKind.MatchCtrl);
            writer.Write(AuthProvider.MatchMaking_ChangeLocalMyInfo);
            writer.Write(value);

            SendWrappedPacket(writer);
        }

        private void SendInviteUser(SessionId sessionId, string value)
        {
            PacketBuffer writer = new PacketBuffer();

            writer.Write(MessageKind.MatchCtrl);
            writer.Write(AuthProvider.MatchMaking_InviteUser);
            writer.Write(sessionId);
            writer.Write(value);

            SendWrappedPacket(writer);
        }

        private void SendKickUser(SessionId sessionId, string value)
        {
            PacketBuffer writer = new PacketBuffer();

            writer.Write(MessageKind.MatchCtrl);
            writer.Write(AuthProvider.MatchMaking_KickUser);
            writer.Write(sessionId);
            writer.Write(value);

            SendWrappedPacket(writer);
        }

        private void SendReplyInvite(string value)
        {
            PacketBuffer writer = new PacketBuffer();

            writer.Write(MessageKind.MatchCtrl);
            writer.Write(AuthProvider.MatchMaking_ReplyInvite);
            writer.Write(value);

            SendWrappedPacket(writer);
        }

        private void SendTextChat(string message)
        {
            PacketBuffer writer = new PacketBuffer();

            writer.Write(MessageKind.MatchCtrl);
            writer.Write(AuthProvider.MatchInGame_TextChat);
            writer.Write(message);
            SendWrappedPacket(writer);
        }

        private void SendMatchResult(MatchGameResult result)
        {
            PacketBuffer writer = new PacketBuffer();

            writer.Write(MessageKind.MatchCtrl);
            writer.Write(AuthProvider.MatchInGame_SendResult);
            writer.Write(result);

            SendWrappedPacket(writer);
        }

        /// <summary>
        /// The body writes the byte count before the bytes, the same length-then-bytes layout that
        /// OnRelay reads.
        /// </summary>
        private void SendRelay(byte[] data, int offset, int count)
        {
            PacketBuffer writer = new PacketBuffer();

            writer.Write(MessageKind.MatchCtrl);

            writer.Write(AuthProvider.MatchInGame_SendRelay);

            writer.Write(count);

            writer.Write(data, offset, count, false);

            SendWrappedPacket(writer);
        }

        private void SendChat(MatchChatModeType mode, string message)
        {
            PacketBuffer writer = new PacketBuffer();

            writer.Write(MessageKind.MatchCtrl);

            writer.Write(AuthProvider.MatchInGame_Chat);

            writer.Write(mode);

            writer.Write(message);
            SendWrappedPacket(writer);
        }

        /// <summary>
        /// Accepts the server only when TLS reports no policy errors at all.
        /// </summary>
        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Runs on a socket thread, or inline from TryConnect. On success it upgrades the stream to
        /// TLS with a blocking handshake while holding SyncRoot. It sets Connect before queuing the
        /// join, because EnqueueSend drops packets in any other state; the join is written on the
        /// next BeginSend.
        /// </summary>
        private void OnConnectCompleted(object sender, SocketAsyncEventArgs e)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                try
                {
                    // A completion after Close belongs to an abandoned attempt and is ignored.
                    if (isClosed)
                    {
                        return;
                    }
                    else
                    {
                        if (e.SocketError != SocketError.Success || tcpClient.Connected == false)
                        {
                            HandleError(ErrorInfo.From(e.SocketError, ErrorCode.DisconnectFromLocal, ErrorCode.ConnectFailed, "Connect failed."), true, false);
                        }
                        else
                        {
                            sslStream = new SslStream(tcpClient.GetStream(), false, ValidateServerCertificate, null);

                            // AuthenticateAsClient blocks until the handshake ends. A failure
                            // throws into the catch below, which queues the exception and closes
                            // the connection.
                            sslStream.AuthenticateAsClient("tls-host.example");

                            SetState(ConnectionState.Connect);

                            SendJoin(JoinArgs.primaryPort, JoinArgs.secondaryPort, JoinArgs.AuthInfo, ReconnectInfo);

                            BeginReceive();
                        }
                    }
                }
                catch (Exception ex)
                {
                    RaiseException(ex);

                    HandleError(ErrorInfo.From(ex), true, false);
                }
            }
        }

        /// <summary>
        /// Consumes exactly the bytes this write took from sendBuffer and chains the next write, so
        /// queued data drains without waiting for ProcessUpdate. After Close nothing is consumed;
        /// Cleanup empties the buffer later.
        /// </summary>
        private void OnWriteCompleted(IAsyncResult result)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                try
                {
                    // Cleared before EndWrite so a failing write does not leave the flag set.
                    isWriting = false;

                    int count = (int)result.AsyncState;

                    sslStream.EndWrite(result);

                    if (isClosed)
                    {
                        return;
                    }
                    else
                    {
                        sendBuffer.Consume(count);

                        BeginSend();
                    }
                }
                catch (Exception ex)
                {
                    RaiseException(ex);

                    HandleError(ErrorInfo.From(ex), true, false);
                }
            }
        }

        /// <summary>
        /// Appends the received bytes, extracts complete frames and dispatches them, and only then
        /// re-arms the read, so packets are handled in stream order.
        /// </summary>
        private void OnReadCompleted(IAsyncResult result)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                try
                {
                    // A completion from a stream that has since been released or replaced belongs
                    // to an earlier connection and must not touch the current one.
                    if (!ReferenceEquals(result.AsyncState, sslStream))
                    {
                        return;
                    }

                    isReading = false;

                    if (isClosed)
                    {
                        return;
                    }
                    else
                    {
                        int count = sslStream.EndRead(result);

                        // Zero bytes means the server closed the stream. Among the I/O callbacks,
                        // this is the only path that asks HandleError to reconnect.
                        if (count <= 0)
                        {
                            HandleError(ErrorInfo.From(ErrorCode.Exception, ErrorCode.DisconnectFromRemote, "Disconnected from server."), true, true);
                        }
                        else
                        {
                            receiveBuffer.Append(readBytes, 0, count);

                            List<PacketEnvelope> packets;

                            // A bad frame length leaves the stream unreadable, so the connection
                            // closes without a reconnect.
                            if (!TryExtractPackets(out packets))
                            {
                                HandleError(ErrorInfo.From(ErrorCode.DisconnectFromLocal, ErrorCode.BrokenStream, "Local receive stream is broken."), true, false);
                            }
                            else
                            {
                                DispatchPackets(packets);

                                BeginReceive();
                            }
                        }
                    }
                }
                catch (System.Security.Authentication.AuthenticationException authEx)
                {
                    RaiseException(authEx);
                    HandleError(ErrorInfo.From(authEx), true, false);
                }
                catch (Exception ex)
                {
                    RaiseException(ex);

                    HandleError(ErrorInfo.From(ex), true, false);
                }

            }
        }

        /// <summary>
        /// Fixed-window quota on relay bytes; the window restarts once Limits.PingIntervalMs has
        /// passed since it began. The count is added first and backed out if it exceeds the cap,
        /// which is MaxPacketSize normally and MaxBatchSize for the super gamer. With cap C and C
        /// bytes already used, a further 1-byte call is refused and the total stays C.
        /// </summary>
        private bool TryReserveRelayBytes(int count)
        {
            long nowTicks = DateTime.Now.Ticks;

            long elapsedMs = (nowTicks - relayWindowStartTicks) / TimeSpan.TicksPerMillisecond;

            if (elapsedMs >= Limits.PingIntervalMs)
            {
                relayWindowStartTicks = nowTicks;

                relayBytesInWindow = 0;
            }

            relayBytesInWindow += count;

            if (!isSuperGamer)
            {
                if (relayBytesInWindow > Limits.MaxPacketSize)
                {
                    relayBytesInWindow -= count;

                    return false;
                }
            }
            else
            {
                if (relayBytesInWindow > Limits.MaxBatchSize)
                {
                    relayBytesInWindow -= count;

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Every Raise method goes through here; the action runs later in RunPendingActions.
        /// </summary>
        internal void QueueAction(Action action)
        {
            object syncRoot = SyncRoot;
            lock (syncRoot)
            {
                pendingActions.Add(action);
            }
        }

        /// <summary>
        /// Each Raise method captures its args and checks the handler when the action runs, not
        /// when it is queued, so a handler attached in between still receives the event.
        /// </summary>
        internal void RaiseSessionListInChannel(SessionListInChannelEventArgs args)
        {
            QueueAction(() =>
            {
                if (SessionListInChannel != null)
                {
                    SessionListInChannel(args);
                }
            });
        }

        internal void RaiseJoinChannel(JoinChannelEventArgs args)
        {
            QueueAction(() =>
            {
                if (JoinChannel != null)
                {
                    JoinChannel(args);
                }
            });
        }

        internal void RaiseLeaveChannel(LeaveChannelEventArgs args)
        {
            QueueAction(() =>
            {
                if (LeaveChannel != null)
                {
                    LeaveChannel(args);
                }
            });
        }

        internal void RaiseSessionOnline(SessionOnlineEventArgs args)
        {
            QueueAction(() =>
            {
                if (SessionOnline != null)
                {
                    SessionOnline(args);
                }
            });
        }

        internal void RaiseSessionOffline(SessionOfflineEventArgs args)
        {
            QueueAction(() =>
            {
                if (SessionOffline != null)
                {
                    SessionOffline(args);
                }
            });
        }

        internal void RaiseSystemNotification(SystemNotificationEventArgs args)
        {
            QueueAction(() =>
            {
                if (SystemNotification != null)
                {
                    SystemNotification(args);
                }
            });
        }

        private void RaiseMatchMakingCreateRoom(MatchMakingInteractionEventArgs args)
        {
            QueueAction(() =>
            {
                if (MatchMakingCreateRoom != null)
                {
                    MatchMakingCreateRoom(args);
                }
            });
        }

        private void RaiseMatchMakingInviteUser(MatchMakingInteractionEventArgs args)
        {
            QueueAction(() =>
            {
                if (MatchMakingInviteUser != null)
                {
                    MatchMakingInviteUser(args);
                }
            });
        }

        private void RaiseMatchMakingResponseInvite(MatchMakingInteractionEventArgs args)
        {
            QueueAction(() =>
            {
                if (MatchMakingResponseInvite != null)
                {
                    MatchMakingResponseInvite(args);
                }
            });
        }

        private void RaiseMatchMakingKickUser(MatchMakingInteractionEventArgs args)
        {
            QueueAction(() =>
            {
                if (MatchMakingKickUser != null)
                {
                    MatchMakingKickUser(args);
                }
            });
        }

        private void RaiseMatchMakingUserList(MatchMakingGamerInfoListInRoomEventArgs args)
        {
            QueueAction(() =>
            {
                if (MatchMakingUserList != null)
                {
                    MatchMakingUserList(args);
                }
            });
        }

        private void RaiseMatchMakingJoinUser(MatchMakingGamerInfoInRoomEventArgs args)
        {
            QueueAction(() =>
            {
                if (MatchMakingJoinUser != null)
                {
                    MatchMakingJoinUser(args);
                }
            });
        }

        private void RaiseMatchMakingLeaveUser(MatchMakingGamerInfoInRoomEventArgs args)
        {
            QueueAction(() =>
            {
                if (MatchMakingLeaveUser != null)
                {
                    MatchMakingLeaveUser(args);
                }
            });
        }

        private void RaiseMatchMakingDestroyRoom(MatchMakingInteractionEventArgs args)
        {
            QueueAction(() =>
            {
                if (MatchMakingDestroyRoom != null)
                {
                    MatchMakingDestroyRoom(args);
                }
            });
        }

        private void RaiseMatchMakingInvitedRoom(MatchMakingInvitedRoomEventArgs args)
        {
            QueueAction(() =>
            {
                if (MatchMakingInvitedRoom != null)
                {
                    MatchMakingInvitedRoom(args);
                }
            });
        }

        private void RaiseMatchMakingResponse(MatchMakingResponseEventArgs args)
        {
            QueueAction(() =>
            {
                if (MatchMakingResponse != null)
                {
                    MatchMakingResponse(args);
                }
            });
        }

        private void RaiseMatchInGameSessionList(MatchInGameSessionListEventArgs args)
        {
            QueueAction(() =>
            {
                if (MatchInGameSessionList != null)
                {
                    MatchInGameSessionList(args);
                }
            });
        }

        private void RaiseMatchInGameAccess(MatchInGameSessionEventArgs args)
        {
            QueueAction(() =>
            {
                if (MatchInGameAccess != null)
                {
                    MatchInGameAccess(args);
                }
            });
        }

        private void RaiseMatchInGameLeave(MatchInGameSessionEventArgs args)
        {
            QueueAction(() =>
            {
                if (MatchInGameLeave != null)
                {
                    MatchInGameLeave(args);
                }
            });
        }

        private void RaiseMatchInGameOnline(MatchInGameSessionEventArgs args)
        {
            QueueAction(() =>
            {
                if (MatchInGameOnline != null)
                {
                    MatchInGameOnline(args);
                }
            });
        }

        private void RaiseMatchInGameOffline(MatchInGameSessionEventArgs args)
        {
            QueueAction(() =>
            {
                if (MatchInGameOffline != null)
                {
                    MatchInGameOffline(args);
                }
            });
        }

        private void RaiseMatchInGameSuperGamer(MatchInGameChangeSuperGamerEventArgs args)
        {
            QueueAction(() =>
            {
                if (MatchInGameSuperGamer != null)
                {
                    MatchInGameSuperGamer(args);
                }
            });
        }

        private void RaiseMatchInGameStart()
        {
            QueueAction(() =>
            {
                if (MatchInGameStart != null)
                {
                    MatchInGameStart();
                }
            }
);
        }

        private void RaiseMatchResult(MatchResultEventArgs args)
        {
            QueueAction(() =>
            {
                if (MatchResult != null)
                {
                    MatchResult(args);
                }
            });
        }

        private void RaiseMatchRelay(MatchRelayEventArgs args)
        {
            QueueAction(() =>
            {
                if (MatchRelay != null)
                {
                    MatchRelay(args);
                }
            });
        }

        private void RaiseMatchChat(MatchChatEventArgs args)
        {
            QueueAction(() =>
            {
                if (MatchChat != null)
                {
                    MatchChat(args);
                }
            });
        }

        /// <summary>
        /// Exceptions from I/O threads are queued like events, so ExceptionRaised fires on the
        /// thread that calls ProcessUpdate.
        /// </summary>
        private void RaiseException(Exception ex)
        {
            QueueAction(() =>
            {
                if (ExceptionRaised != null)
                {
                    ExceptionRaised(ex);
                }
            });
        }
    }
}
