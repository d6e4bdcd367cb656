/*
 * Defines the data carriers passed between the TCP client layer and game code: event argument
 * objects for notifications, whispers, global chat and recent chat logs; match-making, in-game
 * room and game-record data; chat channel descriptions; authentication and reconnect payloads; and
 * session identities. A separate internal Limits class in TcpLimits holds protocol version
 * numbers, buffer sizes, timeouts and retry counts as static read-only values. Many types set
 * strings to empty and identifiers to their None values in their constructors, so readers seldom
 * meet null. Other types have no constructor and keep C# default field values. AuthClientInfo and
 * RarsInfo implement ICloneable by copying each field into a fresh instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

namespace BackEnd.Tcp
{
    #region public class

    public class NotificationEventArgs
    {
        public string Subject;      // 제목
        public string Message;      // 내용

        /// <summary>
        /// Both fields start as empty strings, so a new instance can be formatted or compared
        /// without null checks.
        /// </summary>
        public NotificationEventArgs()
        {
            Subject = string.Empty;
            Message = string.Empty;
        }
    }

    public class WhisperEventArgs
    {
        public ErrorInfo ErrInfo;              // 에러 정보
        public SessionInfo From;                // 발신자
        public SessionInfo To;                  // 수신자
        public string Message;                  // 메시지 -(되도록 긴 메시지는 지양하도록 하자. 채팅 서버를 사용하자.)

        /// <summary>
        /// A fresh instance reports success, and both ends are SessionInfo.None. A handler reading
        /// an unfilled instance therefore sees placeholder sessions rather than null.
        /// </summary>
        public WhisperEventArgs()
        {
            ErrInfo = ErrorInfo.Success;
            From = SessionInfo.None;
            To = SessionInfo.None;
            Message = string.Empty;
        }
    }

    public class GlobalChatEventArgs
    {
        public ErrorInfo ErrInfo;      // 에러 정보

        public SessionInfo From;       // 발신자

        public string Message;

        /// <summary>
        /// Starts as success from SessionInfo.None with an empty message, the same defaults as the
        /// whisper arguments but with no receiver field.
        /// </summary>
        public GlobalChatEventArgs()
        {
            ErrInfo = ErrorInfo.Success;
            From = SessionInfo.None;
            Message = string.Empty;
        }
    }

    public class RecentChatLogsEventArgs
    {
        public ErrorInfo ErrInfo;       // 에러 정보
        public string Reason;           // 상세 정보
        public ChannelType channelType; // 조회 하고자 할 Channel의 type
        public List<RecentChatLogsInfo> LogInfos; // 조회결과 채팅 로그 List

        /// <summary>
        /// LogInfos is created empty here, so callers can iterate or add to it without a null check
        /// even when a query returns no logs.
        /// </summary>
        public RecentChatLogsEventArgs()
        {
            ErrInfo = ErrorInfo.Success;
            Reason = string.Empty;
            channelType = ChannelType.None;
            LogInfos = new List<RecentChatLogsInfo>();
        }
    }
    #endregion
}

namespace TcpLimits
{
    #region class

    internal class Limits
    {
        /// <summary>
        /// These are static readonly fields rather than const, so their values are read at run time
        /// from this class.
        /// </summary>
        public static readonly UInt16 ProtocolMajorVersion = 6;
        public static readonly UInt16 ProtocolMinorVersion = 0;

        public static readonly UInt16 MaxSendRetries = 6;
        public static readonly UInt16 Reserved = 0;

        /// <summary>
        /// Both sizes are 1024 * 16 = 16384 bytes.
        /// </summary>
        public static readonly int DefaultBufferSize = 1024 * 16;                              // RecvBuffSize
        public static readonly int MaxBufferSize = 1024 * 16;                              // SendBuffSize

        public static readonly long ConnectTimeoutMs = 3000;

        /// <summary>
        /// 1000 * 95 gives 95000 ms, a 95-second window for a ping response.
        /// </summary>
        public static readonly long HeartbeatTimeoutMs = 1000 * 95;                 // 핑 응답 체크 시간 - Ping Response 지연시간
        public static readonly int MaxConnectionRetries = 2;

        /// <summary>
        /// Uses a decimal multiplier: 1000 * 175 = 175000 bytes, unlike the 1024-based buffer
        /// sizes.
        /// </summary>
        public static readonly int MaxMessageSize = 1000 * 175;

        public static readonly int MinWorkerCount = 1;

        /// <summary>
        /// Static initializers run in textual order, so this must stay below DefaultBufferSize; if
        /// moved above it, it would read 0. Here it is 16384 * 2 = 32768.
        /// </summary>
        public static readonly Int32 ReceiveBufferSize = DefaultBufferSize * 2;   // RecvBuff ReservedSize

        public static readonly int ThreadCount = 4;

        public static readonly int SmallPacketSize = 256;                       // 패킷이 256 바이트 이하일 경우는 Android ReadQueue 버퍼 재사용

        public static readonly int MediumPacketSize = 512;

        public static readonly int PacketHeaderSize = 512;

        public static readonly Int32 LargePacketSize = 1024;

        public static readonly int MaxPacketSize = 1024 * 10;                   // IOCP의 Buffer Size
        /// <summary>
        /// MaxPacketSize is 10240, so this is 30720, and it follows the same ordering rule as
        /// ReceiveBufferSize.
        /// </summary>
        public static readonly int MaxBatchSize = MaxPacketSize * 3;      // GlobalBufferSize

        public static readonly long PingIntervalMs = 1000;                        // 서버에서 받은 HP Ping 기준 시간
    }
    #endregion
}

namespace BackEnd.Tcp
{
    #region public class
    public class MatchMakingUserInfo
    {
        public SessionId m_sessionId;                    // 세션 ID
        public string m_nickName;                        // 닉네임

        public override string ToString()
        {
            return string.Format("NickName: {0}, SessionId: {1}", m_nickName, m_sessionId);
        }

        public MatchMakingUserInfo()
        {
            m_sessionId = SessionId.None;
            m_nickName = string.Empty;
        }
    }

    /// <summary>
    /// There is no constructor, so m_address starts null and m_port starts at 0 until assigned.
    /// </summary>
    public class TcpEndPoint
    {
        public string m_address;
        public UInt16 m_port;

        public override string ToString()
        {
            return string.Format("Address: {0}, Port: {1}", m_address, m_port);
        }
    }


    public class MatchInGameRoomInfo
    {
        public TcpEndPoint m_inGameServerEndPoint;
        public string m_inGameRoomToken;
        public bool m_enableSandbox;

        /// <summary>
        /// Reads the endpoint's fields directly, so calling this while m_inGameServerEndPoint is
        /// null throws NullReferenceException.
        /// </summary>
        public override string ToString()
        {
            return string.Format("EndPoint: ({0}), Port: {1}, RoomToken: {2}, EnableSandbox: {3}", m_inGameServerEndPoint.m_address, m_inGameServerEndPoint.m_port, m_inGameRoomToken, m_enableSandbox);
        }
    }

    /// <summary>
    /// There is no constructor, so counters start at 0 and m_nickname starts null until filled.
    /// </summary>
    public class MatchUserGameRecord
    {
        public SessionId m_sessionId;           // 세션 ID
        public string m_nickname;               // 유저 이름
        public bool m_isSuperGamer;             // 슈퍼게이머 여부
        public byte m_teamNumber;               // 팀 번호
        public int m_numberOfMatches;           // 전체 게임 수
        public int m_numberOfWin;               // 승리 수
        public int m_numberOfDraw;              // 무승부 수
        public int m_numberOfDefeats;           // 패배 수
        public int m_numberOfChampionship;      // 우승 수
        public int m_points;                    // 챔피언십에서 사용하는 승점
        public int m_mmr;                       // MMR


        public override string ToString()
        {
            return string.Format("SessionId: {0}, NickName: {1}, IsSuperGamer: {2}, TeamNumber: {3}, NumberOfMatches: {4}, NumberOfWin: {5}, NumberOfDraw: {6}, NumberOfDefeats: {7}, NumberOfChampionship: {8}, Points: {9}, MMR: {10}", m_sessionId, m_nickname, m_isSuperGamer, m_teamNumber, m_numberOfMatches, m_numberOfWin, m_numberOfDraw, m_numberOfDefeats, m_numberOfChampionship, m_points, m_mmr);
        }
    }

    /// <summary>
    /// The lists have no initializer and stay null until assigned. Code building a result must
    /// create each list before adding session ids.
    /// </summary>
    public class MatchGameResult
    {
        public List<SessionId> m_winners;    // 승자들의 sessionId 배열
        public List<SessionId> m_losers;     // 패자들의 sessionId 배열
        public List<SessionId> m_draws;      // 무승부의 sessionId 배열
    }

    public class ChatChannelInfo
    {
        public ChannelType m_channelType;     // 채팅채널 타입
        public string m_uuid;                 // 채널의 고유값 ID
        public string m_alias;                // 채널의 별명
        public string m_registrationDate;     // 채널의 등록 일자
        public string m_serverHostName;       // 채널이 위치한 서버 host name
        public Int32 m_serverPort;            // 채널이 위치한 서버 port
        public Int32 m_joinedUserCount;       // 채널에 접속한 유저수
        public Int32 m_maxUserCount;          // 채널의 유저수 제한

        /// <summary>
        /// The port starts at -1, outside the valid TCP port range, until a real value is filled
        /// in. The user limit defaults to 100 while the joined count starts at 0.
        /// </summary>
        public ChatChannelInfo()
        {
            m_channelType = ChannelType.None;
            m_uuid = string.Empty;
            m_alias = string.Empty;
            m_registrationDate = string.Empty;
            m_serverHostName = string.Empty;
            m_serverPort = -1;
            m_joinedUserCount = 0;
            m_maxUserCount = 100;
        }
    }

    public class AuthClientInfo : ICloneable
    {
        /// <summary>
        /// ClientAppId
        /// </summary>
        public string ClientAppId;

        /// <summary>
        /// AccessToken
        /// </summary>
        public string AccessToken;

        /// <summary>
        /// OsVersion
        /// </summary>
        public string OsVersion;

        /// <summary>
        /// Device
        /// </summary>
        public string Device;

        /// <summary>
        /// Date
        /// </summary>
        public string ClientDate;

        /// <summary>
        /// 서명값
        /// </summary>
        public string Signature;

        /// <summary>
        /// SDKVersion
        /// </summary>
        public string SDKVersion;

        public AuthClientInfo()
        {
            ClientAppId = string.Empty;
            AccessToken = string.Empty;
            OsVersion = string.Empty;
            Device = string.Empty;
            ClientDate = string.Empty;
            Signature = string.Empty;
            SDKVersion = string.Empty;
        }

        /// <summary>
        /// 카피
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Each string field is copied by reference, which is harmless because strings are
            // immutable. A field added to this class must also be copied here, or clones will
            // carry its empty default.
            AuthClientInfo cvt = new AuthClientInfo();

            cvt.ClientAppId = ClientAppId;
            cvt.AccessToken = AccessToken;
            cvt.OsVersion = OsVersion;
            cvt.Device = Device;
            cvt.ClientDate = ClientDate;
            cvt.Signature = Signature;
            cvt.SDKVersion = SDKVersion;

            return cvt;
        }
    }

    public class RarsInfo : ICloneable
    {
        public bool IsReconnect;            // 재접속 여부
        public SessionId OldSessionId;      // 기존 세션 ID

        public RarsInfo()
        {
            IsReconnect = false;
            OldSessionId = SessionId.None;
        }

        public object Clone()
        {
            // A field added to RarsInfo must also be copied here, or clones will carry its
            // constructor default.
            RarsInfo cvt = new RarsInfo();

            cvt.IsReconnect = IsReconnect;
            cvt.OldSessionId = OldSessionId;

            return cvt;
        }
    }

    public class RecentChatLogsInfo
    {
        /// <summary>
        /// NickName can only be set by the constructors, while Message can also be changed later
        /// within the assembly.
        /// </summary>
        public string NickName { get; private set; } // 닉네임
        public string Message { get; internal set; } // 채팅 메시지

        internal RecentChatLogsInfo()
        {
            NickName = string.Empty;
            Message = string.Empty;
        }

        internal RecentChatLogsInfo(string _nickname, string _message)
        {
            // The empty assignments are immediately overwritten, so a null argument leaves a null
            // property. ToString then prints it as empty, since string.Format treats null as
            // empty.
            NickName = string.Empty;
            Message = string.Empty;

            NickName = _nickname;
            Message = _message;
        }

        public override string ToString()
        {
            return string.Format("NickName: {0}, Message: {1}", NickName, Message);
        }
    }

    public class SessionInfo
    {
        /// <summary>
        /// None and Local share SessionId.None and an empty nickname and differ only in IsRemote.
        /// Because Equals ignores IsRemote, None.Equals(Local) returns true.
        /// </summary>
        public static readonly SessionInfo None = new SessionInfo(SessionId.None, string.Empty, true);
        public static readonly SessionInfo Local = new SessionInfo(SessionId.None, string.Empty, false);

        public SessionId SessionId { get; private set; }        // 세션 ID
        public string NickName { get; private set; }            // 닉네임
        public bool IsRemote { get; private set; }              // Remote 사용자

        /// <summary>
        /// isRemote defaults to true, so only callers that pass false create a local session.
        /// </summary>
        internal SessionInfo(SessionId sessionId, string nickName, bool isRemote = true)
        {
            this.SessionId = sessionId;
            this.NickName = nickName;
            this.IsRemote = isRemote;
        }

        public override string ToString()
        {
            return string.Format("NickName: {0}, IsRemote: {1}", NickName, IsRemote);
        }

        /// <summary>
        /// Throws ArgumentException for a null argument instead of returning false. Nicknames are
        /// compared with culture-sensitive string.CompareTo. If this instance's NickName is null,
        /// the call throws NullReferenceException.
        /// </summary>
        public bool Equals(SessionInfo rhs)
        {
            if (rhs == null)
            {
                throw new System.ArgumentException("Arugument is null");
            }

            return (SessionId == rhs.SessionId) && (NickName.CompareTo(rhs.NickName) == 0);
        }

        /// <summary>
        /// The hash depends only on SessionId, so any two instances that Equals treats as equal
        /// hash alike. Instances with the same id but different nicknames share a hash yet compare
        /// unequal.
        /// </summary>
        public override int GetHashCode()
        {
            return -1268064950 + SessionId.GetHashCode();
        }
    }
    #endregion
}
