/*
 * Gives one shared object that holds the user and guild ranking singletons, exposed as two public
 * fields.
 */
using BackEnd.Utils;

namespace BackEnd.Functions
{
    public class UnionRank : Singleton<UnionRank>
    {

        public UnionRank()
        {
            User = null;
            Guild = null;

            User = Singleton<UserRank>.GetInstance;
            Guild = Singleton<GuildRank>.GetInstance;
        }

        public UserRank User;
        public GuildRank Guild;
    }
}
