using System;
using System.Linq;
using System.Collections.Generic;
using BackEnd.Tcp;
using LitJson;
using BackEnd.Utils;
using Api;
using Authentication;
using ChatClient2;
using HttpMethods;
using LocalStorage;
using RequestBuilders;
using RequestSigning;
using RequestUtilities;
using System.Net.Http;
using System.Threading.Tasks;

namespace BackEnd.RealTime
{
	/// <summary>
	/// This class handles all logic related to the Chat server.
	/// </summary>
	public class GameChat : Singleton<GameChat>
	{
		readonly static string blockedUserFileKey = "BlockedUserList";
		readonly static string chatFilteringFileKey = "FilteringData";
		static string filterDataVerFileKey = "FilteringVer";

		internal Dictionary<string, ChatChannelClient>	chatClientDic = new Dictionary<string, ChatChannelClient>();
		string											PublicChatServerAddress = string.Empty;
		string											GuildChatServerAddress = string.Empty;
		string											filterDataVersion;
		internal bool									filterUse;
		string											RepeatedChatBlockMessage = "도배 방지를 위해 일정 시간 동안 채팅 입력이 금지됩니다.";
		string 											TimeoutMessage = "장시간 채팅 미입력으로 접속이 종료 되었습니다.";
		List<string> 									blockList = new List<string>();
		AuthClientInfo 									authInfo;

		public SessionListInChannelHandler				OnSessionListInChannel;
		public SessionListInChannelHandler				OnSessionListInGuildChannel;
		public JoinChannelEventHandler					OnJoinChannel;
		public JoinChannelEventHandler					OnJoinGuildChannel;
		public LeaveChannelEventHandler					OnLeaveChannel;
		public LeaveChannelEventHandler					OnLeaveGuildChannel;
		public SessionOnlineEventHandler				OnSessionOnlineChannel;
		public SessionOnlineEventHandler				OnSessionOnlineGuildChannel;
		public SessionOfflineEventHandler				OnSessionOfflineChannel;
		public SessionOfflineEventHandler				OnSessionOfflineGuildChannel;
		public ChatEventHandler							OnChat;
		public ChatEventHandler							OnGuildChat;
		public NotificationEventHandler					OnNotification;
		public WhisperEventHandler						OnWhisper;
		public GlobalChatEventHandler					OnGlobalChat;
		public RecentChatLogsEventHandler				OnRecentChatLogs;
		public SystemNotificationEventHandler			OnSystemNotificationFromPublicChannel;
		public SystemNotificationEventHandler			OnSystemNotificationFromGuildChannel;
		public ExceptionEventHandler					OnException;

		public delegate void BlockCallback(bool IsSuccess);

		// The chat service's HTTP calls, sent signed with the session like every other service's.
		private static Task<BackendReturnObject> Send(ApiRequests.ApiRequest api, params object[] args)
		{
			return Task.Run(() => Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestFactory.CreateAuthorizedRequest(api, args), true));
		}

		internal string GetChannelAddress(ChannelType type)
		{
			if (type == ChannelType.Guild)
				return GuildChatServerAddress;
			else
				return PublicChatServerAddress;
		}

		private void SetChannelAddress(ChannelType type, string address)
		{
			if (type == ChannelType.Guild)
				GuildChatServerAddress = address;
			else
				PublicChatServerAddress = address;
		}
		
		

		/// <summary>
		/// It is the constructor for the GameChat class.
		/// </summary>
		public GameChat()
		{
			// Read the filter data version.
			filterDataVersion = Singleton<LocalDataStore>.GetInstance.GetValue(filterDataVerFileKey);

			// The saved block list is loaded once here and copied into the shared in-memory list
			// that the message handlers check.
			if (!string.IsNullOrEmpty(Singleton<LocalDataStore>.GetInstance.GetValue(blockedUserFileKey)))
			{
				blockList = Singleton<LocalDataStore>.GetInstance.GetValue(blockedUserFileKey).Split(',').ToList();	
			}

			if (blockList.Count > 0)
			{
				foreach (var data in blockList)
					GlobalBlockedUserList.AddUser(data);
			}

			// The client info is captured once; only the app id is refreshed later through
			// ChangeChatAuthInfo.
			authInfo = new AuthClientInfo
            {
                ClientAppId	= Backend.AppConfig.Config.clientAppID,
                OsVersion	= Backend.AppConfig.OsVersion,
                Device		= Backend.AppConfig.DeviceModel,
                SDKVersion	= Backend.AppConfig.SdkVersion,
            };
		}
		
