using System.Threading.Tasks;
using System.Text;
using LitJson;
using BackEnd;
using BackEnd.Util;

namespace BackEnd.Game.Rank
{
    /// <summary>
    /// Guild-side facade over the shared rank calls. Each operation comes as a blocking overload
    /// returning the result and an async void overload that hands the result to a callback on the
    /// main thread.
    /// </summary>
    public class GuildRank : Singleton<GuildRank>
    {
        #region Guild Rank
		/// <summary>
		///  길드 랭킹 테이블 조회
		/// </summary>
		/// <returns>길드 랭크 테이블 정보 리스트</returns>
		public BackendReturnObject GetRankTableList()
        {
            // Blocks on .Result until the request finishes, so calling this from the main thread
            // stalls the frame for the whole round trip.
            return Singleton<UnionRank>.GetInstance.GetRankTableList_AsyncTask(UnionRank.RankType.Guild).Result;
        }

		/// <summary>
		///  길드 랭킹 테이블 조회
		/// </summary>
		/// <param name="callback">비동기 콜백</param>
		public async void GetRankTableList(Backend.BackendCallback callback)
        {
            // ConfigureAwait(false) lets the continuation run on a pool thread, which is why the
            // callback is then marshalled back instead of being invoked directly.
            BackendReturnObject bro = await Singleton<UnionRank>.GetInstance.GetRankTableList_AsyncTask(UnionRank.RankType.Guild).ConfigureAwait(false);

			// The callback is posted to the main thread so it can touch Unity objects, which may
			// only be used from that thread.
			Backend.InvokeOnMainThread(callback, bro);
		}

		/// <summary>
		///  길드 랭킹 리스트 조회
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <returns>길드 랭크 정보들</returns>
		public BackendReturnObject GetRankList(string rankUuid)
        {
            // Zero for limit and offset is passed through as is; whatever default page the server
            // applies to zero decides the result size.
            return Singleton<UnionRank>.GetInstance.GetRankList_AsyncTask(rankUuid, 0, 0).Result;
        }

		/// <summary>
		///  길드 랭킹 리스트 조회
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="limit">개수 제한</param>
		/// <returns>길드 랭크 정보들</returns>
		public BackendReturnObject GetRankList(string rankUuid, int limit)
        {
            return Singleton<UnionRank>.GetInstance.GetRankList_AsyncTask(rankUuid, limit, 0).Result;
        }

		/// <summary>
		///  길드 랭킹 리스트 조회
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="limit">개수 제한</param>
		/// <param name="offset">건너 뛸 Rank 정보 개수</param>
		/// <returns>길드 랭크 정보들</returns>
		public BackendReturnObject GetRankList(string rankUuid, int limit, int offset)
        {
            // limit and offset are forwarded without clamping here, unlike gap in the rank lookups
            // below.
            return Singleton<UnionRank>.GetInstance.GetRankList_AsyncTask(rankUuid, limit, offset).Result;
        }

