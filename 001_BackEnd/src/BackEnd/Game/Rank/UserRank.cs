using System.Text;
using System.Threading.Tasks;
using LitJson;
using BackEnd;
using BackEnd.Util;

namespace BackEnd.Game.Rank
{
	/// <summary>
	/// User-side facade over the shared rank calls, with blocking and main-thread-callback
	/// overloads like the guild one.
	/// </summary>
	public class UserRank : Singleton<UserRank>
    {
		#region User Rank
		/// <summary>
		///  개인 랭킹 테이블 조회
		/// </summary>
		/// <returns>유저 랭크 테이블 정보 리스트</returns>
		public BackendReturnObject GetRankTableList()
        {
            // Blocks on .Result; calling this on the main thread freezes it until the response
            // arrives.
            return Singleton<UnionRank>.GetInstance.GetRankTableList_AsyncTask(UnionRank.RankType.User).Result;
        }

		/// <summary>
		///  개인 랭킹 테이블 조회
		/// </summary>
		/// <param name="callback">비동기 콜백</param>
		public async void GetRankTableList(Backend.BackendCallback callback)
        {
            // The continuation may resume off the main thread, so the result is passed through
            // InvokeOnMainThread rather than to the callback directly.
            BackendReturnObject bro = await Singleton<UnionRank>.GetInstance.GetRankTableList_AsyncTask(UnionRank.RankType.User).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

		/// <summary>
		///  개인 랭킹 리스트 조회
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <returns>유저 랭크 정보들</returns>
		public BackendReturnObject GetRankList(string rankUuid)
        {
            return Singleton<UnionRank>.GetInstance.GetRankList_AsyncTask(rankUuid, 0, 0).Result;
        }

		/// <summary>
		///  개인 랭킹 리스트 조회
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <param name="limit">개수 제한</param>
		/// <returns>유저 랭크 정보들</returns>
		public BackendReturnObject GetRankList(string rankUuid, int limit)
        {
            return Singleton<UnionRank>.GetInstance.GetRankList_AsyncTask(rankUuid, limit, 0).Result;
        }

		/// <summary>
		///  개인 랭킹 리스트 조회
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <param name="limit">개수 제한</param>
		/// <param name="offset">건너 뛸 Rank 정보 개수</param>
		/// <returns>유저 랭크 정보들</returns>
		public BackendReturnObject GetRankList(string rankUuid, int limit, int offset)
        {
            return Singleton<UnionRank>.GetInstance.GetRankList_AsyncTask(rankUuid, limit, offset).Result;
        }

		/// <summary>
		///  개인 랭킹 리스트 조회
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <param name="callback">비동기 콜백</param>
		public async void GetRankList(string rankUuid, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await Singleton<UnionRank>.GetInstance.GetRankList_AsyncTask(rankUuid, 0, 0).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

		/// <summary>
		///  개인 랭킹 리스트 조회
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <param name="limit">개수 제한</param>
		/// <param name="callback">비동기 콜백</param>
		public async void GetRankList(string rankUuid, int limit, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await Singleton<UnionRank>.GetInstance.GetRankList_AsyncTask(rankUuid, limit, 0).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

		/// <summary>
		///  개인 랭킹 리스트 조회
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <param name="limit">개수 제한</param>
		/// <param name="offset">건너 뛸 Rank 정보 개수</param>
		/// <param name="callback">비동기 콜백</param>
		public async void GetRankList(string rankUuid, int limit, int offset, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await Singleton<UnionRank>.GetInstance.GetRankList_AsyncTask(rankUuid, limit, offset).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

        /// <summary>
        /// Builds the request for the current user's own position plus gap neighbours on each side.
        /// </summary>
        private Task<BackendReturnObject> GetMyRank_AsyncTask(string rankUuid, int gap)
        {
            // A missing rankUuid yields a prebuilt error task instead of formatting a URL with an
            // empty id.
            if (string.IsNullOrEmpty(rankUuid))
            {
                return Singleton<UnionRank>.GetInstance.EmptyRankUuid_AsyncTask(ServerPath.RANK_MYRANK, ApiType.GetMyRank);
            }

            StringBuilder url = new StringBuilder(string.Format(ServerPath.RANK_MYRANK, rankUuid));

            // gap is clamped to 0..100; the bounds are checked in the opposite order from the
            // guild code, with the same result.
            if (gap < 0) gap = 0;
            else if (gap > 100) gap = 100;

            url.Append("?gap=").Append(gap);

            return Singleton<HttpRequester>.GetInstance.GET(url.ToString(), ApiType.GetMyRank);
        }

		/// <summary>
		///  개인 랭킹 내 점수 조회
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <returns>유저 순위 및 순위표</returns>
		public BackendReturnObject GetMyRank(string rankUuid)
        {
            return GetMyRank_AsyncTask(rankUuid, 0).Result;
        }

		/// <summary>
		///  개인 랭킹 내 점수 조회
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <param name="gap">순위표 상하 위 아래 개수</param>
		/// <returns>유저 순위 및 순위표</returns>
		public BackendReturnObject GetMyRank(string rankUuid, int gap)
        {
            return GetMyRank_AsyncTask(rankUuid, gap).Result;
        }

		/// <summary>
		///  개인 랭킹 내 점수 조회
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <param name="callback">비동기 콜백</param>
		public async void GetMyRank(string rankUuid, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetMyRank_AsyncTask(rankUuid, 0).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

		/// <summary>
		///  개인 랭킹 내 점수 조회
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <param name="gap">순위표 상하 위 아래 개수</param>
		/// <param name="callback">비동기 콜백</param>
		public async void GetMyRank(string rankUuid, int gap, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetMyRank_AsyncTask(rankUuid, gap).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

        /// <summary>
        /// Looks up any user's position by their inDate in the given rank.
        /// </summary>
        private Task<BackendReturnObject> GetUserRank_AsyncTask(string rankUuid, string userIndate, int gap)
        {
            // rankUuid is validated before userIndate, so when both are empty the caller sees the
            // rank id error.
            if (string.IsNullOrEmpty(rankUuid))
            {
                return Singleton<UnionRank>.GetInstance.EmptyRankUuid_AsyncTask(ServerPath.RANK_RANK, ApiType.GetUserRank);
            }

            if (string.IsNullOrEmpty(userIndate))
            {
                return Singleton<UnionRank>.GetInstance.EmptyUserIndate_AsyncTask(ServerPath.RANK_RANK, ApiType.GetUserRank);
            }

            // The path template takes rank id then user inDate as its two placeholders.
            StringBuilder url = new StringBuilder(string.Format(ServerPath.RANK_RANK, rankUuid, userIndate));

            if (gap < 0) gap = 0;
            else if (gap > 100) gap = 100;

            url.Append("?gap=").Append(gap);

            return Singleton<HttpRequester>.GetInstance.GET(url.ToString(), ApiType.GetUserRank);
        }

		/// <summary>
		///  대상 유저 점수 조회
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <param name="userIndate">대상 유저 inDate, 해당 행의 gamerInfo.inDate 값 사용 </param>
		/// <returns>대상 유저 순위 및 순위표</returns>
		public BackendReturnObject GetUserRank(string rankUuid, string userIndate)
        {
            return GetUserRank_AsyncTask(rankUuid, userIndate, 0).Result;
        }

		/// <summary>
		///  대상 유저 점수 조회
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <param name="userIndate">대상 유저 inDate, 해당 행의 gamerInfo.inDate 값 사용 </param>
		/// <param name="gap">순위표 상하 위 아래 개수</param>
		/// <returns>대상 유저 순위 및 순위표</returns>
		public BackendReturnObject GetUserRank(string rankUuid, string userIndate, int gap)
        {
            return GetUserRank_AsyncTask(rankUuid, userIndate, gap).Result;
        }

		/// <summary>
		///  대상 유저 점수 조회
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <param name="userIndate">대상 유저 inDate, 해당 행의 gamerInfo.inDate 값 사용 </param>
		/// <param name="callback">비동기 콜백</param>
		public async void GetUserRank(string rankUuid, string userIndate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetUserRank_AsyncTask(rankUuid, userIndate, 0).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

		/// <summary>
		///  대상 유저 점수 조회
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <param name="userIndate">대상 유저 inDate, 해당 행의 gamerInfo.inDate 값 사용 </param>
		/// <param name="gap">순위표 상하 위 아래 개수</param>
		/// <param name="callback">비동기 콜백</param>
		public async void GetUserRank(string rankUuid, string userIndate, int gap, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetUserRank_AsyncTask(rankUuid, userIndate, gap).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

		/// <summary>
		///  개인 클라이언트 전체 랭킹 리스트 조회
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <param name="score">대상 개인 점수</param>
		/// <returns>대상 점수보다 상위에 위치한 유저 리스트</returns>
		public BackendReturnObject GetRankListByScore(string rankUuid, int score)
        {
            // The extra parentheses are redundant; this behaves like the long overload.
            return (Singleton<UnionRank>.GetInstance.GetRankListByScore_AsyncTask(rankUuid, UnionRank.RankType.User, score)).Result;
        }

		/// <summary>
		///  개인 클라이언트 전체 랭킹 리스트 조회
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <param name="score">대상 개인 점수</param>
		/// <returns>대상 점수보다 상위에 위치한 유저 리스트</returns>
		public BackendReturnObject GetRankListByScore(string rankUuid, long score)
        {
            return Singleton<UnionRank>.GetInstance.GetRankListByScore_AsyncTask(rankUuid, UnionRank.RankType.User, score).Result;
        }

		/// <summary>
		///  개인 클라이언트 전체 랭킹 리스트 조회
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <param name="score">대상 개인 점수</param>
		/// <param name="callback">비동기 콜백</param>
		public async void GetRankListByScore(string rankUuid, int score, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await Singleton<UnionRank>.GetInstance.GetRankListByScore_AsyncTask(rankUuid, UnionRank.RankType.User, score).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

		/// <summary>
		///  개인 클라이언트 전체 랭킹 리스트 조회
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <param name="score">대상 개인 점수</param>
		/// <param name="callback">비동기 콜백</param>
		public async void GetRankListByScore(string rankUuid, long score, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await Singleton<UnionRank>.GetInstance.GetRankListByScore_AsyncTask(rankUuid, UnionRank.RankType.User, score).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}
		#endregion


		/// <summary>
		/// Wraps the caller's score fields with the target table and row inDate, and sends them
		/// through the shared score update after local validation.
		/// </summary>
		private Task<BackendReturnObject> UpdateUserScore_AsyncTask(string rankUuid, string tableName, string rowIndate, Param param)
        {
			Param userparam = new Param();

			// Works on a clone so the caller's Param is not captured in the request; later changes
			// by the caller do not leak in.
			Param newParam = (Param)param.Clone();

			userparam.Add("table", tableName);
			userparam.Add("params", newParam);
			// rowIndate is added without an empty check, unlike the ids in the lookup methods.
			userparam.Add("inDate", rowIndate);

            // Fails fast with an error result if galrirex is not initialised, before any
            // request.
            if (false == Backend.Validator.IsInitialized(out BackendReturnObject bro))
            {
                return Singleton<HttpRequester>.GetInstance.ReturnError_AsyncTask(ServerPath.RANK_USERSCORE, ApiType.UpdateUserScore, bro);
            }

            // Field validation runs only when the table name passes the first check; a table name
            // that fails it skips the second check and the request still goes out.
            if (Backend.Validator.CheckParameter(tableName) &&
                false == Backend.Validator.CheckParameter(tableName, newParam, out BackendReturnObject validateBro))
            {
                // Validation errors are returned under the user score path and api type, so they
                // look like errors from that endpoint.
                return Singleton<HttpRequester>.GetInstance.ReturnError_AsyncTask(ServerPath.RANK_USERSCORE, ApiType.UpdateUserScore, validateBro);
            }

            return Singleton<UnionRank>.GetInstance.UpdateScore_AsyncTask(rankUuid, ApiType.UpdateUserScore, userparam);
        }

		/// <summary>
		///  개인 점수 정보 업데이트
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <param name="tableName">대상 유저 정보 테이블</param>
		/// <param name="rowIndate">대상 유저 메타 정보 rowInDate</param>
		/// <param name="param">{ 점수 필드 이름, 점수 }</param>
		public BackendReturnObject UpdateUserScore(string rankUuid, string tableName, string rowIndate, Param param)
        {
            // Blocking wrapper; the result of the validation checks is returned here as an
            // ordinary result, not thrown.
            return UpdateUserScore_AsyncTask(rankUuid, tableName, rowIndate, param).Result;
        }

		/// <summary>
		///  개인 점수 정보 업데이트
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <param name="tableName">대상 유저 정보 테이블</param>
		/// <param name="rowIndate">대상 유저 메타 정보 rowInDate</param>
		/// <param name="param">{ 점수 필드 이름, 점수 }</param>
		/// <param name="callback">비동기 콜백</param>
		public async void UpdateUserScore(string rankUuid, string tableName, string rowIndate, Param param, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await UpdateUserScore_AsyncTask(rankUuid, tableName, rowIndate, param).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

		#region User Rank Award

		/// <summary>
		/// 개인 랭킹 보상 정보 조회
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		public BackendReturnObject GetRankRewardList(string rankUuid)
        {
            // Blocks on .Result until the reward list arrives.
            return Singleton<UnionRank>.GetInstance.GetRankRewardList_AsyncTask(rankUuid).Result;
        }

		/// <summary>
		/// 개인 랭킹 보상 정보 조회
		/// </summary>
		/// <param name="rankUuid">대상 개인 랭킹 Uuid</param>
		/// <param name="callback">비동기 콜백</param>
		public async void GetRankRewardList(string rankUuid, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await Singleton<UnionRank>.GetInstance.GetRankRewardList_AsyncTask(rankUuid).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}
		#endregion
	}
}
