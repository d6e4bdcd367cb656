using Api;
using ApiRequests;
using BackEnd.Functions;
using BackendRequests;
using RequestBuilders;
using System;
using System.Collections;
using System.Globalization;

namespace BackEnd.Functions
{
	/// <summary>
	/// 서버의 상태를 확인하는 클래스 입니다.
	/// 서버 상태 및 버전 확인, 해시 값 확인 등 다양한 기능이 있습니다.
	/// </summary>
	public class UtilFunctions : Utils.Singleton<UtilFunctions>
	{
		/// <summary>
		/// 서버의 버전 및 점검, 강제 업데이트 여부를 제공하는 클래스 입니다.
		/// </summary>
		public class GetServerStatusReturnObject : BackendReturnObject
		{
			public enum UpdateType
			{
				NONE = 0,
				SELECT_UPDATE = 1,
				FORCE_UPDATE = 2
			}

			public UpdateType GetUpdateType()
			{
				if (!IsSuccess())
				{
					return UpdateType.NONE;
				}
				else
				{
					// Unlike GetProjectStatus, these codes match the enum values directly: "1"
					// maps to SELECT_UPDATE and "2" to FORCE_UPDATE. Any other value, or a failed
					// request, gives NONE.
					string type = GetJson()["type"].ToString();

					switch (type)
					{
						case "1":
							return UpdateType.SELECT_UPDATE;
						case "2":
							return UpdateType.FORCE_UPDATE;
						default:
							return UpdateType.NONE;
					}
				}
			}

			/// <summary>
			/// 서버의 최신버전을 가져옵니다.
			/// </summary>
			public string GetVersion()
			{
				if (!IsSuccess())
				{
					// On failure this returns an empty string, not null, so callers cannot tell a
					// failed call from a blank version just by the value.
					return string.Empty;
				}
				else
				{
					return GetJson()["version"].ToString();
				}
			}
		}

		/// <summary>
		/// 서버 시간을 제공하는 클래스 입니다.
		/// </summary>
		public class GetServerTimeReturnObject : BackendReturnObject
		{
			/// <summary>
			/// 서버 시간을 string값으로 가져옵니다.
			/// </summary>
			public string GetServerTimeByString()
			{
				if (!IsSuccess())
				{
					return string.Empty;
				}
				else
				{
					return GetJson()["utcTime"].ToString();
				}
			}

			/// <summary>
			/// 서버 시간을 DateTime 타입의 UTC값으로 가져옵니다.
			/// </summary>
			public DateTime GetServerTimeByUTCDateTime()
			{
				// The getters on this class disagree on failure. The string getter returns empty,
				// while both DateTime getters throw. Check IsSuccess before calling either
				// DateTime getter.
				if (!IsSuccess())
				{
					throw new Exception("Failed to get server time");
				}
				else
				{
					string serverTimeUtc = GetJson()["utcTime"].ToString();
					// DateTime.Parse yields Local or Unspecified kind, and ConvertTimeToUtc treats
					// both as local time. For example, in a UTC+9 zone a string with no offset
					// such as "2020-01-01 12:00" comes back as 03:00 UTC. The result depends on
					// the device's time zone.
					DateTime result = TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(serverTimeUtc));
					return result;
				}
			}

			/// <summary>
			/// 서버 시간을 DateTime 타입의 CurrentDateTime값으로 가져옵니다.
			/// </summary>
			public DateTime GetServerTimeByCurrentDateTime()
			{
				if (!IsSuccess())
				{
					throw new Exception("Failed to get server time");
				}
				else
				{
					string serverTimeUtc = GetJson()["utcTime"].ToString();
					// The kind and offset of the result follow DateTime.Parse on the raw string
					// under the current culture. Nothing converts it afterwards.
					return DateTime.Parse(serverTimeUtc);
				}
			}
		}

		private SignedRequest GetLatestVersionPacket()
		{
			string path = string.Empty;

			// Only android and ios map to a store path here. Every other platform gets a local 400
			// error request and never reaches the network.
			if (Backend.AppConfig.Platform.Equals(PlatformKinds.PlatformKind.android))
			{
				path = "a";
			}
			else if (Backend.AppConfig.Platform.Equals(PlatformKinds.PlatformKind.ios))
			{
				path = "i";
			}
			else
			{
				return RequestFactory.CreateErrorRequest(EndpointRegistry.GetLatestVersion, 400, "NotFoundException", "Not Available OS");
			}

			ApiRequest protocol = EndpointRegistry.GetLatestVersion;
			SortedList parameters = new SortedList();
			// The single path segment selects which store's version record the server returns.
			object[] paths = new object[] { path };

			return RequestFactory.CreateServerStatusRequest(protocol, parameters, paths);
		}

