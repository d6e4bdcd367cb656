using System;
using BackEnd.Tcp;
using BackEnd.Utils;
using LitJson;
using Debug = UnityEngine.Debug;
using System.ComponentModel;

namespace BackEnd.Functions
{
    /// <summary>
    /// Every member is marked Obsolete with error set to true, so any call to it fails at compile
    /// time; the bodies only forward to the leaderboard API under Backend.NewFunctions.
    /// </summary>
    public class UserRank : Singleton<UserRank>
    {
        /// <summary>
        /// 리더보드 리스트 조회
        /// </summary>
        /// <returns></returns>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject GetRankTableList()
        {
            // Returns the result of the newer call unchanged, so the same BackendReturnObject is
            // what callers of the old name receive.
            return Backend.NewFunctions.Leaderboard.Player.GetAllLeaderboards();
        }

        /// <summary>
        /// 리더보드 리스트 비동기 조회
        /// </summary>
        /// <param name="callback">callback 함수</param>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetRankTableList(Backend.BackendCallback callback)
        {
            // The lambda only passes the result on to the caller's callback, so the callback runs
            // on whatever thread the newer API uses to report.
            Backend.NewFunctions.Leaderboard.Player.GetAllLeaderboards((afterCallback) =>
                {
                    callback(afterCallback);
                }
                );
        }

        /// <summary>
        /// 리더보드 리스트 조회
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject GetRankList(string rankUuid)
        {
            // No limit or offset is passed here, so the newer API's own defaults decide how many
            // entries come back.
            return Backend.NewFunctions.Leaderboard.Player.GetLeaderboard(rankUuid);
        }

        /// <summary>
        /// 리더보드 리스트 조회
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="limit">리스트 갯수 제한</param>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject GetRankList(string rankUuid, int limit)
        {
            // The limit is passed through without a range check; values the server rejects come
            // back inside the returned object.
            return Backend.NewFunctions.Leaderboard.Player.GetLeaderboard(rankUuid, limit);
        }

        /// <summary>
        /// 리더보드 리스트 조회
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="limit">리스트 갯수 제한</param>
        /// <param name="offset">가져오고자 하는 시작 인덱스</param>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject GetRankList(string rankUuid, int limit, int offset)
        {
            // Offset is the starting index and limit the count, so with limit 10 and offset 20 the
            // page holds entries at indexes 20 to 29.
            return Backend.NewFunctions.Leaderboard.Player.GetLeaderboard(rankUuid, limit, offset);
        }

        /// <summary>
        /// 리더보드 리스트 비동기 조회
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="callback">callback 함수</param>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetRankList(string rankUuid, Backend.BackendCallback callback)
        {
            // Same request as the blocking overload with only a leaderboard id; the result arrives
            // in the callback and nothing is returned here.
            Backend.NewFunctions.Leaderboard.Player.GetLeaderboard(rankUuid, (afterCallback) =>
                    {
                        callback(afterCallback);
                    }
                );
        }

        /// <summary>
        /// 리더보드 리스트 비동기 조회
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="limit">리스트 갯수 제한</param>
        /// <param name="callback">callback 함수</param>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetRankList(string rankUuid, int limit, Backend.BackendCallback callback)
        {
            // The limit is forwarded unchanged, just as in the blocking overload with the same
            // parameters.
            Backend.NewFunctions.Leaderboard.Player.GetLeaderboard(rankUuid, limit, (afterCallback) =>
                    {
                        callback(afterCallback);
                    }
                );
        }

        /// <summary>
        /// 리더보드 리스트 비동기 조회
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="limit">리스트 갯수 제한</param>
        /// <param name="offset">가져오고자 하는 시작 인덱스</param>
        /// <param name="callback">callback 함수</param>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetRankList(string rankUuid, int limit, int offset, Backend.BackendCallback callback)
        {
            // Same paging rule as the blocking overload: offset picks the starting index and limit
            // the count.
            Backend.NewFunctions.Leaderboard.Player.GetLeaderboard(rankUuid, limit, offset, (afterCallback) =>
                    {
                        callback(afterCallback);
                    }
                );
        }

        /// <summary>
        /// 자신의 랭크 정보(순위, 점수)를 가져옵니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <returns></returns>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject GetMyRank(string rankUuid)
        {
            // Without a gap, only the caller's own entry is requested, under the newer API's
            // default.
            return Backend.NewFunctions.Leaderboard.Player.GetMyLeaderboard(rankUuid);
        }

        /// <summary>
        /// 자신의 랭크 정보(순위, 점수)를 가져옵니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="gap">랭킹 리스트 갯수</param>
        /// <returns></returns>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject GetMyRank(string rankUuid, int gap)
        {
            // Gap is forwarded unchanged; going by the parameter note, it sets how many
            // neighbouring ranks are returned around the caller's entry.
            return Backend.NewFunctions.Leaderboard.Player.GetMyLeaderboard(rankUuid, gap);
        }

