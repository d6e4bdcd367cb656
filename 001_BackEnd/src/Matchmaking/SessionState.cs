/*
 * Lists the states a session can be in; None, the first member, is the enum's default.
 */
namespace Matchmaking
{
	internal enum SessionState
	{
		None,
		Chat,
		MatchMaking,
		MatchInGame
	}
}
