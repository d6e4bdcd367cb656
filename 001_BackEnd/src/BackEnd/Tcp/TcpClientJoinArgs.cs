using System;

namespace BackEnd.Tcp
{
	public class TcpClientJoinArgs : ICloneable
	{
		/// <summary>
		/// 채널 서버 IP
		/// </summary>
		public string ServerAddress { get; set; }

		/// <summary>
		/// 채널 서버 Port
		/// </summary>
		public ushort ServerPort { get; set; }

		/// <summary>
		/// 채널 타입
		/// </summary>
		public ChannelType ChannelType { get; set; }

		/// <summary>
		/// 채널 아이디
		/// </summary>
		public string ChannelUUID { get; set; }

		/// <summary>
		/// 채널 인데이트
		/// </summary>
		public string ChannelInDate { get; set; }

		/// <summary>
		/// 채널 그룹 이름
		/// </summary>
		public string GroupName { get; set; }

		/// <summary>
		/// 채널 연결 시 필요한 인증 정보
		/// </summary>
		public AuthClientInfo AuthInfo;

		/// <summary>
		/// 재접속을 한 클라이언트인지에 대한 여부
		/// </summary>
		public bool IsReconnect;

		internal ServiceKinds.ChannelType2 connectionKind;

		internal ushort primaryPort;

		internal ushort secondaryPort;

		/// <summary>
		/// ServerAddress and AuthInfo must be non-null here or the copy throws; ChannelUUID is
		/// carried over.
		/// </summary>
		public object Clone()
		{
			TcpClientJoinArgs clone = new TcpClientJoinArgs
			{
				ServerAddress = string.Copy(ServerAddress),
				ServerPort = ServerPort,
				ChannelType = ChannelType,
				ChannelUUID = ChannelUUID,
				GroupName = GroupName,
				ChannelInDate = ChannelInDate,
				AuthInfo = AuthInfo.Clone() as AuthClientInfo,
				connectionKind = connectionKind,
				IsReconnect = IsReconnect
			};

			// The two internal port values are recomputed from the connection kind rather than
			// copied, so a chat clone and a non-chat clone get different limit pairs.
			if (clone.connectionKind == ServiceKinds.ChannelType2.Chat)
			{
				clone.primaryPort = TcpLimits.Limits.ProtocolMajorVersion;
				clone.secondaryPort = TcpLimits.Limits.ProtocolMinorVersion;
			}
			else
			{
				clone.primaryPort = TcpLimits.Limits.MaxSendRetries;
				clone.secondaryPort = TcpLimits.Limits.Reserved;
			}

			return clone;
		}

		/// <summary>
		/// A fresh instance has no connection kind and uses the same limit pair as a chat clone.
		/// </summary>
		public TcpClientJoinArgs()
		{
			AuthInfo = new AuthClientInfo();
			IsReconnect = false;

			connectionKind = ServiceKinds.ChannelType2.None;
			primaryPort = TcpLimits.Limits.ProtocolMajorVersion;
			secondaryPort = TcpLimits.Limits.ProtocolMinorVersion;
		}
	}
}