		/// <summary>
		/// This is the function that is called when the Chat server's app_version is updated.
		/// </summary>
		public void ChangeChatAuthInfo()
		{
			if (authInfo != null)
			{
				authInfo.ClientAppId = Backend.AppConfig.Config.clientAppID;
			}
		}

		private void SetClientEventHandler(ref ChatChannelClient client)
		{
			client.SessionListInChannel			+= OnSessionListInChannelHandler;
			client.JoinChannel					+= OnJoinChannelHandler;
			client.LeaveChannel					+= OnLeaveChannelHandler;
			client.ChatReceived						+= OnChatHandler;
			client.WhisperReceived						+= OnWhisperHandler;
			client.NotificationReceived					+= OnNotificationHandler;
			client.GlobalChatReceived						+= OnGlobalChatHandler;
			client.RecentChatLogsReceived					+= OnRecentChatLogsHandler;
			// System notifications are consumed here and not forwarded, so
			// OnSystemNotificationFromPublicChannel and OnSystemNotificationFromGuildChannel are
			// never raised by this class.
			client.SystemNotification				+= (args) => { };
			client.ExceptionRaised						+= OnExceptionHandler;
		}

		/// <summary>
		/// Returns false only for a successful chat from a blocked nickname, which drops the
		/// message before any game event. Error results always pass through, with the banned chat
		/// reason replaced by the configurable message.
		/// </summary>
		private bool MessageProcessBeforeCallback(ref ChatEventArgs args)
		{
			if ( args.ErrInfo == ErrorInfo.Success )
			{
				if (GlobalBlockedUserList.IsExists(args.From.NickName))
				{
					// If "blockedUserList" is not empty, block chat letters.
					// return true simply receives chat messages by default.
					return false;
				}
				
				// Filtering runs after the block check, so a message from a blocked user is never
				// filtered.
				args.Message = ProcessFilteringMessage(args.Message);
			}
			else
			{
				if (args.ErrInfo.Detail == ErrorCode.BannedChat)
				{
					args.ErrInfo.Reason = RepeatedChatBlockMessage;
				}
			}
				
			return true;
		}


		/// <summary>
		/// It sets the message displayed when a chat penalty occurs from galriRex server to the message set by 'SetRepeatedChatBlockMessage'.
		/// </summary>
		/// <param name="message">The value of the RepeatedChat exception message.</param>
		public void SetRepeatedChatBlockMessage(string message)
		{
			// The message is copied when it is set, so later handlers always use this stored text.
			RepeatedChatBlockMessage = string.Copy(message);
		}

		/// <summary>
		/// It sets the message displayed when the connection is terminated due to inactivity to the message set by 'SetTimeoutMessage'.
		/// </summary>
		/// <param name="message">A value of chat timeout exception message</param>
		public void SetTimeoutMessage(string message)
		{
			TimeoutMessage = string.Copy(message);
		}

		private string ProcessFilteringMessage(string message)
		{
			if (filterUse)
				message = GlobalChatFilter.Filtering(message);
			
			return message;
		}

		/// <summary>
		/// Returns whether the input message is filtered.
		/// </summary>
		/// <param name="message">A value of message to check</param>
		public bool IsFilteredString(string message)
		{
			if (filterUse)
			{
				// A message counts as filtered when filtering changes it at all. For example, if a
				// banned word is replaced by the replacement character, the result differs and
				// this returns true.
				if(!message.Equals(GlobalChatFilter.Filtering(message)))
					return true;
			}
			return false;
		}

		/// <summary>
		/// It's a function that checks the list of group channels.
		/// </summary>
		/// <returns>./This data includes the list of the guild's name and the current number of users.</returns>
		/// <param name="groupName">Guild Name</param>
		public BackendReturnObject GetGroupChannelList(string groupName)
		{
			// Blocks the caller until the HTTP request completes. The callback overload awaits on
			// a pool thread and hands the result to the frame loop.
			return GetGroupChannelListAsync(groupName).Result;
		}