		/// <summary>
		/// Picks the store explicitly instead of reading the current platform. This lets OneStore
		/// and Steam builds query their own version entries.
		/// </summary>
		private SignedRequest GetLatestVersionPacket(VersionInfo versionInfo)
		{
			string path = string.Empty;

			if (versionInfo == VersionInfo.GooglePlayStore)
			{
				path = "a";
			}
			else if (versionInfo == VersionInfo.AppStore)
			{
				path = "i";
			}
			else if (versionInfo == VersionInfo.OneStore)
			{
				path = "o";
			}
			else if (versionInfo == VersionInfo.Steam)
			{
				path = "s";
			}
			else
			{
				return RequestFactory.CreateErrorRequest(EndpointRegistry.GetLatestVersion, 400, "NotFoundException", "Not Available OS");
			}

			ApiRequest protocol = EndpointRegistry.GetLatestVersion;
			SortedList parameters = new SortedList();
			object[] paths = new object[] { path };

			return RequestFactory.CreateServerStatusRequest(protocol, parameters, paths);
		}

		/// <summary>
		/// 앱의 버전 및 점검, 강제 업데이트 여부를 확인합니다.
		/// DateTime : 2019-09-10
		/// MethodTag : #Backend #Util
		/// </summary>
		public GetServerStatusReturnObject GetLatestVersion()
		{
			var param = GetLatestVersionPacket();
			return Backend.GetRequestSender().SendRequest<GetServerStatusReturnObject>(param, true);
		}

		/// <summary>
		/// 앱의 버전 및 점검, 강제 업데이트 여부를 확인합니다.
		/// DateTime : 2019-09-10
		/// MethodTag : #Backend #Util
		/// </summary>
		public void GetLatestVersion(Backend.BackendCallback<GetServerStatusReturnObject> backendCallback)
		{
			var param = GetLatestVersionPacket();
			Backend.GetRequestSender().SendRequestAsync<GetServerStatusReturnObject>(param, backendCallback, true);
		}

		/// <summary>
		/// 앱의 버전 및 점검, 강제 업데이트 여부를 확인합니다.
		/// DateTime : 2019-09-10
		/// MethodTag : #Backend #Util
		/// </summary>
		public GetServerStatusReturnObject GetLatestVersion(VersionInfo versionInfo)
		{
			var param = GetLatestVersionPacket(versionInfo);
			return Backend.GetRequestSender().SendRequest<GetServerStatusReturnObject>(param, true);
		}

		/// <summary>
		/// 앱의 버전 및 점검, 강제 업데이트 여부를 확인합니다.
		/// DateTime : 2019-09-10
		/// MethodTag : #Backend #Util
		/// </summary>
		public void GetLatestVersion(VersionInfo versionInfo, Backend.BackendCallback<GetServerStatusReturnObject> backendCallback)
		{
			var param = GetLatestVersionPacket(versionInfo);
			Backend.GetRequestSender().SendRequestAsync<GetServerStatusReturnObject>(param, backendCallback, true);
		}

		/// <summary>
		/// 서버 점검 여부를 확인합니다.
		/// DateTime : 2019-09-10
		/// MethodTag : #Backend #Util
		/// </summary>
		public GetProjectStatusReturnObject GetProjectStatus()
		{
			SortedList parameters = new SortedList();
			var param = RequestFactory.CreateServerStatusRequest(EndpointRegistry.GetServerStatus, parameters, null);
			return Backend.GetRequestSender().SendRequest<GetProjectStatusReturnObject>(param, true);
		}

		/// <summary>
		/// 서버 점검 여부를 확인합니다.
		/// DateTime : 2019-09-10
		/// MethodTag : #Backend #Util
		/// </summary>
		public void GetProjectStatus(Backend.BackendCallback<GetProjectStatusReturnObject> backendCallback)
		{
			SortedList parameters = new SortedList();
			var param = RequestFactory.CreateServerStatusRequest(EndpointRegistry.GetServerStatus, parameters, null);
			Backend.GetRequestSender().SendRequestAsync<GetProjectStatusReturnObject>(param, backendCallback, true);
		}

