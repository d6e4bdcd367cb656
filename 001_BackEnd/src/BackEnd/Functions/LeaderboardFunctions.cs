/*
 * Groups the player and guild leaderboard function sets into one object, filling both public
 * fields from their GetInstance members when constructed.
 */
namespace BackEnd.Functions
{
    public class LeaderboardFunctions : Utils.Singleton<LeaderboardFunctions>
    {
        public PlayerLeaderboardFunctions Player;
        public GuildLeaderboardFunctions Guild;
        
        public LeaderboardFunctions()
        {
            Player = PlayerLeaderboardFunctions.GetInstance;
            Guild = GuildLeaderboardFunctions.GetInstance;
        }
    }
}