		/// <summary>
		///  길드 랭킹 리스트 조회
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="callback">비동기 콜백</param>
		public async void GetRankList(string rankUuid, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await Singleton<UnionRank>.GetInstance.GetRankList_AsyncTask(rankUuid, 0, 0).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

		/// <summary>
		///  길드 랭킹 리스트 조회
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="limit">개수 제한</param>
		/// <param name="callback">비동기 콜백</param>
		public async void GetRankList(string rankUuid, int limit, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await Singleton<UnionRank>.GetInstance.GetRankList_AsyncTask(rankUuid, limit, 0).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

		/// <summary>
		///  길드 랭킹 리스트 조회
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="limit">개수 제한</param>
		/// <param name="offset">건너 뛸 Rank 정보 개수</param>
		/// <param name="callback">비동기 콜백</param>
		public async void GetRankList(string rankUuid, int limit, int offset, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await Singleton<UnionRank>.GetInstance.GetRankList_AsyncTask(rankUuid, limit, offset).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

        /// <summary>
        /// Builds the request for the caller's own guild position, with up to gap neighbouring
        /// entries above and below.
        /// </summary>
        private Task<BackendReturnObject> GetMyGuildRank_AsyncTask(string rankUuid, int gap)
        {
            // An empty or null rankUuid returns a prebuilt error task and sends no request, so
            // string.Format is never reached with a missing id.
            if (string.IsNullOrEmpty(rankUuid))
            {
                return Singleton<UnionRank>.GetInstance.EmptyRankUuid_AsyncTask(ServerPath.GUILDRANK_MYRANK, ApiType.GetMyGuildRank);
            }

            StringBuilder url = new StringBuilder(string.Format(ServerPath.GUILDRANK_MYRANK, rankUuid));

            // gap is clamped to 0..100 before it goes into the query, so 250 becomes 100 and -5
            // becomes 0.
            if (gap > 100) gap = 100;
            else if (gap < 0) gap = 0;

            // The query string is appended after formatting, so the path template must not already
            // contain a '?'.
            url.Append("?gap=").Append(gap);

            return Singleton<HttpRequester>.GetInstance.GET(url.ToString(), ApiType.GetMyGuildRank);
        }

		/// <summary>
		///  길드 랭킹 내 점수 조회
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <returns>유저 순위 및 순위표</returns>
		public BackendReturnObject GetMyGuildRank(string rankUuid)
        {
            return GetMyGuildRank_AsyncTask(rankUuid, 0).Result;
        }

		/// <summary>
		///  길드 랭킹 내 점수 조회
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="gap">순위표 상하 위 아래 개수</param>
		/// <returns>유저 순위 및 순위표</returns>
		public BackendReturnObject GetMyGuildRank(string rankUuid, int gap)
        {
            return GetMyGuildRank_AsyncTask(rankUuid, gap).Result;
        }

		/// <summary>
		///  길드 랭킹 내 점수 조회
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="callback">비동기 콜백</param>
		public async void GetMyGuildRank(string rankUuid, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetMyGuildRank_AsyncTask(rankUuid, 0).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

		/// <summary>
		///  길드 랭킹 내 점수 조회
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="gap">순위표 상하 위 아래 개수</param>
		/// <param name="callback">비동기 콜백</param>
		public async void GetMyGuildRank(string rankUuid, int gap, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetMyGuildRank_AsyncTask(rankUuid, gap).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

        /// <summary>
        /// Same as the own-guild lookup but for any guild, which is identified by its inDate.
        /// </summary>
        private Task<BackendReturnObject> GetGuildRank_AsyncTask(string rankUuid, string guildIndate, int gap)
        {
            // The rankUuid check comes first, so when both ids are empty the caller gets the rank
            // id error, not the guild one.
            if (string.IsNullOrEmpty(rankUuid))
            {
                return Singleton<UnionRank>.GetInstance.EmptyRankUuid_AsyncTask(ServerPath.GUILDRANK_RANK, ApiType.GetGuildRank);
            }

            if (string.IsNullOrEmpty(guildIndate))
            {
                return Singleton<UnionRank>.GetInstance.EmptyGuildIndate_AsyncTask(ServerPath.GUILDRANK_RANK, ApiType.GetGuildRank);
            }

            // The path template takes two placeholders, rank id then guild inDate, in that order.
            StringBuilder url = new StringBuilder(string.Format(ServerPath.GUILDRANK_RANK, rankUuid, guildIndate));

            // Same 0..100 clamp as the own-guild lookup, e.g. gap 101 is sent as 100.
            if (gap > 100) gap = 100;
            else if (gap < 0) gap = 0;

            url.Append("?gap=").Append(gap);

            return Singleton<HttpRequester>.GetInstance.GET(url.ToString(), ApiType.GetGuildRank);
        }

		/// <summary>
		///  대상 길드 점수 조회
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="guildIndate">대상 길드 inDate, 해당 길드 정보 조회 리턴값 행의 guildInfo.inDate 값 사용 </param>
		/// <returns>대상 유저 순위 및 순위표</returns>
		public BackendReturnObject GetGuildRank(string rankUuid, string guildIndate)
        {
            return GetGuildRank_AsyncTask(rankUuid, guildIndate, 0).Result;
        }

		/// <summary>
		///  대상 길드 점수 조회
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="guildIndate">대상 길드 inDate, 해당 길드 정보 조회 리턴값 행의 guildInfo.inDate 값 사용 </param>
		/// <param name="gap">순위표 상하 위 아래 개수</param>
		/// <returns>대상 유저 순위 및 순위표</returns>
		public BackendReturnObject GetGuildRank(string rankUuid, string guildIndate, int gap)
        {
            return GetGuildRank_AsyncTask(rankUuid, guildIndate, gap).Result;
        }

		/// <summary>
		///  대상 길드 점수 조회
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="guildIndate">대상 길드 inDate, 해당 길드 정보 조회 리턴값 행의 guildInfo.inDate 값 사용 </param>
		/// <param name="callback">비동기 콜백</param>
		public async void GetGuildRank(string rankUuid, string guildIndate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetGuildRank_AsyncTask(rankUuid, guildIndate, 0).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

		/// <summary>
		///  대상 길드 점수 조회
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="guildIndate">대상 길드 inDate, 해당 길드 정보 조회 리턴값 행의 guildInfo.inDate 값 사용 </param>
		/// <param name="gap">순위표 상하 위 아래 개수</param>
		/// <param name="callback">비동기 콜백</param>
		public async void GetGuildRank(string rankUuid, string guildIndate, int gap, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetGuildRank_AsyncTask(rankUuid, guildIndate, gap).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

		/// <summary>
		///  길드 클라이언트 전체 랭킹 리스트 조회
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="score">대상 길드 점수</param>
		/// <returns>대상 점수보다 상위에 위치한 길드 리스트</returns>
		public BackendReturnObject GetRankListByScore(string rankUuid, int score)
        {
            // The int overload exists next to the long one so both score types resolve without a
            // cast; the int converts to long only if the shared call takes a long.
            return Singleton<UnionRank>.GetInstance.GetRankListByScore_AsyncTask(rankUuid, UnionRank.RankType.Guild, score).Result;
        }

		/// <summary>
		///  길드 클라이언트 전체 랭킹 리스트 조회
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="score">대상 길드 점수</param>
		/// <returns>대상 점수보다 상위에 위치한 길드 리스트</returns>
		public BackendReturnObject GetRankListByScore(string rankUuid, long score)
        {
            return Singleton<UnionRank>.GetInstance.GetRankListByScore_AsyncTask(rankUuid, UnionRank.RankType.Guild, score).Result;
        }

		/// <summary>
		///  길드 클라이언트 전체 랭킹 리스트 조회
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="score">대상 길드 점수</param>
		/// <param name="callback">비동기 콜백</param>
		public async void GetRankListByScore(string rankUuid, int score, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await Singleton<UnionRank>.GetInstance.GetRankListByScore_AsyncTask(rankUuid, UnionRank.RankType.Guild, score).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

		/// <summary>
		///  길드 클라이언트 전체 랭킹 리스트 조회
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="score">대상 길드 점수</param>
		/// <param name="callback">비동기 콜백</param>
		public async void GetRankListByScore(string rankUuid, long score, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await Singleton<UnionRank>.GetInstance.GetRankListByScore_AsyncTask(rankUuid, UnionRank.RankType.Guild, score).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

        #endregion


        #region Guild UpdateMetaData
		/// <summary>
		/// Member names are sent verbatim through ToString() as the request's "type" field, so
		/// renaming one changes the wire value.
		/// </summary>
		private enum goodsContributeType
        {
			donate,
			use,
		}

        /// <summary>
        /// Wraps a single key/value pair into a request aimed at the "meta" table and sends it
        /// through the shared score update.
        /// </summary>
        private Task<BackendReturnObject> UpdateGuildMetaData_AsyncTask(string rankUuid, string metaKey, object value)
        {
			Param param = new Param();
			// value is boxed as object so one path serves the long, int, double and float
			// overloads; its runtime type goes to Param as is.
			param.Add(metaKey, value);

			Param guildparam = new Param();
			guildparam.Add("table", "meta");
			guildparam.Add("params", param);

			// Goes out under the UpdateGuildMetaData api type even though the shared score update
			// endpoint is used.
			return Singleton<UnionRank>.GetInstance.UpdateScore_AsyncTask(rankUuid, ApiType.UpdateGuildMetaData, guildparam);
        }

		/// <summary>
		///  길드 점수 업데이트 전 길드 메타 정보 업데이트
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="metaKey">대상 길드 메타 정보 테이블</param>
		/// <param name="value">수정할 점수，음수도 지원함(금액과 같은 " 총 소비 " 는 양수)</param>
		/// <returns>길드 랭킹 정보</returns>
		public BackendReturnObject UpdateGuildMetaData(string rankUuid, string metaKey, long value)
        {
            // Negative values are passed through unchanged; this overload does no sign check.
            return UpdateGuildMetaData_AsyncTask(rankUuid, metaKey, value).Result;
        }

		/// <summary>
		///  길드 점수 업데이트 전 길드 메타 정보 업데이트
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="metaKey">대상 길드 메타 정보 테이블</param>
		/// <param name="value">수정할 점수，음수도 지원함(금액과 같은 " 총 소비 " 는 양수)</param>
		/// <returns>길드 랭킹 정보</returns>
		public BackendReturnObject UpdateGuildMetaData(string rankUuid, string metaKey, int value)
        {
            return UpdateGuildMetaData_AsyncTask(rankUuid, metaKey, value).Result;
        }

		/// <summary>
		///  길드 점수 업데이트 전 길드 메타 정보 업데이트
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="metaKey">대상 길드 메타 정보 테이블</param>
		/// <param name="value">수정할 점수，음수도 지원함(금액과 같은 " 총 소비 " 는 양수)</param>
		/// <returns>길드 랭킹 정보</returns>
		public BackendReturnObject UpdateGuildMetaData(string rankUuid, string metaKey, double value)
        {
            return UpdateGuildMetaData_AsyncTask(rankUuid, metaKey, value).Result;
        }

		/// <summary>
		///  길드 점수 업데이트 전 길드 메타 정보 업데이트
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="metaKey">대상 길드 메타 정보 테이블</param>
		/// <param name="value">수정할 점수，음수도 지원함(금액과 같은 " 총 소비 " 는 양수)</param>
		/// <returns>길드 랭킹 정보</returns>
		public BackendReturnObject UpdateGuildMetaData(string rankUuid, string metaKey, float value)
        {
            return UpdateGuildMetaData_AsyncTask(rankUuid, metaKey, value).Result;
        }

		/// <summary>
		///  길드 점수 업데이트 전 길드 메타 정보 업데이트
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="metaKey">대상 길드 메타 정보 테이블</param>
		/// <param name="value">수정할 점수，음수도 지원함(금액과 같은 " 총 소비 " 는 양수)</param>
		/// <param name="callback">비동기 콜백</param>
		public async void UpdateGuildMetaData(string rankUuid, string metaKey, long value, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await UpdateGuildMetaData_AsyncTask(rankUuid, metaKey, value).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

		/// <summary>
		///  길드 점수 업데이트 전 길드 메타 정보 업데이트
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="metaKey">대상 길드 메타 정보 테이블</param>
		/// <param name="value">수정할 점수，음수도 지원함(금액과 같은 " 총 소비 " 는 양수)</param>
		/// <param name="callback">비동기 콜백</param>
		public async void UpdateGuildMetaData(string rankUuid, string metaKey, int value, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await UpdateGuildMetaData_AsyncTask(rankUuid, metaKey, value).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

		/// <summary>
		///  길드 점수 업데이트 전 길드 메타 정보 업데이트
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="metaKey">대상 길드 메타 정보 테이블</param>
		/// <param name="value">수정할 점수，음수도 지원함(금액과 같은 " 총 소비 " 는 양수)</param>
		/// <param name="callback">비동기 콜백</param>
		public async void UpdateGuildMetaData(string rankUuid, string metaKey, double value, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await UpdateGuildMetaData_AsyncTask(rankUuid, metaKey, value).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

		/// <summary>
		///  길드 점수 업데이트 전 길드 메타 정보 업데이트
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="metaKey">대상 길드 메타 정보 테이블</param>
		/// <param name="value">수정할 점수，음수도 지원함(금액과 같은 " 총 소비 " 는 양수)</param>
		/// <param name="callback">비동기 콜백</param>
		public async void UpdateGuildMetaData(string rankUuid, string metaKey, float value, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await UpdateGuildMetaData_AsyncTask(rankUuid, metaKey, value).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}
		#endregion

		#region Guild Contribute Goods
		/// <summary>
		/// Shared body for donating and spending guild goods. The caller always passes a positive
		/// amount, and the sign is chosen here by the contribution type.
		/// </summary>
		private Task<BackendReturnObject> ContributeGuildGuildResource_AsyncTask(string rankUuid, goodsType goodsType, goodsContributeType goodsContributeType, int value)
		{
			// Zero and negative amounts are rejected before any request, so spending cannot be
			// reversed into a donation by passing a negative value.
			if(value <= 0)
			{
				// Returns a locally built 400 result instead of sending anything, so callbacks
				// still fire with an error object.
				return InvalidValue_AsyncTask();
			}

			Param goodsparam = new Param();

			goodsparam.Add("table", "goods");
			// The contribution type name, "donate" or "use", is sent so the server can tell the
			// two apart alongside the api type.
			goodsparam.Add("type", goodsContributeType.ToString());

			Param Goodsparams = new Param();
			// The parameter name shadows the enum type, but goodsContributeType.use still binds to
			// the enum member because of C# Color Color resolution.
			if(goodsContributeType == goodsContributeType.use)
			{
				// Spending is sent as a negative amount, e.g. using 30 sends -30. Since value is
				// at least 1, negating it cannot overflow int.
				Goodsparams.Add(goodsType.ToString(), value * -1);
				// params must be added after the amount is set, so the nested Param holds the
				// goods entry when the request is built.
				goodsparam.Add("params", Goodsparams);

				return Singleton<UnionRank>.GetInstance.UpdateScore_AsyncTask(rankUuid, ApiType.UseGuildGoods, goodsparam);
			}
			else
			{
				Goodsparams.Add(goodsType.ToString(), value);
				goodsparam.Add("params", Goodsparams);

				// A donation keeps the positive amount and is reported under ContributeGuildGoods.
				return Singleton<UnionRank>.GetInstance.UpdateScore_AsyncTask(rankUuid, ApiType.ContributeGuildGoods, goodsparam);
			}
		}

		/// <summary>
		/// Builds the rejection result on a pool thread so it matches the Task shape of the real
		/// requests for both the blocking and callback callers.
		/// </summary>
		private async Task<BackendReturnObject> InvalidValue_AsyncTask()
		{
			return await Task.Run(() => {
				BackendReturnObject bro = new BackendReturnObject();


				bro.SetStatusCode(400);
				// Callers can test for "PreconditionFailed" to tell a local amount rejection from
				// a server error.
				bro.SetErrorCode("PreconditionFailed");
				bro.SetMessage("value only allow more than 0");



				return bro;
			}).ConfigureAwait(false);
		}

		/// <summary>
		///  길드 점수 업데이트 후 기부 진행
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="goodsType">금액과 같은 종류</param>
		/// <param name="value">기부 할 금액</param>
		public BackendReturnObject ContributeGuildGoods(string rankUuid, goodsType goodsType, int value)
		{
			// Blocking donate; an amount of zero or below comes back as the local 400 result
			// without a network call.
			return ContributeGuildGuildResource_AsyncTask(rankUuid, goodsType, goodsContributeType.donate, value).Result;
		}

		/// <summary>
		///  길드 재화 사용
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="goodsType">금액과 같은 종류</param>
		/// <param name="value">사용할 금액</param>
		public BackendReturnObject UseGuildGoods(string rankUuid, goodsType goodsType, int value)
		{
			// Blocking spend; the positive amount given here is sent negated.
			return ContributeGuildGuildResource_AsyncTask(rankUuid, goodsType, goodsContributeType.use, value).Result;
		}

		/// <summary>
		/// 길드 점수 업데이트 후 기부 진행
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="goodsType">금액과 같은 종류</param>
		/// <param name="value">기부 할 금액</param>
		public async void ContributeGuildGoods(string rankUuid, goodsType goodsType, int value, Backend.BackendCallback callback)
		{
            BackendReturnObject bro = await ContributeGuildGuildResource_AsyncTask(rankUuid, goodsType, goodsContributeType.donate, value).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}

		/// <summary>
		///  길드 재화 사용
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="goodsType">금액과 같은 종류</param>
		/// <param name="value">사용할 금액</param>
		/// <param name="callback">비동기 콜백</param>
		public async void UseGuildGoods(string rankUuid, goodsType goodsType, int value, Backend.BackendCallback callback)
		{
            BackendReturnObject bro = await ContributeGuildGuildResource_AsyncTask(rankUuid, goodsType, goodsContributeType.use, value).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}


		#endregion

		#region Guild Rank Award

		/// <summary>
		/// 길드랭킹 보상 정보 조회
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		public BackendReturnObject GetRankRewardList(string rankUuid)
        {
            return Singleton<UnionRank>.GetInstance.GetRankRewardList_AsyncTask(rankUuid).Result;
        }

		/// <summary>
		/// 길드랭킹 보상 정보 조회
		/// </summary>
		/// <param name="rankUuid">대상 길드 랭킹 Uuid</param>
		/// <param name="callback">비동기 콜백</param>
		public async void GetRankRewardList(string rankUuid, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await Singleton<UnionRank>.GetInstance.GetRankRewardList_AsyncTask(rankUuid).ConfigureAwait(false);

			Backend.InvokeOnMainThread(callback, bro);
		}
		#endregion
    }
}
