using System;
using System.Collections.Generic;
using System.Text;
using BackEnd;
using LitJson;

namespace BackEnd.Leaderboard
{
    /// <summary>
    /// 유저 리더보드 아이템 데이터
    /// </summary>
    public class UserPastLeaderboardItem
    {
        /// <summary>
        /// 닉네임
        /// </summary>
        public string nickname;

        /// <summary>
        /// 시즌 적용 날짜
        /// </summary>
        public string inDate;

        /// <summary>
        /// 점수
        /// </summary>
        public string score;
        
        /// <summary>
        /// 순위 
        /// </summary>
        public string rank;
        
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("nickname: " + nickname);
            sb.AppendLine("inDate: " + inDate);
            sb.AppendLine("score: " + score);
            sb.AppendLine("rank: " + rank);
            return sb.ToString();
        }

        /// <summary>
        /// 유저 리더보드  데이터 초기화 함수
        /// </summary>
        /// <param name="jsonData"></param>
        public UserPastLeaderboardItem(JsonData jsonData)
        {
            // Rows without a nickname get the fixed label "Deleted Player" rather than an empty
            // string.
            nickname = jsonData.ContainsKey("nickname") ? jsonData["nickname"].ToString() : "Deleted Player";                                        
            inDate = jsonData.ContainsKey("inDate") ? jsonData["inDate"].ToString() : string.Empty;
            // score and rank are read without ContainsKey, so a row missing either throws and
            // stops the loop, leaving only the rows parsed so far.
            score = jsonData["score"].ToString();
            rank = jsonData["rank"].ToString();            
        }
    }

    /// <summary>
    /// 디바이스를 통해 전달되는 CommonReturnObject의 JSON오브젝트 중 JSON 서버 응답 구조 정보를 처리
    /// </summary>
    public class BackendUserPastLeaderboardReturnObject : BackendReturnObject
    {        
        private List<UserPastLeaderboardItem> userPastLeaderboardList;

        /// <summary>
        /// 이전 리더보드 취득
        /// </summary>
        /// <returns></returns>
        public List<UserPastLeaderboardItem> GetUserPastLeaderboardList()
        {
            try
            {
                // On failure this returns whatever list a previous successful call built, or null
                // if none.
                if (!IsSuccess())
                {
                    return userPastLeaderboardList;
                }

                // Unlike the other wrappers, this list is rebuilt on every successful call instead
                // of being cached.
                userPastLeaderboardList = new List<UserPastLeaderboardItem>();

                foreach (JsonData data in GetJsonRows())
                {
                    userPastLeaderboardList.Add(new UserPastLeaderboardItem(data));
                }
            }            
            catch (Exception e)
            {
                DebugLogging.Logger.LogMessage(e.Message);
            }

            return userPastLeaderboardList;
        }        
    }
}
