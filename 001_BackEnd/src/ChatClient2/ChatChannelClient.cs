/*
 * Maintains a chat-service TCP session that tracks the channels the client is in, who is in each
 * one, and turns server packets into queued events. Public calls take SyncRoot, check the
 * connection state and message size, then build a request packet (message kind, command, payload)
 * and pass it to SendWrappedPacket. Incoming sequenced packets go to HandleSequencedPacket, which
 * drops stale sequence numbers, sends Request frames to HandleEvent, and acknowledges them.
 * HandleEvent picks an On* handler by command. The handlers update the channels map and call
 * Raise* helpers, which defer the delegates through QueueAction. Failures go to HandleError, which
 * reports, closes the connection and clears every tracked channel.
 */
namespace ChatClient2
{
    using BackEnd.Tcp;
    using ChatClient;
    using MessageSerialization;
    using Messaging;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text;

    /// <summary>
    /// Connect sends a join over an open connection only while fewer than two channels are tracked.
    /// The channel itself is added later, when the server's ResJoinChannel response arrives.
    /// </summary>
    internal class ChatChannelClient : TcpSessionClient
    {
        /// <summary>
        /// Keyed by the server's ChannelId. Entries are added or replaced only in
        /// OnJoinChannelResponse. They are removed in OnSessionLeft when the local session leaves,
        /// and all of them are cleared in HandleError.
        /// </summary>
        private Dictionary<BackEnd.Tcp.ChannelId, ChannelState> channels;
        /// <summary>
        /// Public delegate fields rather than events. Each Raise* helper null-checks its field only
        /// when the queued action runs, so handlers can be attached or removed at any time.
        /// </summary>
        public ChatEventHandler ChatReceived;
        public NotificationEventHandler NotificationReceived;
        public WhisperEventHandler WhisperReceived;
        public GlobalChatEventHandler GlobalChatReceived;
        public RecentChatLogsEventHandler RecentChatLogsReceived;

        /// <summary>
        /// The base is built with the chat service kind. The explicit null assignments give the
        /// same result as the field defaults.
        /// </summary>
        public ChatChannelClient() : base(ServiceKinds.ChannelType2.Chat)
        {
            channels = new Dictionary<BackEnd.Tcp.ChannelId, ChannelState>();

            this.ChatReceived = null;
            this.NotificationReceived = null;
            this.WhisperReceived = null;
            this.GlobalChatReceived = null;
            this.RecentChatLogsReceived = null;
        }

        /// <summary>
        /// Linear scan over the map. It returns the first entry whose cloned join args carry
        /// channelType. On no match it gives ChannelId.None and false, which every caller treats as
        /// "not in that channel".
        /// </summary>
        private bool TryGetChannelId(ChannelType channelType, out BackEnd.Tcp.ChannelId channelId)
        {
            foreach (var i in this.channels)
            {
                if (i.Value.ChannelType() == channelType)
                {
                    channelId = i.Key;
                    return true;
                }
            }
            channelId = BackEnd.Tcp.ChannelId.None;
            return false;
        }

        private bool TryGetChannelType(BackEnd.Tcp.ChannelId channelId, out ChannelType channelType)
        {
            // The out value is set before the lookup so a failed call still yields
            // ChannelType.None.
            channelType = ChannelType.None;
            if (!this.channels.ContainsKey(channelId))
            {
                return false;
            }
            channelType = this.channels[channelId].ChannelType();
            return true;
        }

        private bool TryGetChannel(BackEnd.Tcp.ChannelId channelId, out ChannelState channel)
        {
            if (this.channels.ContainsKey(channelId))
            {
                channel = this.channels[channelId];
                return true;
            }
            channel = null;
            return false;
        }

        /// <summary>
        /// Resolves the type to an id through TryGetChannelId and then indexes the map, so it is
        /// also a linear scan.
        /// </summary>
        private bool TryGetChannelByType(ChannelType channelType, out ChannelState channel)
        {
            var channelId = BackEnd.Tcp.ChannelId.None;
            if (this.TryGetChannelId(channelType, out channelId))
            {
                channel = this.channels[channelId];
                return true;
            }
            channel = null;
            return false;
        }

        /// <summary>
        /// On failure the out value is LocalSession rather than null. Callers that branch on the
        /// false result, such as OnChatInChannel, overwrite it.
        /// </summary>
        private bool TryGetSession(BackEnd.Tcp.ChannelId channelId, SessionId sessionId, out SessionInfo session)
        {
            if (!this.channels.ContainsKey(channelId))
            {
                session = LocalSession;
                return false;
            }
            else if (!this.channels[channelId].Sessions().TryGetValue(sessionId, out session))
            {
                session = LocalSession;
                return false;
            }
            else return true;
        }