        /// <summary>
        /// 자신의 랭크 정보(순위, 점수)를 가져옵니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="callback">callback 함수</param>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetMyRank(string rankUuid, Backend.BackendCallback callback)
        {
            // Asynchronous form of the caller's own entry lookup, with the newer API's default for
            // gap.
            Backend.NewFunctions.Leaderboard.Player.GetMyLeaderboard(rankUuid, (afterCallback) =>
                    {
                        callback(afterCallback);
                    }
                );
        }

        /// <summary>
        /// 자신의 랭크 정보(순위, 점수)를 가져옵니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="gap">랭킹 리스트 갯수</param>
        /// <param name="callback">callback 함수</param>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetMyRank(string rankUuid, int gap, Backend.BackendCallback callback)
        {
            // Gap is forwarded unchanged, as in the blocking form.
            Backend.NewFunctions.Leaderboard.Player.GetMyLeaderboard(rankUuid, gap, (afterCallback) =>
                    {
                        callback(afterCallback);
                    }
                );
        }

        /// <summary>
        /// 다른 유저의 랭크 정보(순위, 점수)를 가져옵니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="userIndate">유저 inDate</param>
        /// <returns></returns>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject GetUserRank(string rankUuid, string userIndate)
        {
            // The overload without a gap passes 0 explicitly instead of leaving the choice to the
            // newer API, so only the other player's own entry is asked for.
            return Backend.NewFunctions.Leaderboard.Player.GetOtherPlayerLeaderboardPlace(rankUuid, userIndate, 0);
        }

        /// <summary>
        /// 다른 유저의 랭크 정보(순위, 점수)를 가져옵니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="userIndate">유저 inDate</param>
        /// <param name="gap">랭킹 리스트 갯수</param>
        /// <returns></returns>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject GetUserRank(string rankUuid, string userIndate, int gap)
        {
            // Unlike the overload above, the gap supplied by the caller is passed through here.
            return Backend.NewFunctions.Leaderboard.Player.GetOtherPlayerLeaderboardPlace(rankUuid, userIndate, gap);
        }

        /// <summary>
        /// 다른 유저의 랭크 정보(순위, 점수)를 가져옵니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="userIndate">유저 inDate</param>
        /// <param name="callback">callback 함수</param>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetUserRank(string rankUuid, string userIndate, Backend.BackendCallback callback)
        {
            // Passes 0 for gap just like the blocking form, so both versions without a gap send
            // the same request.
            Backend.NewFunctions.Leaderboard.Player.GetOtherPlayerLeaderboardPlace(rankUuid, userIndate, 0, (afterCallback) =>
                {
                    callback(afterCallback);
                }
                );
        }

        /// <summary>
        /// 다른 유저의 랭크 정보(순위, 점수)를 가져옵니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="userIndate">유저 inDate</param>
        /// <param name="gap">랭킹 리스트 갯수</param>
        /// <param name="callback">callback 함수</param>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetUserRank(string rankUuid, string userIndate, int gap, Backend.BackendCallback callback)
        {
            // Gap and player inDate are forwarded unchanged; the callback receives the result.
            Backend.NewFunctions.Leaderboard.Player.GetOtherPlayerLeaderboardPlace(rankUuid, userIndate, gap, (afterCallback) =>
                {
                    callback(afterCallback);
                }
                );
        }

        /// <summary>
        /// 지정된 스코어에 위치한 랭킹 리스트를 가져옵니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="score">Score</param>
        /// <returns></returns>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject GetRankListByScore(string rankUuid, int score)
        {
            // The int, long, float and double overloads differ only in the score type, and each
            // one picks the newer API overload for that same type.
            return Backend.NewFunctions.Leaderboard.Player.GetLeaderboardByScore(rankUuid, score);
        }

        /// <summary>
        /// 지정된 스코어에 위치한 랭킹 리스트를 가져옵니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="score">Score</param>
        /// <returns></returns>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject GetRankListByScore(string rankUuid, long score)
        {
            // Long scores keep values beyond the int range, and they reach the newer API without
            // narrowing.
            return Backend.NewFunctions.Leaderboard.Player.GetLeaderboardByScore(rankUuid, score);
        }

        /// <summary>
        /// 지정된 스코어에 위치한 랭킹 리스트를 가져옵니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="score">Score</param>
        /// <returns></returns>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject GetRankListByScore(string rankUuid, float score)
        {
            // A float score goes to the newer API as a float, so any precision lost in the float
            // type is gone before the request is made.
            return Backend.NewFunctions.Leaderboard.Player.GetLeaderboardByScore(rankUuid, score);
        }

        /// <summary>
        /// 지정된 스코어에 위치한 랭킹 리스트를 가져옵니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="score">Score</param>
        /// <returns></returns>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject GetRankListByScore(string rankUuid, double score)
        {
            // Double overload; the score value is forwarded in its own type, with no rounding
            // here.
            return Backend.NewFunctions.Leaderboard.Player.GetLeaderboardByScore(rankUuid, score);
        }

