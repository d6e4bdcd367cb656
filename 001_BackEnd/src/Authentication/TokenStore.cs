/*
 * Holds one process-wide set of tokens and session state in static members; each setter replaces
 * the previous value for every caller.
 */
namespace Authentication
{
	internal static class TokenStore
	{
		private static string idToken;
		private static string sessionState;

		internal static string accessToken { get; set; }
		internal static string refreshToken { get; set; }
		/// <summary>
		/// Null until SetIdToken runs.
		/// </summary>
		internal static string GetIdToken() { return idToken; }
		internal static void SetIdToken(string value) { idToken = value; }
		internal static string GetSessionState() { return sessionState; }
		internal static void SetSessionState(string value) { sessionState = value; }
	}
}