        /// <summary>
        /// Keeps one entry per session id and drops an older entry that shares the incoming
        /// nickname. Example with map {5:"A"}: adding 9:"A" removes 5 and stores 9. Adding 5:"B"
        /// raises a leave event for 5:"A", then stores 5:"B". Because a matching id is always
        /// removed first, the final Add cannot hit a duplicate key.
        /// </summary>
        private void AddOrUpdateSession(BackEnd.Tcp.ChannelId channelId, SessionInfo session)
        {
            var info = session;

            if (!this.channels.ContainsKey(channelId))
            {
                // HandleError with its default notify=true raises the error events, closes the
                // connection and clears all channels, not only this one.
                this.HandleError(ErrorInfo.From(ErrorCode.ChatUnKnown, ErrorCode.ChatInvalidChannel, "unknown channel info"));
                return;
            }

            SessionInfo value;
            if (this.channels[channelId].Sessions().TryGetValue(info.SessionId, out value))
            {
                if (!value.NickName.Equals(info.NickName))
                {
                    // A nickname change for an existing id is reported as the old identity
                    // leaving. No join event is raised here for the new name.
                    this.RaiseLeaveChannel(new LeaveChannelEventArgs() { Session = value, Channel = this.channels[channelId].ChannelType() });
                }

                this.channels[channelId].Sessions().Remove(value.SessionId);
            }
            else
            {
                // FirstOrDefault on a KeyValuePair sequence yields a default pair whose Value is
                // null when no entry matches, hence the null check.
                value = this.channels[channelId].Sessions().FirstOrDefault(x => x.Value.NickName == info.NickName).Value;
                if (value != null)
                {
                    if (value.NickName.Equals(info.NickName))
                    {
                        this.channels[channelId].Sessions().Remove(value.SessionId);
                    }
                }
            }

            this.channels[channelId].Sessions().Add(info.SessionId, info);
        }

        /// <summary>
        /// Returns false when the channel is unknown. Otherwise it returns the result of
        /// ChannelState.TryRemoveSession, so the stored nickname must match for true.
        /// </summary>
        private bool RemoveSession(BackEnd.Tcp.ChannelId channelId, SessionId sessionId, string nickName)
        {
            ChannelState channel;
            if (this.TryGetChannel(channelId, out channel))
            {
                return channel.TryRemoveSession(sessionId, nickName);
            }
            return false;
        }

        /// <summary>
        /// When notify is true, the failure is reported as a failed join if no channel was entered yet,
        /// and as one leave per tracked channel otherwise. When notify is false, no event is raised
        /// here.
        /// </summary>
        internal override void HandleError(ErrorInfo error, bool notify = true, bool reconnect = false)
        {
            // The lock on SyncRoot is re-entrant, which lets ForceLeave call this method while it
            // already holds the lock.
            lock (SyncRoot)
            {
                if (notify)
                {
                    if (!this.IsInChannel())
                    {
                        this.RaiseJoinChannel(new JoinChannelEventArgs()
                        {
                            ErrInfo = error,
                            Channel = this.JoinArgs == null ? ChannelType.None : this.JoinArgs.ChannelType,
                            Session = SessionInfo.Local
                        });
                    }
                    else
                    {
                        // IsInChannel comes from the base and can be true while this map is empty.
                        // In that case the failure is reported as a failed join instead.
                        if (this.channels.Count > 0)
                        {
                            foreach (var i in this.channels)
                            {
                                this.RaiseLeaveChannel(new LeaveChannelEventArgs()
                                {
                                    ErrInfo = error,
                                    Session = LocalSession,
                                    Channel = i.Value.ChannelType()
                                });
                            }
                        }
                        else
                        {
                            this.RaiseJoinChannel(new JoinChannelEventArgs()
                            {
                                ErrInfo = error,
                                Channel = this.JoinArgs == null ? ChannelType.None : this.JoinArgs.ChannelType,
                                Session = SessionInfo.Local
                            });
                        }
                    }
                }

                // The flag is set before Close, and the map is cleared after it. Once this runs, a
                // later Connect sees zero channels and goes through TryConnect.
                this.IsErrorReported = true;
                this.Close();

                this.channels.Clear();

                // A Success category, as passed by ForceLeave, closes without asking for a
                // reconnect. Any other category sets IsReconnectRequested, which OnSessionJoined
                // clears again.
                if (error.Category != ErrorCode.Success)
                {
                    this.IsReconnectRequested = true;
                }
            }
        }


        /// <summary>
        /// The isReconnect argument is not forwarded. The base cleanup always receives false, under
        /// the same lock used by the other handlers.
        /// </summary>
        internal override void Cleanup(bool isReconnect = false)
        {
            lock (SyncRoot)
            {
                base.Cleanup(false);
            }
        }

        /// <summary>
        /// Closes and clears everything silently through HandleError (notify=false, Success
        /// category, so no reconnect flag). It then raises exactly one successful leave event for
        /// channelType. SessionInfo.Local stands in when no local session has been assigned.
        /// </summary>
        private void ForceLeave(ChannelType channelType)
        {
            lock (SyncRoot)
            {
                this.HandleError(ErrorInfo.From(ErrorCode.Success, ErrorCode.ChatUnKnown), false);
                this.RaiseLeaveChannel(new LeaveChannelEventArgs()
                {
                    ErrInfo = ErrorInfo.From(ErrorCode.Success, ErrorCode.ChatUnKnown),
                    Channel = channelType,
                    Session = (this.LocalSession != SessionInfo.None) ? this.LocalSession : SessionInfo.Local
                });
            }
        }