		/// <summary>
		/// 현재 뒤끝 GalriRex.Live의 버전 정보를 가져옵니다.
		/// DateTime : 2019-09-10
		/// MethodTag : #Backend #Util
		/// </summary>
		public static string __Version()
		{
			Version ver = typeof(Backend).Assembly.GetName().Version;
			string version = ver.ToString(3);
			return version;
		}

		/// <summary>
		/// 현재 뒤끝 GalriRex.Live의 제품 환경 정보를 가져옵니다.
		/// DateTime : 2019-09-10
		/// MethodTag : #Backend #Util
		/// </summary>
		public static string __Product()
		{
			return EndpointRegistry.EnvironmentSuffix;
		}

		/// <summary>
		/// 현재 날짜를 yyyy-MM-dd 형식으로 가져옵니다.
		/// DateTime : 2019-09-10
		/// MethodTag : #Backend #Util
		/// </summary>
		public string __CreateDate()
		{
			// Uses the device's local date, not server time. The invariant culture keeps the
			// digits and separators the same under every device locale.
			return DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// 게임의 해시 값을 가져옵니다.
		/// DateTime : 2019-09-10
		/// MethodTag : #Backend #Util
		/// </summary>
		public string GetGoogleHash() => Backend.AppConfig.Platform.Equals(PlatformKinds.PlatformKind.android) ? Backend.AppConfig.HashString : string.Empty;

		internal BackendReturnObject RequestBackendInfo()
		{
			SignedRequest sendQueue = RequestFactory.CreateInitRequest(EndpointRegistry.Initialize);
			return Backend.GetRequestSender().SendRequest<BackendReturnObject>(sendQueue, true);
		}

		internal void RequestBackendInfoAsync(Backend.BackendCallback<BackendReturnObject> cb)
		{
			SignedRequest sendQueue = RequestFactory.CreateInitRequest(EndpointRegistry.Initialize);
			Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(sendQueue, cb, true);
		}

		public GetServerTimeReturnObject GetServerTime()
		{
			ApiRequest protocol = EndpointRegistry.GetServerTime;
			SortedList parameters = new SortedList();
			object[] paths = null;

			SignedRequest sendQueue = RequestFactory.CreateServerStatusRequest(protocol, parameters, paths);
			return Backend.GetRequestSender().SendRequest<GetServerTimeReturnObject>(sendQueue, true);
		}

		public void GetServerTime(Backend.BackendCallback<GetServerTimeReturnObject> backendCallback)
		{
			ApiRequest protocol = EndpointRegistry.GetServerTime;
			SortedList parameters = new SortedList();
			object[] paths = null;

			SignedRequest sendQueue = RequestFactory.CreateServerStatusRequest(protocol, parameters, paths);
			Backend.GetRequestSender().SendRequestAsync<GetServerTimeReturnObject>(sendQueue, backendCallback, true);
		}

		public UtilFunctions()
		{
			// Logs the kit version once, when the singleton is first constructed.
			DebugLogging.Logger.LogMessage("GalriRex dll v" + UtilFunctions.__Version());
		}
	}

	public class GetProjectStatusReturnObject : BackendReturnObject
	{
		public enum ProjectStatus
		{
			NONE = 0,
			ONLINE = 1,
			OFFLINE = 2,
			MAINTENANCE = 3
		}

		/// <summary>
		/// 서버 점검 여부를 확인합니다.
		/// </summary>
		public ProjectStatus GetProjectStatus()
		{
			if (!IsSuccess())
			{
				return ProjectStatus.NONE;
			}
			else
			{
				// Server codes are offset from the enum values: "0" maps to ONLINE (1), "1" to
				// OFFLINE (2), "2" to MAINTENANCE (3). Any other code, or a failed request, gives
				// NONE, so NONE means either no answer or an unknown status.
				string serverStatus = GetJson()["serverStatus"].ToString();

				switch (serverStatus)
				{
					case "0":
						return ProjectStatus.ONLINE;
					case "1":
						return ProjectStatus.OFFLINE;
					case "2":
						return ProjectStatus.MAINTENANCE;
					default:
						return ProjectStatus.NONE;
				}
			}
		}
	}
}
