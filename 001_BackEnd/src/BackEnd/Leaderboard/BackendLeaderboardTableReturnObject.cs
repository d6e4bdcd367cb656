/*
 * Turns a server response into a list of LeaderboardTableItem objects, building it on the first
 * call after a successful response and caching it in a field for later calls.
 */
using System;
using System.Collections.Generic;
using BackEnd;
using LitJson;

namespace BackEnd.Leaderboard
{
    /// <summary>
    /// 디바이스를 통해 전달되는 CommonReturnObject의 JSON오브젝트 중 JSON 서버 응답 구조 정보를 처리
    /// </summary>
    public class BackendLeaderboardTableReturnObject : BackendReturnObject
    {
        private List<LeaderboardTableItem> leaderboardTableList;

        /// <summary>
        /// 리더보드 리스트 반환(LeaderboardTableItem)
        /// </summary>
        /// <returns></returns>
        public List<LeaderboardTableItem> GetLeaderboardTableList()
        {
            try
            {
                // A failed response is not parsed and the field is returned as is, which is null
                // unless a list was built earlier.
                if (!IsSuccess())
                {
                    return leaderboardTableList;
                }

                if (leaderboardTableList != null)
                {
                    return leaderboardTableList;
                }

                leaderboardTableList = new List<LeaderboardTableItem>();

                // A response with a single "row" object yields a one-item list; otherwise each
                // element of GetJsonRows() becomes one item, in the same order.
                if(GetJson().ContainsKey("row") == true)
                {                    
                    leaderboardTableList.Add(new LeaderboardTableItem(GetJson()["row"]));
                }
                else
                {
                    foreach (JsonData leaderboardTableItem in GetJsonRows())
                    {
                        leaderboardTableList.Add(new LeaderboardTableItem(leaderboardTableItem));
                    }
                }
                
            }            
            catch (Exception e)
            {
                // Exceptions are logged, not thrown, and items added before the failure stay in
                // the cached list.
                DebugLogging.Logger.LogMessage("GetLeaderboardTableList : " + e.Message);
            }

            return leaderboardTableList;
        }
    }
}