        /// <summary>
        /// Throws when the client is not connected. For a tracked type it only sends
        /// ReqLeaveChannel; the leave event comes later through the ResLeaveChannel path in
        /// OnSessionLeft. For an untracked type it raises a success leave at once if other channels
        /// exist. If none exist, it force-closes through ForceLeave(None).
        /// </summary>
        private void LeaveChannelInternal(ChannelType channelType)
        {
            lock (SyncRoot)
            {
                if (this.State != Connection.ConnectionState.Connect)
                {
                    throw new Exception("Not connected (0).");
                }

                var id = BackEnd.Tcp.ChannelId.None;
                if (this.TryGetChannelId(channelType, out id))
                {
                    this.SendLeaveChannel(id);
                }
                else
                {
                    if (this.channels.Count > 0)
                    {
                        var args = new LeaveChannelEventArgs()
                        {
                            ErrInfo = ErrorInfo.Success,
                            Channel = channelType,
                            Session = LocalSession
                        };

                        this.RaiseLeaveChannel(args);

                        return;
                    }
                    this.ForceLeave(ChannelType.None);
                }
            }
        }

        /// <summary>
        /// Returns 0 for a channel type that is not tracked.
        /// </summary>
        private int GetSessionCountInternal(ChannelType channelType)
        {
            lock (SyncRoot)
            {
                ChannelState b;
                if (this.TryGetChannelByType(channelType, out b))
                {
                    return b.SessionCount();
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns null for an untracked type. Otherwise it returns a new list, so callers may
        /// modify it without touching the tracked sessions.
        /// </summary>
        private List<SessionInfo> GetSessionListInternal(ChannelType channelType)
        {
            lock (SyncRoot)
            {
                ChannelState channel;
                if (this.TryGetChannelByType(channelType, out channel))
                {
                    return channel.GetSessionList();
                }
            }
            return null;
        }

        /// <summary>
        /// The limit counts UTF-8 bytes, not characters, so a Hangul syllable uses three bytes of
        /// it. An untracked channel type also throws, but only after the connection and size checks
        /// pass.
        /// </summary>
        private void SendChatInternal(string message, ChannelType channelType)
        {
            lock (SyncRoot)
            {
                if (this.State != Connection.ConnectionState.Connect)
                {
                    throw new Exception("Not connected. (0)");
                }
                else if (Encoding.UTF8.GetBytes(message).Length > TcpLimits.Limits.PacketHeaderSize * 2)
                {
                    throw new Exception(string.Format("Maximum chat size is {0} byte.", TcpLimits.Limits.PacketHeaderSize));
                }

                var channelId = BackEnd.Tcp.ChannelId.None;
                if (!this.TryGetChannelId(channelType, out channelId))
                {
                    throw new Exception("Not connected. (1)");
                }

                this.SendChatInChannel(message, channelId);
            }
        }

        private void SendWhisperInternal(string nickName, string message)
        {
            lock (SyncRoot)
            {
                // Only the message is size-checked, against 2 × SmallPacketSize; the target
                // nickname is not.
                if (this.State != Connection.ConnectionState.Connect)
                {
                    throw new Exception("Not connected.");
                }
                else if (Encoding.UTF8.GetBytes(message).Length > TcpLimits.Limits.SmallPacketSize * 2)
                {
                    throw new Exception(string.Format("Maximum chat size is {0} byte.", TcpLimits.Limits.PacketHeaderSize));
                }

                // No channel is involved. HandleEvent routes the server's ResChatInSession command
                // to OnWhisper.
                this.SendChatInSession(nickName, message);
            }
        }

        /// <summary>
        /// Needs only a live connection, not a tracked channel. The byte limit is based on
        /// MediumPacketSize.
        /// </summary>
        private void SendGlobalChatInternal(string message)
        {
            lock (SyncRoot)
            {
                if (this.State != Connection.ConnectionState.Connect)
                {
                    throw new Exception("Not connected.");
                }
                else if (Encoding.UTF8.GetBytes(message).Length > TcpLimits.Limits.MediumPacketSize * 2)
                {
                    throw new Exception(string.Format("Maximum chat size is {0} byte.", TcpLimits.Limits.PacketHeaderSize));
                }

                this.SendChatGlobal(message);
            }
        }

        /// <summary>
        /// The frame header is a UInt32 sequence number, a session id and a message kind, read in
        /// that order. Example: with ReceiveSequence 10, a packet numbered 9 is dropped without
        /// acknowledgement, while packet 10 is processed and acknowledged.
        /// </summary>
        internal override bool HandleSequencedPacket(PacketBuffer reader)
        {
            var cmdCount = reader.ReadUInt32();
            var sessionId = reader.ReadSessionId();
            var frameType = reader.ReadStatusCode();

            if (cmdCount < this.ReceiveSequence)
            {
                return true;
            }
            else
            {
                // Only Request frames have their payload handled. Response and Ping frames are
                // just acknowledged. HandleEvent's result is ignored, but its
                // NotSupportedException escapes before AcknowledgeSequence runs.
                switch (frameType)
                {
                    case MessageKind.Response:
                        {
                            break;
                        }
                    case MessageKind.Request:
                        {
                            this.HandleEvent(sessionId, reader);
                            break;
                        }
                    case MessageKind.Ping:
                        {
                            break;
                        }
                }
                this.AcknowledgeSequence(cmdCount);
            }
            return true;
        }

        /// <summary>
        /// The command is read with ReadRoomType. The handlers then read the rest of the payload,
        /// so each command's layout must match what its handler reads. NotifyOfflineInChannel is
        /// parsed as a join notification, and both leave commands share OnSessionLeft.
        /// </summary>
        private bool HandleEvent(BackEnd.Tcp.SessionId sessionId, MessageSerialization.PacketBuffer reader)
        {
            var channelChatProtocol = reader.ReadRoomType();
            switch (channelChatProtocol)
            {
                case ChatCommand.ResJoinChannel:
                    {
                        return this.OnJoinChannelResponse(reader);
                    }
                case ChatCommand.NotifyJoinChannel:
                    {
                        return this.OnSessionJoined(reader);
                    }
                case ChatCommand.NotifyLeaveChannel:
                    {
                        return this.OnSessionLeft(reader);
                    }
                case ChatCommand.ResLeaveChannel:
                    {
                        return this.OnSessionLeft(reader);
                    }
                case ChatCommand.NotifyOfflineInChannel:
                    {
                        return this.OnSessionJoined(reader);
                    }
                case ChatCommand.NtfReconnectSession:
                    {
                        return this.OnNotification(reader);
                    }
                case ChatCommand.ResChatInChannel:
                    {
                        return this.OnChatInChannel(sessionId, reader);
                    }
                case ChatCommand.ResChatInSession:
                    {
                        return this.OnWhisper(reader);
                    }
                case ChatCommand.ResChatGlobal:
                    {
                        return this.OnGlobalChat(reader);
                    }
                case ChatCommand.ResRecentChatLogs:
                    {
                        return this.OnRecentChatLogs(reader);
                    }
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Payload: channel id, Int16 member count, then one (nickname, session id) pair per
        /// member. A count of zero or less adds nobody. An existing entry with the same id is
        /// replaced, which discards its old session list.
        /// </summary>
        private bool OnJoinChannelResponse(MessageSerialization.PacketBuffer reader)
        {
            var channelId = reader.ReadChannelId();
            var memberCount = reader.ReadInt16();
            lock (SyncRoot)
            {
                if (this.channels.ContainsKey(channelId))
                {
                    this.channels.Remove(channelId);
                }
                // The new channel clones the current JoinArgs, so JoinArgs must be set before this
                // response arrives. That clone also fixes the channel's type and date.
                this.channels.Add(channelId, new ChannelState(this.JoinArgs));
            }

            for (int i = 0; i < memberCount; i++)
            {
                var nickName = reader.ReadString();
                var a2 = reader.ReadSessionId();
                // The third SessionInfo argument is false only for the local session id, and true
                // for every other member.
                this.AddOrUpdateSession(channelId, new SessionInfo(a2, nickName, !this.LocalSession.SessionId.Equals(a2)));
            }

            // The event carries a copied list, so later membership changes do not alter what
            // handlers received.
            this.RaiseSessionListInChannel(new SessionListInChannelEventArgs()
            {
                ErrInfo = ErrorInfo.Success,
                Channel = this.channels[channelId].ChannelType(),
                SessionList = this.channels[channelId].GetSessionList()
            });
            return true;
        }

        /// <summary>
        /// Payload: channel id, nickname, session id. The packet is ignored until a local session
        /// exists and the channel is tracked.
        /// </summary>
        private bool OnSessionJoined(MessageSerialization.PacketBuffer reader)
        {
            var channelId = reader.ReadChannelId();
            var nickName = reader.ReadString();
            var sessionId = reader.ReadSessionId();
            lock (SyncRoot)
            {
                if (LocalSession == SessionInfo.None)
                {
                    return false;
                }

                ChannelState channel = null;
                if (!this.TryGetChannel(channelId, out channel))
                {
                    return false;
                }

                var session = new SessionInfo(sessionId, nickName, !this.LocalSession.SessionId.Equals(sessionId));
                this.AddOrUpdateSession(channelId, session);
                this.RaiseJoinChannel(new JoinChannelEventArgs()
                {
                    ErrInfo = ErrorInfo.Success,
                    Channel = channel.ChannelType(),
                    Session = session
                });

                // A join notification also ends a pending connect and clears the reconnect request
                // set by HandleError.
                this.IsConnectPending = false;

                if (this.IsReconnectRequested)
                {
                    this.IsReconnectRequested = false;
                }
            }
            return true;
        }

        /// <summary>
        /// Payload: channel id, nickname, session id. Nothing happens unless the session id is
        /// already tracked in that channel.
        /// </summary>
        private bool OnSessionLeft(MessageSerialization.PacketBuffer reader)
        {
            var channelId = reader.ReadChannelId();
            var nickName = reader.ReadString();
            var sessionId = reader.ReadSessionId();
            SessionInfo info = null;
            if (!this.TryGetSession(channelId, sessionId, out info))
            {
                return false;
            }

            ChannelType channelType;
            if (!this.TryGetChannelType(channelId, out channelType))
            {
                return false;
            }

            // If the local session leaves, the whole channel entry is dropped instead of a single
            // member.
            if (info.Equals(LocalSession))
            {
                this.channels.Remove(channelId);
                this.IsErrorReported = true;
            }
            else//타인 일 때만
            {
                // A different session id carrying the local nickname is ignored and gets no event.
                if (info.NickName.Equals(LocalSession.NickName))
                {
                    return false;
                }

                // TryRemoveSession drops the entry even on a nickname mismatch but returns false.
                // Example: stored 7:"A" and a packet for 7:"B" removes the entry without raising a
                // leave event.
                if (!this.RemoveSession(channelId, sessionId, nickName))
                {
                    return false;
                }
            }
            
            var args = new LeaveChannelEventArgs()
            {
                ErrInfo = ErrorInfo.Success,
                Channel = channelType,
                Session = info
            };

            this.RaiseLeaveChannel(args);
            return true;
        }

        /// <summary>
        /// Reads the same channel id, nickname, session id layout as the join notification. The
        /// session flag is true unless the id equals the local session id.
        /// </summary>
        private bool OnSessionReconnected(MessageSerialization.PacketBuffer reader)
        {
            var channelId = reader.ReadChannelId();
            var nickName = reader.ReadString();
            var sessionId = reader.ReadSessionId();

            ChannelType channelType;
            if (this.TryGetChannelType(channelId, out channelType))
            {
                return false;
            }

            this.RaiseSessionOnline(new SessionOnlineEventArgs()
            {
                ErrInfo = ErrorInfo.From(ErrorCode.Success, ErrorCode.ChatReconnecting, "Session Reconnect"),
                Channel = channelType,
                Session = new SessionInfo(sessionId, nickName, !sessionId.Equals(this.LocalSession.SessionId))
            });

            return true;
        }

        /// <summary>
        /// Same layout as the join notification. The offline session is always built with its third
        /// flag set to true, and the error info uses ChatDisconnecting.
        /// </summary>
        private bool OnSessionOffline(MessageSerialization.PacketBuffer reader)
        {
            var channelId = reader.ReadChannelId();
            var nickName = reader.ReadString();
            var sessionId = reader.ReadSessionId();
            ChannelType channelType;
            if (this.TryGetChannelType(channelId, out channelType))
            {
                return false;
            }

            this.RaiseSessionOffline(new SessionOfflineEventArgs()
            {
                ErrInfo = ErrorInfo.From(ErrorCode.ChatDisconnecting, "Session Disconnect (1)"),
                Channel = channelType,
                Session = new SessionInfo(sessionId, nickName, true)
            });

            return true;
        }

        private bool ReadChannelList(SessionInfo session, MessageSerialization.PacketBuffer reader)
        {
            var errorCode = reader.ReadErrorCode();
            var reason = reader.ReadString();
            var list = reader.ReadChatChannelInfoList();
            return true;
        }

        /// <summary>
        /// Payload: error code, reason, channel id, then sender nickname and text only on success.
        /// The sender's session id comes from the frame header passed in by HandleSequencedPacket.
        /// </summary>
        private bool OnChatInChannel(BackEnd.Tcp.SessionId sessionId, MessageSerialization.PacketBuffer reader)
        {
            var errorCode = reader.ReadErrorCode();
            var reason = reader.ReadString();
            var channelId = reader.ReadChannelId();
            var nickName = string.Empty;
            var chatMsg = string.Empty;

            var errInfo = ErrorInfo.Success;
            if (errorCode == ErrorCode.Success)
            {
                errInfo = ErrorInfo.Success;
                nickName = reader.ReadString();
                chatMsg = reader.ReadString();
            }
            else
            {
                // On failure both Category and Detail take the server's error code, and nickname
                // and message stay empty.
                errInfo = new ErrorInfo();
                errInfo.Category = errorCode;
                errInfo.Detail = errorCode;
                errInfo.Reason = reason;
                errInfo.SocketErrorCode = SocketError.Success;
            }

            ChannelState channel;
            if (!this.TryGetChannel(channelId, out channel))
            {
                // For an unknown channel a server error closes the whole connection through
                // HandleError. A successful chat for that channel is dropped silently.
                if (errorCode != ErrorCode.Success)
                {
                    this.HandleError(ErrorInfo.From(errorCode, ErrorCode.ChatSocketFail, reason));
                }
                return false;
            }

            SessionInfo info = null;
            if (!this.TryGetSession(channelId, sessionId, out info))
            {
                // Unknown senders are stored on the fly. Here the third flag compares nicknames
                // with the local nickname, unlike the join path, which compares session ids.
                info = new SessionInfo(sessionId, nickName, !this.LocalSession.NickName.Equals(nickName));
                this.AddOrUpdateSession(channelId, info);
            }
            else if (info.SessionId == sessionId)
            {
                // Example: stored 4:"A" and a chat from 4 as "B" removes the old entry, stores
                // 4:"B", and the event reports From = 4:"B". RemoveSession gets the new nickname,
                // so it returns false, but the entry is removed anyway.
                if (!info.NickName.Equals(nickName))
                {
                    info = new SessionInfo(info.SessionId, nickName, !this.LocalSession.NickName.Equals(nickName));
                    this.RemoveSession(channelId, info.SessionId, info.NickName);
                    this.AddOrUpdateSession(channelId, info);
                }
            }

            this.RaiseChat(new ChatEventArgs()
            {
                ErrInfo = errInfo,
                Channel = channel.ChannelType(),
                From = info,
                Message = chatMsg
            });

            return true;
        }

        /// <summary>
        /// Payload: subject string, then message string, with no error code or channel id.
        /// </summary>
        private bool OnNotification(MessageSerialization.PacketBuffer reader)
        {
            var subject = reader.ReadString();
            var message = reader.ReadString();

            this.RaiseNotification(new NotificationEventArgs()
            {
                Subject = subject,
                Message = message
            });

            return true;
        }

        /// <summary>
        /// Payload: error code, reason, then sender, target and text only on success. On failure
        /// Detail is always BannedChat, whatever code arrived.
        /// </summary>
        private bool OnWhisper(MessageSerialization.PacketBuffer reader)
        {
            var errorCode = reader.ReadErrorCode();
            var reason = reader.ReadString();

            var fromNickName = string.Empty;
            var toNickName = string.Empty;
            var chatMsg = string.Empty;

            var errInfo = ErrorInfo.Success;
            if (errorCode == ErrorCode.Success)
            {
                errInfo = ErrorInfo.Success;
                fromNickName = reader.ReadString();
                toNickName = reader.ReadString();
                chatMsg = reader.ReadString();
            }
            else
            {
                errInfo = new ErrorInfo();
                errInfo.Category = errorCode;
                errInfo.Detail = ErrorCode.BannedChat;
                errInfo.Reason = reason;
                errInfo.SocketErrorCode = SocketError.Success;
            }

            // The whisper carries no session ids: From uses id 0 and To uses SessionId.None. From
            // is marked false only when its nickname equals the local one. CompareTo is
            // culture-sensitive, unlike the Equals checks used elsewhere.
            var temp = new WhisperEventArgs()
            {
                ErrInfo = errInfo,
                From = new SessionInfo((SessionId)(UInt32)0, fromNickName, (fromNickName.CompareTo(LocalSession.NickName) == 0) ? false : true),
                To = new SessionInfo(SessionId.None, toNickName, true),
                Message = chatMsg
            };

            this.RaiseWhisper(temp);

            return true;
        }

        /// <summary>
        /// Same layout and error handling as OnWhisper, but with no target nickname. Detail is
        /// again fixed to BannedChat on failure.
        /// </summary>
        private bool OnGlobalChat(MessageSerialization.PacketBuffer reader)
        {
            var errorCode = reader.ReadErrorCode();
            var reason = reader.ReadString();
            var fromNickName = string.Empty;
            var chatMsg = string.Empty;

            var errInfo = ErrorInfo.Success;
            if (errorCode == ErrorCode.Success)
            {
                errInfo = ErrorInfo.Success;
                fromNickName = reader.ReadString();
                chatMsg = reader.ReadString();
            }
            else
            {
                errInfo = new ErrorInfo();
                errInfo.Category = errorCode;
                errInfo.Detail = ErrorCode.BannedChat;
                errInfo.Reason = reason;
                errInfo.SocketErrorCode = SocketError.Success;
            }

            var tmp = new GlobalChatEventArgs()
            {
                ErrInfo = errInfo,
                From = new SessionInfo((SessionId)(UInt32)0, fromNickName, (fromNickName.CompareTo(LocalSession.NickName) == 0) ? false : true),
                Message = chatMsg
            };

            this.RaiseGlobalChat(tmp);

            return true;
        }

        /// <summary>
        /// Payload: error code, reason, channel id, then on success a UInt16 count followed by that
        /// many string pairs. Logs for an untracked channel are dropped before the rest of the
        /// packet is read.
        /// </summary>
        private bool OnRecentChatLogs(MessageSerialization.PacketBuffer reader)
        {
            var errorCode = reader.ReadErrorCode();
            var reason = reader.ReadString();
            var channelId = reader.ReadChannelId();

            ChannelType channelType;
            if (!this.TryGetChannelType(channelId, out channelType))
            {
                return false;
            }

            var chatLogs = new List<RecentChatLogsInfo>();
            var errInfo = ErrorInfo.Success;
            if (errorCode.Equals(ErrorCode.Success))
            {
                errInfo = ErrorInfo.Success;
                ushort count = reader.ReadUInt16();

                if (count > 0)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        var message = reader.ReadString();
                        var number = reader.ReadString();

                        // Each pair is passed to RecentChatLogsInfo in read order: first string,
                        // then second.
                        var log = new RecentChatLogsInfo(message, number);
                        chatLogs.Add(log);
                    }
                }
            }
            else
            {
                // On failure the list stays empty and Detail is fixed to InvalidSession. The
                // reason also appears separately in the event args.
                errInfo = new ErrorInfo();
                errInfo.Category = errorCode;
                errInfo.Detail = ErrorCode.InvalidSession;
                errInfo.Reason = reason;
                errInfo.SocketErrorCode = SocketError.Success;
            }

            var temp = new RecentChatLogsEventArgs()
            {
                ErrInfo = errInfo,
                Reason = reason,
                channelType = channelType,
                LogInfos = chatLogs
            };

            this.RaiseRecentChatLogs(temp);

            return true;
        }

        /// <summary>
        /// With no channels it opens a new connection via TryConnect. Otherwise it refuses a type
        /// already tracked, a third channel, or the first channel's ChannelInDate. Example: tracked
        /// type X with date D, joining type Y with D is refused (3), while Y with E sends a group
        /// join. True means the request was sent, not that the channel is joined.
        /// </summary>
        public override bool Connect(TcpClientJoinArgs args, out ErrorInfo error)
        {
            if (this.channels.Count == 0)
            {
                return this.TryConnect(args, out error);
            }

            ChannelState channel;
            if (this.TryGetChannelByType(args.ChannelType, out channel))
            {
                error = ErrorInfo.From(ErrorCode.ChatError, ErrorCode.ChatError, "Already Online (2)");
                return false;
            }
            else if (this.channels.Count >= 2)
            {
                error = ErrorInfo.From(ErrorCode.ChatError, ErrorCode.ChatError, "Already Online (1)");
                return false;
            }
            else
            {
                var firstChannelInfo = this.channels.FirstOrDefault();

                if (args.ChannelInDate.Equals(firstChannelInfo.Value.ChannelInDate()))
                {
                    error = ErrorInfo.From(ErrorCode.ChatError, ErrorCode.ChatError, "Already Online (3)");
                    return false;
                }

                // JoinArgs is replaced by a clone before sending, because OnJoinChannelResponse
                // builds the new ChannelState from it.
                this.JoinArgs = args.Clone() as TcpClientJoinArgs;

                this.SendGroupJoin(this.JoinArgs.GroupName, this.JoinArgs.ChannelInDate);
                error = ErrorInfo.Success;
                return true;
            }
        }

        ///<summary>
        //1. 인자 : ChannelType
        //2. 반환 : 없음
        //3. 내용 : 지정된 채널에서 접속 종료
        ///</summary>
        public void LeaveChannel2(BackEnd.Tcp.ChannelType channelType)
        {
            this.LeaveChannelInternal(channelType);
        }

        ///<summary>
        //1. 인자 : ChannelType
        //2. 반환 : 없음
        //3. 내용 : 지정된 채널에서 강제 접속 종료(TCP 연결 끊김)
        ///</summary>
        public void LeaveAllChannels(BackEnd.Tcp.ChannelType channelType)
        {
            this.ForceLeave(channelType);
        }

        ///<summary>
        //1. 인자 : ChannelType
        //2. 반환 : int
        //3. 내용 : 현재 지정된 채널에 들어와 있는 멤버 수 리턴
        ///</summary>
        public int GetSessionCount(BackEnd.Tcp.ChannelType channelType)
        {
            return this.GetSessionCountInternal(channelType);
        }

        ///<summary>
        //1. 인자 : ChannelType
        //2. 반환 : List<SessionInfo>
        //3. 내용 : 현재 지정된 채널에 들어와 있는 멤버 리스트를 반환
        ///</summary>
        public List<SessionInfo> GetSessionList(BackEnd.Tcp.ChannelType channelType)
        {
            return this.GetSessionListInternal(channelType);
        }

        ///<summary>
        //1. 인자 : string( 전송할 말 ), ChannelType(지정된 채널로 전송해야 되기 때문에)
        //2. 반환 : 없음
        //3. 내용 : 지정된 채널 내의 모든 유저에게 메시지 전송
        ///</summary>
        public void SendChat(string message, BackEnd.Tcp.ChannelType channelType)
        {
            this.SendChatInternal(message, channelType);
        }

        ///<summary>
        //1. 인자 : string(ToNickName), string(chatMsg)
        //2. 반환 : 없음
        //3. 내용 : (ToNickName)을 가진 유저에게 귓속말 전송
        ///</summary>
        public void SendWhisper(string nickName, string message)
        {
            this.SendWhisperInternal(nickName, message);
        }

        ///<summary>
        //1. 인자 : string(chatMsg)
        //2. 반환 : 없음
        //3. 내용 : 온라인 상에 접속된 모든 클라이언트로 메시지 전송
        ///</summary>
        public void SendGlobalChat(string message)
        {
            this.SendGlobalChatInternal(message);
        }

        /// <summary>
        /// Each request is written as message kind, then command, then payload fields in the order
        /// the server reads them. It is then handed to SendWrappedPacket. This one carries only the
        /// channel id.
        /// </summary>
        private void SendLeaveChannel(BackEnd.Tcp.ChannelId channelId)
        {
            var chatSendPacket = new PacketBuffer();
            chatSendPacket.Write(MessageKind.Request);
            chatSendPacket.Write(ChatCommand.ReqLeaveChannel);
            chatSendPacket.Write(channelId);
            this.SendWrappedPacket(chatSendPacket);
        }

        /// <summary>
        /// The channel id precedes the text, matching the ReqChatInChannel order.
        /// </summary>
        private void SendChatInChannel(string message, BackEnd.Tcp.ChannelId channelId)
        {
            var chatSendPacket = new PacketBuffer();
            chatSendPacket.Write(MessageKind.Request);
            chatSendPacket.Write(ChatCommand.ReqChatInChannel);
            chatSendPacket.Write(channelId);
            chatSendPacket.Write(message);
            this.SendWrappedPacket(chatSendPacket);
        }

        /// <summary>
        /// The target nickname comes before the text, and no channel id is sent.
        /// </summary>
        private void SendChatInSession(string nickName, string message)
        {
            var chatSendPacket = new PacketBuffer();
            chatSendPacket.Write(MessageKind.Request);
            chatSendPacket.Write(ChatCommand.ReqChatInSession);
            chatSendPacket.Write(nickName);
            chatSendPacket.Write(message);
            this.SendWrappedPacket(chatSendPacket);
        }

        /// <summary>
        /// Only the text follows the command.
        /// </summary>
        private void SendChatGlobal(string message)
        {
            var chatSendPacket = new PacketBuffer();
            chatSendPacket.Write(MessageKind.Request);
            chatSendPacket.Write(ChatCommand.ReqChatGlobal);
            chatSendPacket.Write(message);
            this.SendWrappedPacket(chatSendPacket);
        }

        /// <summary>
        /// The delegate runs later through QueueAction, not on the receiving call. Each Raise*
        /// helper below uses the same pattern with its own delegate field.
        /// </summary>
        private void RaiseChat(ChatEventArgs args)
        {
            this.QueueAction(() =>
            {
                if (this.ChatReceived != null)
                {
                    this.ChatReceived(args);
                }
            });
        }

        private void RaiseNotification(NotificationEventArgs args)
        {
            this.QueueAction(() =>
            {
                if (this.NotificationReceived != null)
                {
                    this.NotificationReceived(args);
                }
            });
        }

        private void RaiseWhisper(WhisperEventArgs args)
        {
            this.QueueAction(() =>
            {
                if (this.WhisperReceived != null)
                {
                    this.WhisperReceived(args);
                }
            });
        }

        private void RaiseGlobalChat(GlobalChatEventArgs args)
        {
            this.QueueAction(() =>
            {
                if (this.GlobalChatReceived != null)
                {
                    this.GlobalChatReceived(args);
                }
            });
        }

        private void RaiseRecentChatLogs(RecentChatLogsEventArgs args)
        {
            this.QueueAction(() =>
            {
                if (this.RecentChatLogsReceived != null)
                {
                    this.RecentChatLogsReceived(args);
                }
            });
        }

        /// <summary>
        /// Per-channel state: a private clone of the join args, which fixes the channel's type,
        /// address and date, plus a session-id to SessionInfo map.
        /// </summary>
        private class ChannelState
        {
            private readonly TcpClientJoinArgs joinArgs;

            /// <summary>
            /// Returns the live dictionary, not a copy. AddOrUpdateSession edits membership through
            /// it directly.
            /// </summary>
            public Dictionary<BackEnd.Tcp.SessionId, SessionInfo> Sessions() => this.sessions;
            /// <summary>
            /// Swaps in the caller's dictionary as is, so later changes to it show up here.
            /// </summary>
            internal void SetSessions(Dictionary<BackEnd.Tcp.SessionId, SessionInfo> newSessions) => this.sessions = newSessions;
            public ChannelState(TcpClientJoinArgs args)
            {
                this.joinArgs = args.Clone() as TcpClientJoinArgs;
                sessions = new Dictionary<BackEnd.Tcp.SessionId, SessionInfo>();
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private Dictionary<BackEnd.Tcp.SessionId, SessionInfo> sessions;

            public ChannelType ChannelType()
            {
                return this.joinArgs.ChannelType;
            }

            public string ServerAddress()
            {
                return this.joinArgs.ServerAddress;
            }
            public string ChannelInDate()
            {
                return this.joinArgs.ChannelInDate;
            }

            public int SessionCount()
            {
                return this.Sessions().Count;
            }

            /// <summary>
            /// A new list each call, so callers cannot change the map through it.
            /// </summary>
            public List<SessionInfo> GetSessionList()
            {
                return new List<SessionInfo>(this.Sessions().Values);
            }

            /// <summary>
            /// The entry is removed whenever the id is found. True is returned only if its nickname
            /// also equals nickName. For example, id 7 stored as "A" with nickName = "B" is removed and returns
            /// false.
            /// </summary>
            public bool TryRemoveSession(BackEnd.Tcp.SessionId sessionId, string nickName)
            {
                SessionInfo info;
                if (!this.Sessions().TryGetValue(sessionId, out info))
                {
                    return false;
                }

                var equal = info.NickName.Equals(nickName);

                this.Sessions().Remove(sessionId);

                return equal;
            }
        }

    }

}