        /// <summary>
        /// 지정된 스코어에 위치한 랭킹 리스트를 가져옵니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="score">Score</param>
        /// <param name="callback">callback 함수</param>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetRankListByScore(string rankUuid, int score, Backend.BackendCallback callback)
        {
            // Asynchronous versions exist only for int, long and double scores; there is no
            // callback form taking a float.
            Backend.NewFunctions.Leaderboard.Player.GetLeaderboardByScore(rankUuid, score, (afterCallback) =>
                    {
                        callback(afterCallback);
                    }
                );
        }

        /// <summary>
        /// 지정된 스코어에 위치한 랭킹 리스트를 가져옵니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="score">Score</param>
        /// <param name="callback">callback 함수</param>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetRankListByScore(string rankUuid, long score, Backend.BackendCallback callback)
        {
            // Long score forwarded unchanged to the asynchronous form of the newer API.
            Backend.NewFunctions.Leaderboard.Player.GetLeaderboardByScore(rankUuid, score, (afterCallback) =>
                {
                    callback(afterCallback);
                }
                );
        }

        /// <summary>
        /// 지정된 스코어에 위치한 랭킹 리스트를 가져옵니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="score">Score</param>
        /// <param name="callback">callback 함수</param>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetRankListByScore(string rankUuid, double score, Backend.BackendCallback callback)
        {
            // Double score forwarded unchanged to the asynchronous form of the newer API.
            Backend.NewFunctions.Leaderboard.Player.GetLeaderboardByScore(rankUuid, score, (afterCallback) =>
                {
                    callback(afterCallback);
                }
                );
        }

        /// <summary>
        /// 유저 아이템을 업데이트하며 자동으로 리더보드 점수를 갱신합니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="tableName">테이블 이름</param>
        /// <param name="rowIndate">데이터 row inDate</param>
        /// <param name="param">업데이트 parm</param>
        /// <returns></returns>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject UpdateUserScore(string rankUuid, string tableName, string rowIndate, Param param)
        {
            // The data row update and the leaderboard refresh are one call to the newer API, so
            // this method has no separate step that could leave them out of step.
            return Backend.NewFunctions.Leaderboard.Player.UpdateMyDataAndRefreshLeaderboard(rankUuid, tableName, rowIndate, param);
        }

        /// <summary>
        /// 유저 아이템을 업데이트하며 자동으로 리더보드 점수를 갱신합니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="tableName">테이블 이름</param>
        /// <param name="rowIndate">데이터 row inDate</param>
        /// <param name="param">업데이트 parm</param>
        /// <param name="callback">callback 함수</param>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void UpdateUserScore(string rankUuid, string tableName, string rowIndate, Param param, Backend.BackendCallback callback)
        {
            // Asynchronous form; table name, row inDate and Param pass through unchanged, and the
            // result arrives in the callback.
            Backend.NewFunctions.Leaderboard.Player.UpdateMyDataAndRefreshLeaderboard(rankUuid, tableName, rowIndate, param, (afterCallback) =>
                    {
                        callback(afterCallback);
                    }
                );
        }

        /// <summary>
        /// 보상 목록을 조회합니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <returns></returns>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject GetRankRewardList(string rankUuid)
        {
            // The reward list is requested by leaderboard id only, with no paging parameters.
            return Backend.NewFunctions.Leaderboard.Player.GetLeaderboardReward(rankUuid);
        }

        /// <summary>
        /// 보상 목록을 조회합니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="callback">callback 함수</param>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetRankRewardList(string rankUuid, Backend.BackendCallback callback)
        {
            // Asynchronous reward list lookup; the callback receives the newer API's result as it
            // is.
            Backend.NewFunctions.Leaderboard.Player.GetLeaderboardReward(rankUuid, (afterCallback) =>
                    {
                        callback(afterCallback);
                    }
                );
        }

        /// <summary>
        /// 과거 시즌의 랭크 리스트를 조회합니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="limit">가져올 데이터 숫자</param>
        /// <param name="offset">가져오고자 하는 시작 인덱스</param>
        /// <returns></returns>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject GetPastRankList(string rankUuid, int limit = 10, int offset = 0)
        {
            // Default values apply only to this blocking form, so GetPastRankList(id) requests the
            // first 10 entries starting at index 0.
            return Backend.NewFunctions.Leaderboard.Player.GetPastLeaderboard(rankUuid, limit, offset);
        }

        /// <summary>
        /// 과거 시즌의 랭크 리스트를 비동기 조회합니다.
        /// </summary>
        /// <param name="rankUuid">리더보드 UUID</param>
        /// <param name="limit">가져올 데이터 숫자</param>
        /// <param name="offset">가져오고자 하는 시작 인덱스</param>
        /// <param name="callback">callback 함수</param>
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.sdkvendor.example/sdk-docs/backend/base/leaderboard/user/get-leaderboard/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetPastRankList(string rankUuid, int limit, int offset, Backend.BackendCallback callback)
        {
            // The callback form has no default values, so callers must give limit and offset
            // themselves.
            Backend.NewFunctions.Leaderboard.Player.GetPastLeaderboard(rankUuid, limit, offset, (afterCallback) =>
                    {
                        callback(afterCallback);
                    }
                );
        }
    }
}
