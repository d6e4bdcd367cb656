/*
 * Process-wide store for the session's access token, refresh token, user id and device id, read
 * for instance when ApiRequest.RefreshParameters re-signs a request.
 */
namespace Session
{
	internal static class SessionState
	{
		/// <summary>
		/// Static string fields stay null until a setter runs; the properties add no checks.
		/// </summary>
		private static string currentAccessToken;

		private static string currentRefreshToken;

		private static string currentUserId;

		private static string currentDeviceId;

		internal static string accessToken
		{
			get
			{
				return SessionState.currentAccessToken;
			}
			set
			{
				SessionState.currentAccessToken = value;
			}
		}

		internal static string refreshToken
		{
			get
			{
				return SessionState.currentRefreshToken;
			}
			set
			{
				SessionState.currentRefreshToken = value;
			}
		}

		internal static string UserId
		{
			get
			{
				return SessionState.currentUserId;
			}
			set
			{
				SessionState.currentUserId = value;
			}
		}

		internal static string DeviceId
		{
			get
			{
				return SessionState.currentDeviceId;
			}
			set
			{
				SessionState.currentDeviceId = value;
			}
		}
	}
}
