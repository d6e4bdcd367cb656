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

    internal class ChatChannelClient : TcpSessionClient
    {
        private Dictionary<BackEnd.Tcp.ChannelId, ChannelState> channels;
        public ChatEventHandler ChatReceived;
        public NotificationEventHandler NotificationReceived;
        public WhisperEventHandler WhisperReceived;
        public GlobalChatEventHandler GlobalChatReceived;
        public RecentChatLogsEventHandler RecentChatLogsReceived;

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
        /// Returns the first channel of the given type in dictionary order. Connect refuses a
        /// second join of a held type, so there is normally at most one match.
        /// </summary>
        private bool TryGetChannelId(ChannelType a, out BackEnd.Tcp.ChannelId b)
        {
            foreach (var i in this.channels)
            {
                if (i.Value.ChannelType() == a)
                {
                    b = i.Key;
                    return true;
                }
            }
            b = BackEnd.Tcp.ChannelId.None;
            return false;
        }

        private bool TryGetChannelType(BackEnd.Tcp.ChannelId a, out ChannelType b)
        {
            b = ChannelType.None;
            if (!this.channels.ContainsKey(a))
            {
                return false;
            }
            b = this.channels[a].ChannelType();
            return true;
        }

        private bool TryGetChannel(BackEnd.Tcp.ChannelId a, out ChannelState b)
        {
            if (this.channels.ContainsKey(a))
            {
                b = this.channels[a];
                return true;
            }
            b = null;
            return false;
        }

        private bool TryGetChannelByType(ChannelType a, out ChannelState b)
        {
            var channelId = BackEnd.Tcp.ChannelId.None;
            if (this.TryGetChannelId(a, out channelId))
            {
                b = this.channels[channelId];
                return true;
            }
            b = null;
            return false;
        }

        /// <summary>
        /// On failure the out value is LocalSession, not null.
        /// </summary>
        private bool TryGetSession(BackEnd.Tcp.ChannelId a, SessionId b, out SessionInfo c)
        {
            if (!this.channels.ContainsKey(a))
            {
                c = LocalSession;
                return false;
            }
            else if (!this.channels[a].Sessions().TryGetValue(b, out c))
            {
                c = LocalSession;
                return false;
            }
            else return true;
        }

        /// <summary>
        /// Keeps at most one entry per session id and per nickname. For example, if id 7 is stored
        /// as "A" and 7 arrives as "B", a leave event is raised for "A" and "B" replaces it. If 9
        /// arrives as "A" while 7 is "A", entry 7 is dropped silently and 9 is added.
        /// </summary>
        private void AddOrUpdateSession(BackEnd.Tcp.ChannelId a, SessionInfo b)
        {
            var info = b;

            // An unknown channel goes through HandleError, which clears every channel, not just
            // this one.
            if (!this.channels.ContainsKey(a))
            {
                this.HandleError(ErrorInfo.From(ErrorCode.ChatUnKnown, ErrorCode.ChatInvalidChannel, "unknown channel info"));
                return;
            }

            SessionInfo value;
            if (this.channels[a].Sessions().TryGetValue(info.SessionId, out value))
            {
                if (!value.NickName.Equals(info.NickName))
                {
                    this.RaiseLeaveChannel(new LeaveChannelEventArgs() { Session = value, Channel = this.channels[a].ChannelType() });
                }

                // The old entry must be removed first, because Dictionary.Add throws on a key that
                // is already present.
                this.channels[a].Sessions().Remove(value.SessionId);
            }
            else
            {
                value = this.channels[a].Sessions().FirstOrDefault(x => x.Value.NickName == info.NickName).Value;
                if (value != null)
                {
                    if (value.NickName.Equals(info.NickName))
                    {
                        this.channels[a].Sessions().Remove(value.SessionId);
                    }
                }
            }

            this.channels[a].Sessions().Add(info.SessionId, info);
        }

        private bool RemoveSession(BackEnd.Tcp.ChannelId a, SessionId b, string c)
        {
            ChannelState channel;
            if (this.TryGetChannel(a, out channel))
            {
                return channel.TryRemoveSession(b, c);
            }
            return false;
        }

        /// <summary>
        /// When b is true, the failure is reported as a failed join if no channel was entered yet,
        /// and as one leave per tracked channel otherwise. When b is false, no event is raised
        /// here.
        /// </summary>
        internal override void HandleError(ErrorInfo a, bool b = true, bool c = false)
        {
            lock (SyncRoot)
            {
                if (b)
                {
                    if (!this.IsInChannel())
                    {
                        this.RaiseJoinChannel(new JoinChannelEventArgs()
                        {
                            ErrInfo = a,
                            Channel = this.JoinArgs == null ? ChannelType.None : this.JoinArgs.ChannelType,
                            Session = SessionInfo.Local
                        });
                    }
                    else
                    {
                        // Every leave event is built before the channels are cleared below, so
                        // each one still carries its channel's type.
                        if (this.channels.Count > 0)
                        {
                            foreach (var i in this.channels)
                            {
                                this.RaiseLeaveChannel(new LeaveChannelEventArgs()
                                {
                                    ErrInfo = a,
                                    Session = LocalSession,
                                    Channel = i.Value.ChannelType()
                                });
                            }
                        }
                        else
                        {
                            this.RaiseJoinChannel(new JoinChannelEventArgs()
                            {
                                ErrInfo = a,
                                Channel = this.JoinArgs == null ? ChannelType.None : this.JoinArgs.ChannelType,
                                Session = SessionInfo.Local
                            });
                        }
                    }
                }

                this.IsErrorReported = true;
                this.Close();

                // After this every lookup fails until the next join response, so later chat, leave
                // and log packets for old channel ids are dropped.
                this.channels.Clear();

                // A Success category, as ForceLeave passes, clears state without asking for a
                // reconnect.
                if (a.Category != ErrorCode.Success)
                {
                    this.IsReconnectRequested = true;
                }
            }
        }


        /// <summary>
        /// isReconnect is not passed on; the base cleanup always receives false.
        /// </summary>
        internal override void Cleanup(bool isReconnect = false)
        {
            lock (SyncRoot)
            {
                base.Cleanup(false);
            }
        }

        /// <summary>
        /// Clears all channel state silently, then raises exactly one leave event, for the given
        /// type only. If no local session is known, SessionInfo.Local is used.
        /// </summary>
        private void ForceLeave(ChannelType a)
        {
            lock (SyncRoot)
            {
                this.HandleError(ErrorInfo.From(ErrorCode.Success, ErrorCode.ChatUnKnown), false);
                this.RaiseLeaveChannel(new LeaveChannelEventArgs()
                {
                    ErrInfo = ErrorInfo.From(ErrorCode.Success, ErrorCode.ChatUnKnown),
                    Channel = a,
                    Session = (this.LocalSession != SessionInfo.None) ? this.LocalSession : SessionInfo.Local
                });
            }
        }

        /// <summary>
        /// Throws when not connected. If the type is joined, only a request is sent, and the leave
        /// event comes later from the server's leave response.
        /// </summary>
        private void LeaveChannelInternal(ChannelType a)
        {
            lock (SyncRoot)
            {
                if (this.State != Connection.ConnectionState.Connect)
                {
                    throw new Exception("Not connected (0).");
                }

                var id = BackEnd.Tcp.ChannelId.None;
                if (this.TryGetChannelId(a, out id))
                {
                    this.SendLeaveChannel(id);
                }
                else
                {
                    // The type isn't joined but another channel is. Success is reported locally
                    // and the other channel and the connection stay up.
                    if (this.channels.Count > 0)
                    {
                        var args = new LeaveChannelEventArgs()
                        {
                            ErrInfo = ErrorInfo.Success,
                            Channel = a,
                            Session = LocalSession
                        };

                        this.RaiseLeaveChannel(args);

                        return;
                    }
                    // Nothing is joined at all, so all state is cleared and a leave event is
                    // raised with ChannelType.None.
                    this.ForceLeave(ChannelType.None);
                }
            }
        }

        /// <summary>
        /// Returns 0 when the type is not joined.
        /// </summary>
        private int GetSessionCountInternal(ChannelType a)
        {
            lock (SyncRoot)
            {
                ChannelState b;
                if (this.TryGetChannelByType(a, out b))
                {
                    return b.SessionCount();
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns null rather than an empty list when the type is not joined. Otherwise the list
        /// is a fresh copy that later membership changes don't alter.
        /// </summary>
        private List<SessionInfo> GetSessionListInternal(ChannelType a)
        {
            lock (SyncRoot)
            {
                ChannelState channel;
                if (this.TryGetChannelByType(a, out channel))
                {
                    return channel.GetSessionList();
                }
            }
            return null;
        }

        private void SendChatInternal(string a, ChannelType b)
        {
            lock (SyncRoot)
            {
                // Checks run in this order: connection, then the UTF-8 byte count (not the
                // character count) against 2 × PacketHeaderSize, then the channel lookup. A Korean
                // syllable, for example, counts as 3 bytes.
                if (this.State != Connection.ConnectionState.Connect)
                {
                    throw new Exception("Not connected. (0)");
                }
                else if (Encoding.UTF8.GetBytes(a).Length > TcpLimits.Limits.PacketHeaderSize * 2)
                {
                    throw new Exception(string.Format("Maximum chat size is {0} byte.", TcpLimits.Limits.PacketHeaderSize));
                }

                var channelId = BackEnd.Tcp.ChannelId.None;
                if (!this.TryGetChannelId(b, out channelId))
                {
                    throw new Exception("Not connected. (1)");
                }

                this.SendChatInChannel(a, channelId);
            }
        }

        private void SendWhisperInternal(string a, string b)
        {
            lock (SyncRoot)
            {
                // Only the message b is size-checked, against 2 × SmallPacketSize; the target
                // nickname a is not.
                if (this.State != Connection.ConnectionState.Connect)
                {
                    throw new Exception("Not connected.");
                }
                else if (Encoding.UTF8.GetBytes(b).Length > TcpLimits.Limits.SmallPacketSize * 2)
                {
                    throw new Exception(string.Format("Maximum chat size is {0} byte.", TcpLimits.Limits.PacketHeaderSize));
                }

                this.SendChatInSession(a, b);
            }
        }

        private void SendGlobalChatInternal(string a)
        {
            lock (SyncRoot)
            {
                // The size limit here is 2 × MediumPacketSize bytes of UTF-8.
                if (this.State != Connection.ConnectionState.Connect)
                {
                    throw new Exception("Not connected.");
                }
                else if (Encoding.UTF8.GetBytes(a).Length > TcpLimits.Limits.MediumPacketSize * 2)
                {
                    throw new Exception(string.Format("Maximum chat size is {0} byte.", TcpLimits.Limits.PacketHeaderSize));
                }

                this.SendChatGlobal(a);
            }
        }

        internal override bool HandleSequencedPacket(PacketBuffer a)
        {
            // The header is read in a fixed order (sequence number, session id, message kind)
            // before anything else; the remaining payload is left for HandleEvent.
            var cmdCount = a.ReadUInt32();
            var sessionId = a.ReadSessionId();
            var frameType = a.ReadStatusCode();

            // A frame numbered below ReceiveSequence is dropped without dispatch or
            // acknowledgement, so a repeated or stale frame never raises an event twice. Frames at
            // or above it are acknowledged even when their kind is Response or Ping, which are not
            // dispatched.
            if (cmdCount < this.ReceiveSequence)
            {
                return true;
            }
            else
            {
                switch (frameType)
                {
                    case MessageKind.Response:
                        {
                            break;
                        }
                    case MessageKind.Request:
                        {
                            this.HandleEvent(sessionId, a);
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
        /// Any command not listed below throws NotSupportedException. ResLeaveChannel shares the
        /// NotifyLeaveChannel path, so the local user's own leave arrives as an ordinary leave
        /// event.
        /// </summary>
        private bool HandleEvent(BackEnd.Tcp.SessionId a, MessageSerialization.PacketBuffer b)
        {
            var channelChatProtocol = b.ReadRoomType();
            switch (channelChatProtocol)
            {
                case ChatCommand.ResJoinChannel:
                    {
                        return this.OnJoinChannelResponse(b);
                    }
                case ChatCommand.NotifyJoinChannel:
                    {
                        return this.OnSessionJoined(b);
                    }
                case ChatCommand.NotifyLeaveChannel:
                    {
                        return this.OnSessionLeft(b);
                    }
                case ChatCommand.ResLeaveChannel:
                    {
                        return this.OnSessionLeft(b);
                    }
                // An offline-in-channel notice goes through the same path as a join, so the
                // session stays listed and a join event is raised.
                case ChatCommand.NotifyOfflineInChannel:
                    {
                        return this.OnSessionJoined(b);
                    }
                case ChatCommand.NtfReconnectSession:
                    {
                        return this.OnNotification(b);
                    }
                case ChatCommand.ResChatInChannel:
                    {
                        return this.OnChatInChannel(a, b);
                    }
                case ChatCommand.ResChatInSession:
                    {
                        return this.OnWhisper(b);
                    }
                case ChatCommand.ResChatGlobal:
                    {
                        return this.OnGlobalChat(b);
                    }
                case ChatCommand.ResRecentChatLogs:
                    {
                        return this.OnRecentChatLogs(b);
                    }
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// A join response always replaces any state held for the same channel id, so members are
        /// rebuilt from an empty table. The new ChannelState takes the join args set by the latest
        /// Connect, which is where its channel type comes from.
        /// </summary>
        private bool OnJoinChannelResponse(MessageSerialization.PacketBuffer a)
        {
            var channelId = a.ReadChannelId();
            var memberCount = a.ReadInt16();
            lock (SyncRoot)
            {
                if (this.channels.ContainsKey(channelId))
                {
                    this.channels.Remove(channelId);
                }
                this.channels.Add(channelId, new ChannelState(this.JoinArgs));
            }

            // The payload lists memberCount pairs, nickname first, then session id. For example, a
            // count of 3 reads three such pairs, and a zero or negative count reads none.
            for (int i = 0; i < memberCount; i++)
            {
                var nickName = a.ReadString();
                var a2 = a.ReadSessionId();
                // The last argument is false only when the id equals the local session's id.
                this.AddOrUpdateSession(channelId, new SessionInfo(a2, nickName, !this.LocalSession.SessionId.Equals(a2)));
            }

            this.RaiseSessionListInChannel(new SessionListInChannelEventArgs()
            {
                ErrInfo = ErrorInfo.Success,
                Channel = this.channels[channelId].ChannelType(),
                SessionList = this.channels[channelId].GetSessionList()
            });
            return true;
        }

        private bool OnSessionJoined(MessageSerialization.PacketBuffer a)
        {
            var channelId = a.ReadChannelId();
            var nickName = a.ReadString();
            var sessionId = a.ReadSessionId();
            lock (SyncRoot)
            {
                // Join notices that arrive before a local session exists, or for an untracked
                // channel, are dropped and return false.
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

                // Any successful join notice ends a pending connect and withdraws a reconnect
                // request.
                this.IsConnectPending = false;

                if (this.IsReconnectRequested)
                {
                    this.IsReconnectRequested = false;
                }
            }
            return true;
        }

        private bool OnSessionLeft(MessageSerialization.PacketBuffer a)
        {
            var channelId = a.ReadChannelId();
            var nickName = a.ReadString();
            var sessionId = a.ReadSessionId();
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

            // When the local session leaves, the whole channel entry is dropped, not just one
            // member.
            if (info.Equals(LocalSession))
            {
                this.channels.Remove(channelId);
                this.IsErrorReported = true;
            }
            else//타인 일 때만
            {
                // Another entry that carries the local nickname is neither removed nor reported.
                if (info.NickName.Equals(LocalSession.NickName))
                {
                    return false;
                }

                // TryRemoveSession removes the entry even when the nickname differs. It then
                // returns false, so the member disappears without a leave event.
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

        private bool OnSessionReconnected(MessageSerialization.PacketBuffer a)
        {
            var channelId = a.ReadChannelId();
            var nickName = a.ReadString();
            var sessionId = a.ReadSessionId();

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

        private bool OnSessionOffline(MessageSerialization.PacketBuffer a)
        {
            var channelId = a.ReadChannelId();
            var nickName = a.ReadString();
            var sessionId = a.ReadSessionId();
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

        private bool ReadChannelList(SessionInfo a, MessageSerialization.PacketBuffer b)
        {
            var errorCode = b.ReadErrorCode();
            var reason = b.ReadString();
            var list = b.ReadChatChannelInfoList();
            return true;
        }

        private bool OnChatInChannel(BackEnd.Tcp.SessionId a, MessageSerialization.PacketBuffer b)
        {
            var errorCode = b.ReadErrorCode();
            var reason = b.ReadString();
            var channelId = b.ReadChannelId();
            var nickName = string.Empty;
            var chatMsg = string.Empty;

            var errInfo = ErrorInfo.Success;
            // On an error code, the nickname and message are not read and stay empty.
            if (errorCode == ErrorCode.Success)
            {
                errInfo = ErrorInfo.Success;
                nickName = b.ReadString();
                chatMsg = b.ReadString();
            }
            else
            {
                errInfo = new ErrorInfo();
                errInfo.Category = errorCode;
                errInfo.Detail = errorCode;
                errInfo.Reason = reason;
                errInfo.SocketErrorCode = SocketError.Success;
            }

            ChannelState channel;
            if (!this.TryGetChannel(channelId, out channel))
            {
                // For an untracked channel, only an error code is escalated, through HandleError.
                // A successful chat for it is dropped.
                if (errorCode != ErrorCode.Success)
                {
                    this.HandleError(ErrorInfo.From(errorCode, ErrorCode.ChatSocketFail, reason));
                }
                return false;
            }

            // The sender is looked up by the session id from the frame header, not from the
            // payload.
            SessionInfo info = null;
            if (!this.TryGetSession(channelId, a, out info))
            {
                // Here the flag for another user's session is decided by nickname, not by session
                // id.
                info = new SessionInfo(a, nickName, !this.LocalSession.NickName.Equals(nickName));
                this.AddOrUpdateSession(channelId, info);
            }
            else if (info.SessionId == a)
            {
                if (!info.NickName.Equals(nickName))
                {
                    // A nickname change for a known id replaces the stored entry before the chat
                    // is raised, so From carries the new name.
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

        private bool OnNotification(MessageSerialization.PacketBuffer a)
        {
            var subject = a.ReadString();
            var message = a.ReadString();

            this.RaiseNotification(new NotificationEventArgs()
            {
                Subject = subject,
                Message = message
            });

            return true;
        }

        private bool OnWhisper(MessageSerialization.PacketBuffer a)
        {
            var errorCode = a.ReadErrorCode();
            var reason = a.ReadString();

            var fromNickName = string.Empty;
            var toNickName = string.Empty;
            var chatMsg = string.Empty;

            var errInfo = ErrorInfo.Success;
            if (errorCode == ErrorCode.Success)
            {
                errInfo = ErrorInfo.Success;
                fromNickName = a.ReadString();
                toNickName = a.ReadString();
                chatMsg = a.ReadString();
            }
            else
            {
                errInfo = new ErrorInfo();
                errInfo.Category = errorCode;
                // The error's Detail is always BannedChat, whatever the server's code; only
                // Category keeps the server's value.
                errInfo.Detail = ErrorCode.BannedChat;
                errInfo.Reason = reason;
                errInfo.SocketErrorCode = SocketError.Success;
            }

            // Whispers carry no real session ids: From uses id 0 and To uses SessionId.None.
            // string.CompareTo is culture-sensitive, and on error the empty sender name is the one
            // compared.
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

        private bool OnGlobalChat(MessageSerialization.PacketBuffer a)
        {
            var errorCode = a.ReadErrorCode();
            var reason = a.ReadString();
            var fromNickName = string.Empty;
            var chatMsg = string.Empty;

            var errInfo = ErrorInfo.Success;
            if (errorCode == ErrorCode.Success)
            {
                errInfo = ErrorInfo.Success;
                fromNickName = a.ReadString();
                chatMsg = a.ReadString();
            }
            else
            {
                errInfo = new ErrorInfo();
                errInfo.Category = errorCode;
                // As for whispers, Detail is always BannedChat on error.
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

        private bool OnRecentChatLogs(MessageSerialization.PacketBuffer a)
        {
            var errorCode = a.ReadErrorCode();
            var reason = a.ReadString();
            var channelId = a.ReadChannelId();

            ChannelType channelType;
            // An untracked channel stops here, before the count is read, so the rest of the
            // payload is not consumed.
            if (!this.TryGetChannelType(channelId, out channelType))
            {
                return false;
            }

            var chatLogs = new List<RecentChatLogsInfo>();
            var errInfo = ErrorInfo.Success;
            if (errorCode.Equals(ErrorCode.Success))
            {
                errInfo = ErrorInfo.Success;
                // The count is unsigned 16-bit, up to 65535 entries. Each entry reads message
                // first, then number.
                ushort count = a.ReadUInt16();

                if (count > 0)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        var message = a.ReadString();
                        var number = a.ReadString();

                        var log = new RecentChatLogsInfo(message, number);
                        chatLogs.Add(log);
                    }
                }
            }
            else
            {
                errInfo = new ErrorInfo();
                errInfo.Category = errorCode;
                // On error Detail is always InvalidSession, and LogInfos stays an empty list,
                // never null.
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
        /// With no channel, a fresh connection is made. Otherwise a second join is sent over the
        /// existing connection, provided the type isn't held, fewer than two channels exist, and
        /// the ChannelInDate differs.
        /// </summary>
        public override bool Connect(TcpClientJoinArgs a, out ErrorInfo b)
        {
            if (this.channels.Count == 0)
            {
                return this.TryConnect(a, out b);
            }

            ChannelState channel;
            // The type check comes before the count check, so re-joining a held type reports "(2)"
            // even when two channels are open.
            if (this.TryGetChannelByType(a.ChannelType, out channel))
            {
                b = ErrorInfo.From(ErrorCode.ChatError, ErrorCode.ChatError, "Already Online (2)");
                return false;
            }
            else if (this.channels.Count >= 2)
            {
                b = ErrorInfo.From(ErrorCode.ChatError, ErrorCode.ChatError, "Already Online (1)");
                return false;
            }
            else
            {
                // At this point exactly one channel exists, so comparing only with the first
                // covers it.
                var firstChannelInfo = this.channels.FirstOrDefault();

                if (a.ChannelInDate.Equals(firstChannelInfo.Value.ChannelInDate()))
                {
                    b = ErrorInfo.From(ErrorCode.ChatError, ErrorCode.ChatError, "Already Online (3)");
                    return false;
                }

                // A clone is stored because OnJoinChannelResponse builds the new channel's state
                // from these args when the response arrives.
                this.JoinArgs = a.Clone() as TcpClientJoinArgs;

                this.SendGroupJoin(this.JoinArgs.GroupName, this.JoinArgs.ChannelInDate);
                b = ErrorInfo.Success;
                return true;
            }
        }

        ///<summary>
        //1. 인자 : ChannelType
        //2. 반환 : 없음
        //3. 내용 : 지정된 채널에서 접속 종료
        ///</summary>
        public void LeaveChannel2(BackEnd.Tcp.ChannelType a)
        {
            this.LeaveChannelInternal(a);
        }

        ///<summary>
        //1. 인자 : ChannelType
        //2. 반환 : 없음
        //3. 내용 : 지정된 채널에서 강제 접속 종료(TCP 연결 끊김)
        ///</summary>
        public void LeaveAllChannels(BackEnd.Tcp.ChannelType a)
        {
            this.ForceLeave(a);
        }

        ///<summary>
        //1. 인자 : ChannelType
        //2. 반환 : int
        //3. 내용 : 현재 지정된 채널에 들어와 있는 멤버 수 리턴
        ///</summary>
        public int GetSessionCount(BackEnd.Tcp.ChannelType a)
        {
            return this.GetSessionCountInternal(a);
        }

        ///<summary>
        //1. 인자 : ChannelType
        //2. 반환 : List<SessionInfo>
        //3. 내용 : 현재 지정된 채널에 들어와 있는 멤버 리스트를 반환
        ///</summary>
        public List<SessionInfo> GetSessionList(BackEnd.Tcp.ChannelType a)
        {
            return this.GetSessionListInternal(a);
        }

        ///<summary>
        //1. 인자 : string( 전송할 말 ), ChannelType(지정된 채널로 전송해야 되기 때문에)
        //2. 반환 : 없음
        //3. 내용 : 지정된 채널 내의 모든 유저에게 메시지 전송
        ///</summary>
        public void SendChat(string a, BackEnd.Tcp.ChannelType b)
        {
            this.SendChatInternal(a, b);
        }

        ///<summary>
        //1. 인자 : string(ToNickName), string(chatMsg)
        //2. 반환 : 없음
        //3. 내용 : (ToNickName)을 가진 유저에게 귓속말 전송
        ///</summary>
        public void SendWhisper(string a, string b)
        {
            this.SendWhisperInternal(a, b);
        }

        ///<summary>
        //1. 인자 : string(chatMsg)
        //2. 반환 : 없음
        //3. 내용 : 온라인 상에 접속된 모든 클라이언트로 메시지 전송
        ///</summary>
        public void SendGlobalChat(string a)
        {
            this.SendGlobalChatInternal(a);
        }

        private void SendLeaveChannel(BackEnd.Tcp.ChannelId a)
        {
            var chatSendPacket = new PacketBuffer();
            // Every request is written as message kind, then command, then payload. A whisper's
            // payload is target nickname first, then message.
            chatSendPacket.Write(MessageKind.Request);
            chatSendPacket.Write(ChatCommand.ReqLeaveChannel);
            chatSendPacket.Write(a);
            this.SendWrappedPacket(chatSendPacket);
        }

        private void SendChatInChannel(string a, BackEnd.Tcp.ChannelId b)
        {
            var chatSendPacket = new PacketBuffer();
            chatSendPacket.Write(MessageKind.Request);
            chatSendPacket.Write(ChatCommand.ReqChatInChannel);
            chatSendPacket.Write(b);
            chatSendPacket.Write(a);
            this.SendWrappedPacket(chatSendPacket);
        }

        private void SendChatInSession(string a, string b)
        {
            var chatSendPacket = new PacketBuffer();
            chatSendPacket.Write(MessageKind.Request);
            chatSendPacket.Write(ChatCommand.ReqChatInSession);
            chatSendPacket.Write(a);
            chatSendPacket.Write(b);
            this.SendWrappedPacket(chatSendPacket);
        }

        private void SendChatGlobal(string a)
        {
            var chatSendPacket = new PacketBuffer();
            chatSendPacket.Write(MessageKind.Request);
            chatSendPacket.Write(ChatCommand.ReqChatGlobal);
            chatSendPacket.Write(a);
            this.SendWrappedPacket(chatSendPacket);
        }

        /// <summary>
        /// The handler null check runs inside the queued action, so whichever handler is attached
        /// when it runs is the one called.
        /// </summary>
        private void RaiseChat(ChatEventArgs a)
        {
            this.QueueAction(() =>
            {
                if (this.ChatReceived != null)
                {
                    this.ChatReceived(a);
                }
            });
        }

        private void RaiseNotification(NotificationEventArgs a)
        {
            this.QueueAction(() =>
            {
                if (this.NotificationReceived != null)
                {
                    this.NotificationReceived(a);
                }
            });
        }

        private void RaiseWhisper(WhisperEventArgs a)
        {
            this.QueueAction(() =>
            {
                if (this.WhisperReceived != null)
                {
                    this.WhisperReceived(a);
                }
            });
        }

        private void RaiseGlobalChat(GlobalChatEventArgs a)
        {
            this.QueueAction(() =>
            {
                if (this.GlobalChatReceived != null)
                {
                    this.GlobalChatReceived(a);
                }
            });
        }

        private void RaiseRecentChatLogs(RecentChatLogsEventArgs a)
        {
            this.QueueAction(() =>
            {
                if (this.RecentChatLogsReceived != null)
                {
                    this.RecentChatLogsReceived(a);
                }
            });
        }

        /// <summary>
        /// Each channel holds a clone of the join args it was created from, so its type, address
        /// and ChannelInDate don't follow later joins.
        /// </summary>
        private class ChannelState
        {
            private readonly TcpClientJoinArgs joinArgs;

            public Dictionary<BackEnd.Tcp.SessionId, SessionInfo> Sessions() => this.sessions;
            internal void SetSessions(Dictionary<BackEnd.Tcp.SessionId, SessionInfo> a) => this.sessions = a;
            public ChannelState(TcpClientJoinArgs a)
            {
                this.joinArgs = a.Clone() as TcpClientJoinArgs;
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

            public List<SessionInfo> GetSessionList()
            {
                return new List<SessionInfo>(this.Sessions().Values);
            }

            /// <summary>
            /// The entry is removed whenever the id is found. True is returned only if its nickname
            /// also equals b. For example, id 7 stored as "A" with b = "B" is removed and returns
            /// false.
            /// </summary>
            public bool TryRemoveSession(BackEnd.Tcp.SessionId a, string b)
            {
                SessionInfo info;
                if (!this.Sessions().TryGetValue(a, out info))
                {
                    return false;
                }

                var equal = info.NickName.Equals(b);

                this.Sessions().Remove(a);

                return equal;
            }
        }

    }

}