		private Task<BackendReturnObject> GetGroupChannelListAsync(string groupName)
		{
			return Send(EndpointRegistry.ChatGroupChannelList, groupName);
		}

		/// <summary>
		/// It's a function that checks the list of group channels.
		/// </summary>
		/// <param name="groupName">Guild Name</param>
		public async void GetGroupChannelList(string groupName, Backend.BackendCallback callback)
		{
			var bro = await GetGroupChannelListAsync(groupName).ConfigureAwait(false);
			Backend.GetCallbackDispatcher().Dispatch(() => callback(bro));
		}

		/// <summary>
		/// It's a function that checks the status of the GameChat Server.
		/// </summary>
		/// <returns>./This data includes the number of rooms and the number of users.</returns>
		public BackendReturnObject GetChatStatus()
		{
			return GetChatStatusAsync().Result;
		}

		private Task<BackendReturnObject> GetChatStatusAsync()
		{
			return Send(EndpointRegistry.ChatStatus);
		}

		/// <summary>
		/// It's a function that checks the status of the GameChat Server.
		/// </summary>
		public async void GetChatStatus(Backend.BackendCallback callback)
		{
			var bro = await GetChatStatusAsync().ConfigureAwait(false);
			Backend.GetCallbackDispatcher().Dispatch(() => callback(bro));
		}

		/// <summary>
		/// Filter Activation Function
		/// </summary>
		/// <param name="use">true: Enable activation, false: Disable activation</param>
		public bool SetFilterUse(bool use)
		{
			// filterUse is set before any network work, so messages are filtered by whatever list
			// is loaded while the update runs.
			filterUse = use;
			
			if(!use)
				return false;

			// This blocks on the HTTP call, so the synchronous overload should not run where that
			// call needs the same thread to complete; the callback overload runs it through
			// Task.Run.
			BackendReturnObject bro = GetFilterDataVersionAsync().Result;

			if(bro.IsSuccess())
			{
				string version = bro.GetReturnValuetoJSON()["LastModified"].ToString();

				// The word list is downloaded again only when the server's LastModified value
				// differs from the stored one. Otherwise the list in memory, or the one saved
				// locally, is used. The version is stored once its list is downloaded.
				if(!filterDataVersion.Equals(version))
				{
					// When the version information is updated, rebuild the filterData.
					if (!GlobalChatFilter.IsEmpty)
						GlobalChatFilter.Clear();

					bro = GetFilterDataAsync().Result;

					// Create filterData and save it to a local file.
					if(bro.IsSuccess())
					{
						JsonData invalidWords = bro.GetReturnValuetoJSON()["invalidString"];

						for(int i = 0; i < invalidWords.Count; ++i)
						{
							GlobalChatFilter.AddChatFilter(invalidWords[i].ToString());
						}

						Singleton<LocalDataStore>.GetInstance.SetValue(chatFilteringFileKey, invalidWords.ToJson());

						filterDataVersion = version;
						// Save version information.
						Singleton<LocalDataStore>.GetInstance.SetValue(filterDataVerFileKey, version);
						Singleton<LocalDataStore>.GetInstance.Save();
					}
				}

				// When filterUse is turned on, but filterData does not exist, load the data from the local file (if one was saved).
				if (GlobalChatFilter.IsEmpty && !string.IsNullOrEmpty(Singleton<LocalDataStore>.GetInstance.GetValue(chatFilteringFileKey)))
				{
					JsonData invalidWords = JsonMapper.ToObject(Singleton<LocalDataStore>.GetInstance.GetValue(chatFilteringFileKey));

					for (int i = 0; i < invalidWords.Count; ++i)
					{
						GlobalChatFilter.AddChatFilter(invalidWords[i].ToString());
					}
				}
			}

			// Disabling returns false right away, so false means either disabled or a failed
			// version request. Filtering stays on even when the request fails.
			return use && bro.IsSuccess();
		}
		
		/// <summary>
		/// It is a function that activates the filter asynchronously.
		/// </summary>
		/// <param name="use">true: Enable activation, false: Disable activation</param>
		/// <param name="callback">successes: It returns a value indicating that whether the activation is successful</param>
		public async void SetFilterUse(bool use, Action<bool> callback)
		{
			var filter = await Task.Run(() => SetFilterUse(use));
			callback.Invoke(filter);
		}
		
