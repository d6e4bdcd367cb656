/*
 * Exposes the user and guild group leaderboard singletons and shared static helpers that clamp
 * paging values.
 */
namespace BackEnd.Functions
{
	public class GroupLeaderboardFunctions : BackEnd.Utils.Singleton<GroupLeaderboardFunctions>
	{
		public UserGroupLeaderboardFunctions User;

		public GuildGroupLeaderboardFunctions Guild;

		internal static void NormalizePageSize(ref int value)
		{
			// Sizes above 50 become 50, and zero or less becomes 10.
			if (value > 50)
			{
				value = 50;
			}
			else if (value <= 0)
			{
				value = 10;
			}
		}

		internal static void ClampToNonNegative(ref int value)
		{
			if (value < 0)
			{
				value = 0;
			}
		}

		internal static void ClampToZeroToTwentyFive(ref int value)
		{
			// Keeps the value within 0 to 25, so 30 becomes 25.
			if (value < 0)
			{
				value = 0;
			}
			else if (value > 25)
			{
				value = 25;
			}
		}

		public GroupLeaderboardFunctions()
		{
			User = BackEnd.Utils.Singleton<UserGroupLeaderboardFunctions>.GetInstance;
			Guild = BackEnd.Utils.Singleton<GuildGroupLeaderboardFunctions>.GetInstance;
		}
	}
}
