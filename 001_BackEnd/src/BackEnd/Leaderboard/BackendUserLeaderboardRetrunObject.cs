/*
 * Reads a user's position on a leaderboard from a server response. UserLeaderboardItem copies one
 * JSON row into string fields, plus at most one unrecognised column.
 * BackendUserLeaderboardByScoreReturnObject turns the "previousRank" and "nextRank" arrays into
 * lists of those items. Each list is built on its first call after a successful response and
 * cached in its field, so later calls return the same instance. A failed response gives null, a
 * missing or non-array key gives an empty list, and parse errors are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BackEnd;
using LitJson;

namespace BackEnd.Leaderboard
{
    /// <summary>
    /// 유저 리더보드 아이템 데이터
    /// </summary>
    public class UserLeaderboardItem
    {
        /// <summary>
        /// 생성 날짜
        /// </summary>
        public string gamerInDate;
        
        /// <summary>
        /// 닉네임
        /// </summary>
        public string nickname;

        /// <summary>
        /// 점수
        /// </summary>
        public string score;
        
        /// <summary>
        /// 등수
        /// </summary>
        public string index;

        /// <summary>
        /// 순위 
        /// </summary>
        public string rank;

        /// <summary>
        /// 추가 데이터
        /// </summary>
        public string extraData;

        /// <summary>
        /// 추가 데이터의 컬럼명
        /// </summary>
        public string extraName;
        
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("gamerInDate: " + gamerInDate);
            sb.AppendLine("nickname: " + nickname);
            sb.AppendLine("score: " + score);
            sb.AppendLine("index: " + index);
            sb.AppendLine("rank: " + rank);
            // extraName starts empty in the constructor and changes only when the JSON carries a
            // key outside the five known ones, so the extra line appears just in that case.
            if (extraName != string.Empty)
            {
                sb.AppendLine(extraName + ": " + extraData);
            }

            return sb.ToString();
        }

        /// <summary>
        /// 유저 리더보드  데이터 초기화 함수
        /// </summary>
        /// <param name="jsonData"></param>
        public UserLeaderboardItem(JsonData jsonData)
        {
            // These defaults keep nickname and the extra column as empty strings, not null, when
            // their keys are absent.
            nickname = string.Empty;
            extraData = string.Empty;
            extraName = string.Empty;

            // The null-conditional turns a JSON null value into a null string; unlike nickname,
            // these four keys are read without a ContainsKey check.
            gamerInDate = jsonData["gamerInDate"]?.ToString();
            if (jsonData.ContainsKey("nickname"))
            {
                nickname = jsonData["nickname"]?.ToString();
            }

            score = jsonData["score"]?.ToString();
            index = jsonData["index"]?.ToString();
            rank = jsonData["rank"]?.ToString();

            // Every key other than the five known ones overwrites extraName and extraData, so with
            // several unknown keys the last one wins; for example, an added "level": 7 gives
            // extraName "level" and extraData "7", and ToString prints "level: 7".
            var keys = jsonData.Keys.ToArray();
            foreach (var jsonName in keys)
            {
                if (jsonName.Equals("gamerInDate") ||
                    jsonName.Equals("nickname") ||
                    jsonName.Equals("score") ||
                    jsonName.Equals("index") ||
                    jsonName.Equals("rank"))
                {
                    continue;
                }

                extraName = jsonName;
                extraData = jsonData[jsonName]?.ToString();
            }
        }
    }

    /// <summary>
    /// 디바이스를 통해 전달되는 CommonReturnObject의 JSON오브젝트 중 JSON 서버 응답 구조 정보를 처리
    /// </summary>
    public class BackendUserLeaderboardByScoreReturnObject : BackendUserLeaderboardReturnObject
    {
        /// <summary>
        /// Both lists stay null until their getter runs once on a successful response.
        /// </summary>
        private List<UserLeaderboardItem> previousUserLeaderboardList;        
        private List<UserLeaderboardItem> nextUserLeaderboardList;

        /// <summary>
        /// 자신의 순위로부터 위의 UserLeaderboardItem 리스트를 반환
        /// </summary>
        /// <returns></returns>
        public List<UserLeaderboardItem> GetPreviousUserLeaderboardList()
        {
            try
            {
                if (!IsSuccess() || previousUserLeaderboardList != null)
                {
                    return previousUserLeaderboardList;
                }

                // The list is assigned before parsing, so a missing "previousRank" key or a
                // non-array value leaves an empty list rather than null.
                previousUserLeaderboardList = new List<UserLeaderboardItem>();

                if (GetJson().ContainsKey("previousRank"))
                {
                    var previousRank = GetJson()["previousRank"];
                    
                    if(previousRank.IsArray == true)
                    {
                        foreach (JsonData data in GetJson()["previousRank"])
                        {                        
                            previousUserLeaderboardList.Add(new UserLeaderboardItem(data));
                        }
                    }
                }
            }            
            catch (Exception e)
            {
                // The list is already cached at this point, so items added before the failure are
                // returned now and on every later call.
                DebugLogging.Logger.LogMessage(e.Message);
            }

            return previousUserLeaderboardList;
        }

        /// <summary>
        /// 자신의 순위로부터 아래 UserLeaderboardItem 리스트를 반환
        /// </summary>
        /// <returns></returns>
        public List<UserLeaderboardItem> GetNextUserLeaderboardList()
        {
            try
            {
                if (!IsSuccess() || nextUserLeaderboardList != null)
                {
                    return nextUserLeaderboardList;
                }

                // Same flow as the previous-rank getter, reading "nextRank" instead.
                nextUserLeaderboardList = new List<UserLeaderboardItem>();

                if (GetJson().ContainsKey("nextRank"))
                {
                    var nextRank = GetJson()["nextRank"];

                    if(nextRank.IsArray == true)
                    {
                        foreach (JsonData data in GetJson()["nextRank"])
                        {                        
                            nextUserLeaderboardList.Add(new UserLeaderboardItem(data));
                        }
                    }
                }
            }            
            catch (Exception e)
            {
                DebugLogging.Logger.LogMessage(e.Message);
            }

            return nextUserLeaderboardList;
        }
    }
}