		/// <summary>
		/// It is a function to change the filter code.
		/// </summary>
		/// <param name="replacementChar">Code to replace</param>
		public void SetFilterReplacementChar(char replacementChar)
		{
			GlobalChatFilter.SetChatFilterReplacementChar(replacementChar);
		}

		private Task<BackendReturnObject> GetFilterDataVersionAsync()
		{
			return Send(EndpointRegistry.ChatFilterDataVersion);
		}

		private Task<BackendReturnObject> GetFilterDataAsync()
		{
			return Send(EndpointRegistry.ChatFilterData);
		}

		/// <summary>
		/// It is a function to add an individual user to the block list.
		/// </summary>
		/// <param name="NickName">Nickname to be blocked</param>
		/// <param name="blockCallback">If the block fails, it returns False, and if the block succeeds, it returns True.</param>
		public void BlockUser(string NickName, BlockCallback blockCallback)
		{
			// An already blocked name reports success at once without a server lookup and without
			// adding a duplicate to the saved list.
			if (GlobalBlockedUserList.IsExists(NickName))
			{
				blockCallback.Invoke(true);
				return;
			}
			
			// A name is blocked only if the server finds a user with that nickname, so unknown
			// names are reported as a failure and never stored.
			Backend.Social.GetUserInfoByNickName(NickName, (callback) =>
			{
				if (callback.IsSuccess())
				{
					blockList.Add(NickName);
					// The list is saved as one comma-joined string, which the constructor splits
					// on commas, so a nickname that contains a comma would come back as two
					// entries.
					Singleton<LocalDataStore>.GetInstance.SetValue(blockedUserFileKey, string.Join(",", blockList.ToArray()));
					Singleton<LocalDataStore>.GetInstance.Save();

					GlobalBlockedUserList.AddUser(NickName);
					blockCallback.Invoke(true);
				}
				else
				{
					blockCallback.Invoke(false);
				}
			});
		}

		/// <summary>
		/// It is a function to remove an individual user from the block list.
		/// </summary>
		/// <param name="NickName">Nickname to be unblocked</param>
		public bool UnblockUser(string NickName)
		{
			// Local Disk blocklist 
			blockList.Remove(NickName);
			Singleton<LocalDataStore>.GetInstance.SetValue(blockedUserFileKey, string.Join(",", blockList.ToArray()));
			Singleton<LocalDataStore>.GetInstance.Save();
			
			// Global Memory blocklist 
			return GlobalBlockedUserList.RemoveUser(NickName);
		}

		/// <summary>
		/// Check if the user is currently blocked.
		/// </summary>
		/// <param name="NickName">Nickname of the user</param>
		public bool IsUserBlocked(string NickName)
		{
			return GlobalBlockedUserList.IsExists(NickName);
		}

		/// <summary>
		/// It is a function to check the status of the user in the block list.
		/// </summary>
		public JsonData GetBlockUserList()
		{
			return JsonMapper.ToObject(JsonMapper.ToJson(blockList));
		}

		/// <summary>
		/// A Function to report users who are committing a prohibited act
		/// </summary>
		/// <param name="SelectedNickname">Nickname of the user to report</param>
		/// <param name="Details">Hacking Details</param>
		public BackendReturnObject ReportUser(string SelectedNickname, string Details)
		{
			// Reports without a reason. An empty reason leaves the "reason" field out of the
			// request entirely.
			return ReportUserAsync(SelectedNickname, string.Empty, Details).Result;
		}

		/// <summary>
		/// Report users who are committing hacking and similar actions.
		/// </summary>
		/// <param name="SelectedNickname">Nickname of the user to report</param>
		/// <param name="Reason">Reason</param>
		/// <param name="Details">Details</param>
		public BackendReturnObject ReportUser(string SelectedNickname, string Reason, string Details)
		{
			return ReportUserAsync(SelectedNickname, Reason, Details).Result;
		}

