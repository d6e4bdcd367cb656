using System.Text;
using System.Collections.Generic;

namespace BackEnd.Tcp
{
	/// <summary>
	/// Defaults to the GalriRex type with an empty message until the sender fills it in.
	/// </summary>
	public class SystemNotificationEventArgs
	{
		/// <summary>
		/// <see cref="SystemNotificationType"/>
		/// </summary>
		public SystemNotificationType Type;

		public string Message;

		public SystemNotificationEventArgs()
		{
			Type = SystemNotificationType.GalriRex;
			Message = string.Empty;
		}
	}

	public class MatchMakingInteractionEventArgs
	{
		/// <summary>
		/// 에러코드
		/// </summary>
		public ErrorCode ErrInfo;

		/// <summary>
		/// 에러/성공 이유
		/// </summary>
		public string Reason;

		public override string ToString()
		{
			return $"ErrInfo : {ErrInfo}, Reason : {Reason}";
		}

		/// <summary>
		/// Starts as a success result with an empty reason so subclasses only set fields that
		/// apply.
		/// </summary>
		public MatchMakingInteractionEventArgs()
		{
			ErrInfo = ErrorCode.Success;
			Reason = string.Empty;
		}
	}

	public class MatchMakingGamerInfoListInRoomEventArgs : MatchMakingInteractionEventArgs
	{
		/// <summary>
		/// 방에 있는 다른 유저 정보 리스트
		/// </summary>
		public List<MatchMakingUserInfo> UserInfos;

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine($"ErrInfo : {ErrInfo}, Reason : {Reason}, UserInfos : ");

			// Throws if UserInfos is still null, which the constructor leaves it as; callers must
			// assign a list before logging.
			foreach (MatchMakingUserInfo userInfo in UserInfos)
			{
				stringBuilder.AppendLine(userInfo.ToString());
			}
			return stringBuilder.ToString();
		}

		public MatchMakingGamerInfoListInRoomEventArgs()
		{
			UserInfos = null;
		}
	}

	public class MatchMakingGamerInfoInRoomEventArgs : MatchMakingInteractionEventArgs
	{
		/// <summary>
		/// 방에 있는 유저 정보 1
		/// </summary>
		public MatchMakingUserInfo UserInfo;

		public override string ToString()
		{
			return $"ErrInfo : {ErrInfo}, Reason : {Reason}, UserInfo : ({UserInfo})";
		}

		public MatchMakingGamerInfoInRoomEventArgs()
		{
			UserInfo = null;
		}
	}

	public class MatchMakingInvitedRoomEventArgs : MatchMakingInteractionEventArgs
	{
		/// <summary>
		/// 초대를 보낸 방의 고유 식별 암호
		/// </summary>
		public SessionId RoomId;

		/// <summary>
		/// 초대를 보낸 방의 접속 키
		/// </summary>
		public string RoomToken;

		/// <summary>
		/// 초대한 유저의 유저 정보
		/// </summary>
		public MatchMakingUserInfo InviteUserInfo;

		public override string ToString()
		{
			return $"ErrInfo : {ErrInfo}, Reason : {Reason}, RoomId : {RoomId}, RoomToken : {RoomToken}, InviteUserInfo : ({InviteUserInfo})";
		}

		/// <summary>
		/// An invitation starts with no room, no token and no inviter until populated.
		/// </summary>
		public MatchMakingInvitedRoomEventArgs()
		{
			RoomId = SessionId.None;
			RoomToken = string.Empty;
			InviteUserInfo = null;
		}
	}

	public class MatchMakingResponseEventArgs : MatchMakingInteractionEventArgs
	{
		/// <summary>
		/// 매칭 카드 indate
		/// </summary>
		public string MatchCardIndate;

		/// <summary>
		/// 매칭이 잡힌 방 정보
		/// </summary>
		public MatchInGameRoomInfo RoomInfo;

		public override string ToString()
		{
			return $"ErrInfo : {ErrInfo}, Reason : {Reason}, MatchCardIndate : {MatchCardIndate}, RoomInfo : ({RoomInfo})";
		}

		public MatchMakingResponseEventArgs()
		{
			MatchCardIndate = string.Empty;
			RoomInfo = null;
		}
	}

	public class MatchInGameSessionListEventArgs : MatchMakingInteractionEventArgs
	{
		/// <summary>
		/// 방 정보
		/// </summary>
		public MatchInGameRoomInfo RoomInfo;

		/// <summary>
		/// 방에 있는 유저들의 인 게임 내 정보
		/// </summary>
		public List<MatchUserGameRecord> GameRecords;

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine($"ErrInfo : {ErrInfo}, Reason : {Reason}, RoomInfo : ({RoomInfo}), GameRecords : ");

			// GameRecords starts null from the constructor, so this loop throws unless a list was
			// assigned.
			foreach (MatchUserGameRecord gameRecord in GameRecords)
			{
				stringBuilder.AppendLine(gameRecord.ToString());
			}
			return stringBuilder.ToString();
		}

		public MatchInGameSessionListEventArgs()
		{
			RoomInfo = null;
			GameRecords = null;
		}
	}

	public class MatchInGameSessionEventArgs : MatchMakingInteractionEventArgs
	{
		/// <summary>
		/// 방에 있는 유저의 인 게임 내 정보
		/// </summary>
		public MatchUserGameRecord GameRecord;

		public override string ToString()
		{
			return $"ErrInfo : {ErrInfo}, Reason : {Reason}, GameRecord : ({GameRecord})";
		}

		public MatchInGameSessionEventArgs()
		{
			GameRecord = null;
		}
	}

	public class MatchInGameChangeSuperGamerEventArgs : MatchMakingInteractionEventArgs
	{
		/// <summary>
		/// 기존의 슈퍼 게이머 정보
		/// </summary>
		public MatchUserGameRecord OldSuperUserRecord;

		/// <summary>
		/// 새로운 슈퍼 게이머의 정보
		/// </summary>
		public MatchUserGameRecord NewSuperUserRecord;

		public override string ToString()
		{
			return $"ErrInfo : {ErrInfo}, Reason : {Reason}, OldSuperUserRecord : ({OldSuperUserRecord}), NewSuperUserRecord : ({NewSuperUserRecord})";
		}

		public MatchInGameChangeSuperGamerEventArgs()
		{
			OldSuperUserRecord = null;
			NewSuperUserRecord = null;
		}
	}

	public class MatchResultEventArgs : MatchMakingInteractionEventArgs
	{
		public override string ToString()
		{
			return $"ErrInfo : {ErrInfo}, Reason : {Reason}";
		}
	}

	public class MatchRelayEventArgs : MatchMakingInteractionEventArgs
	{
		public SessionInfo From;

		public byte[] BinaryUserData;

		public override string ToString()
		{
			// Throws when BinaryUserData is still null; otherwise the bytes are decoded with the
			// platform default encoding, so non-text payloads print as garbage.
			return $"ErrInfo : {ErrInfo}, Reason : {Reason}, From : ({From}), BinaryUserData : {Encoding.Default.GetString(BinaryUserData)}";
		}

		public MatchRelayEventArgs()
		{
			From = SessionInfo.None;
			BinaryUserData = null;
		}
	}

	public class MatchChatEventArgs : MatchMakingInteractionEventArgs
	{
		public SessionInfo From;

		public MatchChatModeType ChatModeType;

		public string Message;

		/// <summary>
		/// Chat starts addressed to all players with no sender session.
		/// </summary>
		public MatchChatEventArgs()
		{
			From = SessionInfo.None;
			ChatModeType = MatchChatModeType.All;
			Message = string.Empty;
		}
	}
}
