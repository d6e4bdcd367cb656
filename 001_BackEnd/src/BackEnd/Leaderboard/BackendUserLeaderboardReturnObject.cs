using System;
using System.Collections.Generic;
using BackEnd;
using LitJson;

namespace BackEnd.Leaderboard
{
    /// <summary>
    /// 유저 리더보드 조회 결과: rows의 각 행을 UserLeaderboardItem으로 변환합니다.
    /// </summary>
    public class BackendUserLeaderboardReturnObject : BackendReturnObject
    {
        /// <summary>
        /// Cached after the first successful parse; stays null while the response is not a success.
        /// </summary>
        private List<UserLeaderboardItem> userLeaderboardList;

        public List<UserLeaderboardItem> GetUserLeaderboardList()
        {
            try
            {
                if (!IsSuccess() || userLeaderboardList != null)
                {
                    return userLeaderboardList;
                }

                userLeaderboardList = new List<UserLeaderboardItem>();

                if (GetJson().ContainsKey("rows"))
                {
                    foreach (JsonData data in GetJsonRows())
                    {
                        userLeaderboardList.Add(new UserLeaderboardItem(data));
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogging.Logger.LogMessage(e.Message);
            }

            return userLeaderboardList;
        }
    }

    /// <summary>
    /// 길드 리더보드의 특정 점수/특정 길드 기준 조회 결과: 목록은 길드 리더보드 조회 결과와 같이 읽습니다.
    /// </summary>
    public class BackendGuildLeaderboardByScoreReturnObject : BackEnd.Functions.GuildLeaderboardFunctions.BackendGuildLeaderboardReturnObject { }

    /// <summary>
    /// 리더보드 보상 목록 (유저/길드 리더보드 공용).
    /// </summary>
    public class BackendLeaderboardRewardReturnObject : BackendReturnObject { }
}