		private Task<BackendReturnObject> ReportUserAsync(string SelectedNickname, string Reason, string Details)
		{
						Param param = new Param();
			param.Add("reportedUserNickname", SelectedNickname);
			param.Add("details", Details);

			if (!string.IsNullOrEmpty(Reason))
				param.Add("reason", Reason);

			return Task.Run(() => Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestFactory.CreateAuthorizedBodyRequest(EndpointRegistry.ChatReport, param.GetValue()), true));
		}

		/// <summary>
		/// Report users who are committing hacking and similar actions.
		/// </summary>
		/// <param name="SelectedNickname">Nickname of the user to report</param>
		/// <param name="Details">Hacking Details</param>
		public async void ReportUser(string SelectedNickname, string Details, Backend.BackendCallback callback)
		{
			var bro = await ReportUserAsync(SelectedNickname, string.Empty, Details).ConfigureAwait(false);
			Backend.GetCallbackDispatcher().Dispatch(() => callback(bro));
		}

		/// <summary>
		/// A Function to report users who are committing a prohibited act
		/// </summary>
		/// <param name="SelectedNickname">Nickname of the user to report</param>
		/// <param name="Reason">Reason</param>
		/// <param name="Details">Details</param>
		public async void ReportUser(string SelectedNickname, string Reason, string Details, Backend.BackendCallback callback)
		{
			var bro = await ReportUserAsync(SelectedNickname, Reason, Details).ConfigureAwait(false);
			Backend.GetCallbackDispatcher().Dispatch(() => callback(bro));
		}

		/// <summary>
		/// <para>
		/// You have to call this function frequently in your mainloop.
		/// 'BackEnd::GameChat::OnChat' event will be called when you receives chat send from chat server. <br></br>
		/// And 'BackEnd::GameChat::OnWhisper' event will be called when you receives whisper chat.<br></br>
		/// User should received chat messages on that call back functions.
		/// </para>
		/// <para>
		/// ※Each event comes in at once only for the number of messages called,<br></br>
		/// so it is recommended to handle all the loops you invoked during Poll.</para>
		/// </summary>
		/// <returns>Always 0.</returns>
		public int Poll()
		{
			// Receive events from each connected chat server.
			foreach(var pair in chatClientDic)
				pair.Value.ProcessUpdate();			

			return 0;
		}

		private void CheckChannelType(ChannelType type)
		{
			// Any value from 3 up is rejected as unknown, and Private is rejected separately, so
			// only Public and Guild reach the chat calls.
			if((byte)type >= 3)
				throw new ArgumentException("Invalid channel type.", "ChannelType type");
			
			if(type == ChannelType.Private)
				throw new NotSupportedException("Does not supported 'Private Channel' yet.");
		}

		/// <summary>
		/// Check connection status
		/// </summary>
		public bool IsChatConnect(ChannelType channelType)
		{
			ChatChannelClient client = null;
			if (!chatClientDic.TryGetValue(GetChannelAddress(channelType), out client))
				return false;
			else
				return client.IsConnected();
		}

		/// <summary>
		/// It belongs to the specified channel and connects to the chat server.
		/// </summary>
		/// <param name="type"><br>'Public' : ChannelType.Public</br>
		/// <br>'Guild' : ChannelType.Guild</br>
		/// <br>'Private' : ChannelType.Private</br>
		/// </param>
		/// <param name="serverAddress">The IP list of the chat server to join</param>
		/// <param name="serverPort">The port of the chat server to join</param>
		/// <param name="groupName">The group name of the guild</param>
		/// <param name="inDate">channel inDate</param>
		/// <param name="errorInfo">Error details if the function fails calling</param>
		/// <returns>Function call completion status</returns>
		public bool JoinChannel(ChannelType type, string serverAddress, ushort serverPort, string groupName, string inDate, out ErrorInfo errorInfo)
		{
			string serverTime = RequestHelper.GetUtcTimestamp();

			// The access token and signature are refreshed on every join because the shared
			// authInfo outlives any one token; the join args get a clone so later joins cannot
			// change a request that is already built.
			authInfo.AccessToken = TokenStore.accessToken;
			authInfo.ClientDate = serverTime;
			authInfo.Signature = RequestSigner.ComputeSortedSignature(RequestHelper.GetSessionKey(), HttpMethod2.STREAM, EndpointRegistry.GetChatUrl, serverTime);

			TcpClientJoinArgs args = new TcpClientJoinArgs
			{
				ServerAddress   = serverAddress,
				ServerPort      = serverPort,
				ChannelInDate   = inDate,
				GroupName       = groupName,
				AuthInfo        = authInfo.Clone() as AuthClientInfo,
				ChannelType     = type,
				connectionKind  = ServiceKinds.ChannelType2.Chat,
				IsReconnect     = false
			};

			// Clients are keyed by server address, so a public and a guild channel on the same
			// server share one ChatChannelClient and one set of event subscriptions.
			if(chatClientDic.ContainsKey(serverAddress))
			{
				if(chatClientDic[serverAddress].Connect(args, out errorInfo))
				{
					// The channel address is recorded only after a successful join, so
					// LeaveChannel, ChatToChannel and Whisper keep using the previous address if
					// this join fails.
					SetChannelAddress(args.ChannelType, serverAddress);
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				// The handlers are attached before the client is stored and joined, so events
				// raised during or right after the join reach this class.
				ChatChannelClient client = new ChatChannelClient();
				SetClientEventHandler(ref client);
				// The client stays in the dictionary even if the join below fails, so a later
				// JoinChannel to the same address reuses it rather than adding a duplicate key.
				chatClientDic.Add(serverAddress, client);

				if(chatClientDic[serverAddress].Connect(args, out errorInfo))
				{
					SetChannelAddress(args.ChannelType, serverAddress);
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Disconnect from the chat server.
		/// </summary>
		public void LeaveChannel(ChannelType type)
		{
			CheckChannelType(type);

			// A channel that was never joined has no client at its address, so the call returns
			// without doing anything.
			if(!chatClientDic.ContainsKey(GetChannelAddress(type)))
				return;

			chatClientDic[GetChannelAddress(type)].LeaveChannel2(type);
		}
		public void ResetConnect()
        {
			// An address is set only after a successful join, so an empty address means that
			// channel was never joined and there is no client to reset.
			if(!string.IsNullOrEmpty(PublicChatServerAddress))
				chatClientDic[PublicChatServerAddress].LeaveAllChannels(ChannelType.Public);

			if(!string.IsNullOrEmpty(GuildChatServerAddress))
			{
				// if PublicChatServerAddress and GuildChatServerAddress are the same chat server then handle OnLeaveGuildChannel event
				if(!PublicChatServerAddress.Equals(GuildChatServerAddress))
					chatClientDic[GuildChatServerAddress].LeaveAllChannels(ChannelType.Guild);
				else
                    OnLeaveGuildChannel?.Invoke(new LeaveChannelEventArgs
                    {
                        ErrInfo = ErrorInfo.From(ErrorCode.Success, ErrorCode.ResetChannel),
                        Channel = ChannelType.Guild,
                        Session = !chatClientDic[GuildChatServerAddress].LocalSessionInfo().Equals(SessionInfo.None)
									? chatClientDic[GuildChatServerAddress].LocalSessionInfo() : SessionInfo.Local,
					});
			}
		}

        /// <summary>
        /// <para>
        /// If the 'chat.type' parameter is 0, a chat message is sent to the public chat channel.
        /// Also 1, a chat message is sent to the game guild chat channel.<br></br>
        /// And a call returns 'OnChat' of 'BackEnd::GameChat'.</para>
        /// </summary>
        /// <param name="type"><br>'Public' : ChannelType.Public</br>
        /// <br>'Guild' : ChannelType.Guild</br>
        /// <br>'Private' : ChannelType.Private</br>
        /// </param>
        /// <param name="message">The chat message to send to the channel</param>
        public void ChatToChannel(ChannelType type, string message)
		{
			CheckChannelType(type);

			// ignore if client is not joined.
			if(!chatClientDic.ContainsKey(GetChannelAddress(type)))
				return;

			chatClientDic[GetChannelAddress(type)].SendChat(message, type);
		}

		/// <summary>
		/// Send a whisper message to the user specified by the nickname.
		/// </summary>
		/// <param name="toNickname">The nickname of the user to send the chat message</param>
		/// <param name="message">The whisper message to send to the user</param>
		public void Whisper(string toNickname, string message)
		{
			// Whispers always go through the public channel's client, so they need a joined public
			// channel.
			if (!chatClientDic.ContainsKey(GetChannelAddress(ChannelType.Public)))
				return;
			chatClientDic[GetChannelAddress(ChannelType.Public)].SendWhisper(toNickname, message);
		}

		/// <summary>
		/// Send a message to the global chat channel.
		/// </summary>
		public void ChatToGlobal(string message)
		{
			// Global chat is sent through whichever client the dictionary enumerates first,
			// because any connected chat server can carry it.
			if(chatClientDic.Count <= 0)
				return;

			var data = chatClientDic.FirstOrDefault();
			data.Value.SendGlobalChat(message);
		}

		/// <summary>
		/// <para>
		/// Query Channel's Chat Log.
		/// If you don't specify the inDate as ''(empty) or null, you can get all log history from your inDate to now.<br></br>
		/// If you don't specify the nickname or member index as ''(empty), all log history will be gotten.</para>
		/// <para>
		/// ※ You can get a maximum of 20 recent channel chat log history.<br></br>
		/// Old chat logs will be displayed only if the user is connected until the chat log is deleted.<br></br>
		/// However, we don't recommend this since server traffic will increase rapidly.</para>
		/// </summary>
		/// <param name="channelType"><br>'Public' : ChannelType.Public</br><br>'Guild' : ChannelType.Guild</br>
		/// <br>'Private' : ChannelType.Private</br></param>
		public BackendReturnObject GetRecentChat(ChannelType channelType, string channelinDate)
		{
			return GetRecentChatAsync(channelType, channelinDate, 0).Result;
		}

		/// <summary>
		/// It is a function that does chat logging on the channel.
		/// </summary>
		/// <param name="channelType">
		/// <br>'Public' : ChannelType.Public</br><br>'Guild' : ChannelType.Guild</br>
		/// <br>'Private' : ChannelType.Private</br>
		/// </param>
		public BackendReturnObject GetRecentChat(ChannelType channelType, string channelinDate, int limit)
		{
			return GetRecentChatAsync(channelType, channelinDate, limit).Result;
		}

		/// <summary>
		/// It is a function that does chat logging on the channel.
		/// </summary>
		/// <param name="channelType">
		/// <br>'Public' : ChannelType.Public</br><br>'Guild' : ChannelType.Guild</br>
		/// <br>'Private' : ChannelType.Private</br>
		/// </param>
		public async Task<BackendReturnObject> GetRecentChatAsync(ChannelType channelType, string channelinDate, int limit)
		{
			// The numeric value of the channel type is used in the URI, for example Guild sends
			// its enum number rather than its name.
			string channelType_str = ((int)channelType).ToString();

			// An empty or null inDate becomes the literal "null" path segment, so the URI always
			// has both placeholders filled.
			if (string.IsNullOrEmpty(channelinDate))
				channelinDate = "null";

			var query = string.Empty;

			// A limit of zero or less adds no query parameter and leaves the page size to the
			// server; GetRecentChat without a limit passes 0.
			if (limit > 0)
				query = "?limit=" + limit.ToString();

			var bro = await Send(EndpointRegistry.ChatRecent, channelType_str, channelinDate, query).ConfigureAwait(false);
			if(!bro.IsSuccess())
				return bro;

			// Rows are rewritten and sorted only when filtering is on and there is at least one
			// row. Otherwise the response is returned unchanged.
			var rows = bro.GetJsonRows();
			if(rows.Count <= 0)
				return bro;

			if(!filterUse)
				return bro;

			foreach(JsonData row in rows)
				row["message"] = (JsonData)ProcessFilteringMessage(row["message"].ToString());

			bro.ReturnValue = bro.GetJson().ToJson();

			return bro;
		}

		/// <summary>
		/// It is a function that does chat logging on the channel.
		/// </summary>
		/// <param name="channelType">
		/// <br>'Public' : ChannelType.Public</br><br>'Guild' : ChannelType.Guild</br>
		/// <br>'Private' : ChannelType.Private</br>
		/// </param>
		public async void GetRecentChat(ChannelType channelType, string channelinDate, Backend.BackendCallback callback)
		{
			var bro = await GetRecentChatAsync(channelType, channelinDate, 0).ConfigureAwait(false);
			Backend.GetCallbackDispatcher().Dispatch(() => callback(bro));
		}

		/// <summary>
		/// It is a function that does chat logging on the channel.
		/// </summary>
		/// <param name="channelType">
		/// <br>'Public' : ChannelType.Public</br><br>'Guild' : ChannelType.Guild</br>
		/// <br>'Private' : ChannelType.Private</br>
		/// </param>
		public async void GetRecentChat(ChannelType channelType, string channelinDate, int limit, Backend.BackendCallback callback)
		{
			var bro = await GetRecentChatAsync(channelType, channelinDate, limit).ConfigureAwait(false);
			Backend.GetCallbackDispatcher().Dispatch(() => callback(bro));
		}

		private void OnSessionListInChannelHandler(SessionListInChannelEventArgs args)
		{
			if (args.Channel == ChannelType.Public)
				OnSessionListInChannel?.Invoke(args);
            else if (args.Channel == ChannelType.Guild)
                OnSessionListInGuildChannel?.Invoke(args);
        }

        private void OnJoinChannelHandler(JoinChannelEventArgs args)
		{
			if (args.Channel == ChannelType.Public)
				OnJoinChannel?.Invoke(args);
            else if (args.Channel == ChannelType.Guild)
                OnJoinGuildChannel?.Invoke(args);
        }

		private void OnLeaveChannelHandler(LeaveChannelEventArgs args)
		{
			// Only a remote disconnect caused by channel timeout gets the configurable timeout
			// message. Other leave reasons keep the server's reason.
			if (args.ErrInfo.Category == ErrorCode.DisconnectFromRemote && args.ErrInfo.Detail == ErrorCode.ChannelTimeout)
				args.ErrInfo.Reason = TimeoutMessage;

			if (args.Channel == ChannelType.Public)
					OnLeaveChannel?.Invoke(args);
			else if (args.Channel == ChannelType.Guild)
					OnLeaveGuildChannel?.Invoke(args);
		}

		private void OnChatHandler(ChatEventArgs args)
		{
			// Continue to handle event only if the expected result is obtained by intercepting the callback that is called when the message is received.
			if (!MessageProcessBeforeCallback(ref args))
				return;
			
			if (args.Channel == ChannelType.Public)
				OnChat?.Invoke(args);
			else if (args.Channel == ChannelType.Guild)
				OnGuildChat?.Invoke(args);
		}

		private void OnWhisperHandler(WhisperEventArgs args)
		{
            if (args.ErrInfo == ErrorInfo.Success)
            {
                if (GlobalBlockedUserList.IsExists(args.From.NickName))
                {
                    // 블록 리스트가 비어 있지 않은 경우 채팅 내용을 차단합니다.
                    return;
                }
                args.Message = ProcessFilteringMessage(args.Message);
            }
            else
            {
                if (args.ErrInfo.Category == ErrorCode.BannedChat)
                    args.ErrInfo.Reason = RepeatedChatBlockMessage;
            }

            OnWhisper?.Invoke(args);
		}

		private void OnNotificationHandler(NotificationEventArgs args)
		{
			OnNotification?.Invoke(args);
		}

		private void OnGlobalChatHandler(GlobalChatEventArgs args)
		{
			OnGlobalChat?.Invoke(args);
		}

		/// <summary>
		/// Logs from blocked nicknames are removed and the rest are filtered in place before the
		/// game sees them.
		/// </summary>
		private void OnRecentChatLogsHandler(RecentChatLogsEventArgs args)
		{
			if(args.LogInfos != null)
			{
				// Logs from blocked users are collected here.
				List<RecentChatLogsInfo> exceptionList = new List<RecentChatLogsInfo>();

				// Classify the log list according to the block list or filtering.
				foreach(RecentChatLogsInfo info in args.LogInfos)
				{
					if(GlobalBlockedUserList.IsExists(info.NickName))
						exceptionList.Add(info);
					else
						info.Message = ProcessFilteringMessage(info.Message);
				}

				// Delete by exception list.
				args.LogInfos.RemoveAll(exceptionList.Contains);
			}

			OnRecentChatLogs?.Invoke(args);
		}

		private void OnExceptionHandler(Exception args)
		{
			OnException?.Invoke(args);
		}
	}
}
