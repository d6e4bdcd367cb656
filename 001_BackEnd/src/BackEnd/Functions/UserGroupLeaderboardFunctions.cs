/*
 * Client wrappers for user leaderboard endpoints: fetching a page, fetching entries around a
 * score, rewards, the list of leaderboards, the caller's own place, another user's place, past
 * results, and updating a data row together with its leaderboard. Each endpoint has a private
 * Build*Request that adjusts numeric arguments, validates required strings, and turns any
 * exception into a 400 "BadRequestException" request. Public methods therefore always hand the
 * sender a SignedRequest. Callback overloads send asynchronously and the others block; shorter
 * overloads fill in limit 10, offset 0 or gap 0. The update flow first consults
 * Backend.NewFunctions.PlayerTable before sending the leaderboard request.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using BackEnd;

using BackEnd.Leaderboard;
using BackEnd.Utils;

using Api;
using ApiRequests;
using BackendRequests;
using RequestBuilders;

using UnityEngine;

namespace BackEnd.Functions
{
	public class UserGroupLeaderboardFunctions : Singleton<UserGroupLeaderboardFunctions>
    {
		/// <summary>
		/// limit and offset are adjusted in place by GroupLeaderboardFunctions.NormalizePageSize
		/// and ClampToNonNegative before the uuid check. The adjusted values become positional
		/// arguments in the order uuid, limit, offset.
		/// </summary>
		private SignedRequest BuildGetLeaderboardRequest(string leaderboardUuid, int limit, int offset)
		{
			ApiRequest api = EndpointRegistry.GetLeaderboard;
			try
			{
				GroupLeaderboardFunctions.NormalizePageSize(ref limit);
				GroupLeaderboardFunctions.ClampToNonNegative(ref offset);

				if (string.IsNullOrEmpty(leaderboardUuid))
				{
					return RequestFactory.CreateValidationErrorRequest(api, "leaderboardUuid");
				}

				return RequestFactory.CreateAuthorizedRequest(api, new object[] { leaderboardUuid, limit, offset });
			}
			catch (Exception e)
			{
				// Errors are reported as an error request rather than thrown, so the callback or
				// return value carries the failure.
				return RequestFactory.CreateErrorRequest(api, 400, "BadRequestException", e.Message);
			}
		}

		public void GetLeaderboard(string leaderboardUuid, int limit, int offset, Backend.BackendCallback<BackendUserLeaderboardReturnObject> callback)
		{
			Backend.GetRequestSender().SendRequestAsync<BackendUserLeaderboardReturnObject>(BuildGetLeaderboardRequest(leaderboardUuid, limit, offset), callback, true);
		}

		public BackendUserLeaderboardReturnObject GetLeaderboard(string leaderboardUuid, int limit, int offset)
		{
			return Backend.GetRequestSender().SendRequest<BackendUserLeaderboardReturnObject>(BuildGetLeaderboardRequest(leaderboardUuid, limit, offset), true);
		}

		public void GetLeaderboard(string leaderboardUuid, int limit, Backend.BackendCallback<BackendUserLeaderboardReturnObject> callback)
		{
			GetLeaderboard(leaderboardUuid, limit, 0, callback);
		}

		public BackendUserLeaderboardReturnObject GetLeaderboard(string leaderboardUuid, int limit)
		{
			return GetLeaderboard(leaderboardUuid, limit, 0);
		}

		/// <summary>
		/// With only a uuid, the page size is 10 and the offset is 0.
		/// </summary>
		public void GetLeaderboard(string leaderboardUuid, Backend.BackendCallback<BackendUserLeaderboardReturnObject> callback)
		{
			GetLeaderboard(leaderboardUuid, 10, 0, callback);
		}

		public BackendUserLeaderboardReturnObject GetLeaderboard(string leaderboardUuid)
		{
			return GetLeaderboard(leaderboardUuid, 10, 0);
		}

		/// <summary>
		/// score is typed as object so the int, long, float and double overloads share one builder;
		/// the value is passed on as boxed, with no range check.
		/// </summary>
		private SignedRequest BuildGetLeaderboardByScoreRequest(string leaderboardUuid, object score)
		{
			ApiRequest api = EndpointRegistry.GetLeaderboardByScore;
			try
			{
				if (string.IsNullOrEmpty(leaderboardUuid))
				{
					return RequestFactory.CreateValidationErrorRequest(api, "leaderboardUuid");
				}

				return RequestFactory.CreateAuthorizedRequest(api, new object[] { leaderboardUuid, score });
			}
			catch (Exception e)
			{
				return RequestFactory.CreateErrorRequest(api, 400, "BadRequestException", e.Message);
			}
		}

		/// <summary>
		/// The eight GetLeaderboardByScore overloads differ only in the numeric type of score and
		/// in async versus blocking sending.
		/// </summary>
		public void GetLeaderboardByScore(string leaderboardUuid, int score, Backend.BackendCallback<BackendUserLeaderboardByScoreReturnObject> callback)
		{
			Backend.GetRequestSender().SendRequestAsync<BackendUserLeaderboardByScoreReturnObject>(BuildGetLeaderboardByScoreRequest(leaderboardUuid, score), callback, true);
		}

		public BackendUserLeaderboardByScoreReturnObject GetLeaderboardByScore(string leaderboardUuid, int score)
		{
			return Backend.GetRequestSender().SendRequest<BackendUserLeaderboardByScoreReturnObject>(BuildGetLeaderboardByScoreRequest(leaderboardUuid, score), true);
		}

		public void GetLeaderboardByScore(string leaderboardUuid, long score, Backend.BackendCallback<BackendUserLeaderboardByScoreReturnObject> callback)
		{
			Backend.GetRequestSender().SendRequestAsync<BackendUserLeaderboardByScoreReturnObject>(BuildGetLeaderboardByScoreRequest(leaderboardUuid, score), callback, true);
		}

		public BackendUserLeaderboardByScoreReturnObject GetLeaderboardByScore(string leaderboardUuid, long score)
		{
			return Backend.GetRequestSender().SendRequest<BackendUserLeaderboardByScoreReturnObject>(BuildGetLeaderboardByScoreRequest(leaderboardUuid, score), true);
		}
		
		public void GetLeaderboardByScore(string leaderboardUuid, float score, Backend.BackendCallback<BackendUserLeaderboardByScoreReturnObject> callback)
		{
			Backend.GetRequestSender().SendRequestAsync<BackendUserLeaderboardByScoreReturnObject>(BuildGetLeaderboardByScoreRequest(leaderboardUuid, score), callback, true);
		}

		public BackendUserLeaderboardByScoreReturnObject GetLeaderboardByScore(string leaderboardUuid, float score)
		{
			return Backend.GetRequestSender().SendRequest<BackendUserLeaderboardByScoreReturnObject>(BuildGetLeaderboardByScoreRequest(leaderboardUuid, score), true);
		}

		public void GetLeaderboardByScore(string leaderboardUuid, double score, Backend.BackendCallback<BackendUserLeaderboardByScoreReturnObject> callback)
		{
			Backend.GetRequestSender().SendRequestAsync<BackendUserLeaderboardByScoreReturnObject>(BuildGetLeaderboardByScoreRequest(leaderboardUuid, score), callback, true);
		}

		public BackendUserLeaderboardByScoreReturnObject GetLeaderboardByScore(string leaderboardUuid, double score)
		{
			return Backend.GetRequestSender().SendRequest<BackendUserLeaderboardByScoreReturnObject>(BuildGetLeaderboardByScoreRequest(leaderboardUuid, score), true);
		}

		private SignedRequest BuildGetLeaderboardRewardRequest(string leaderboardUuid)
		{
			ApiRequest api = EndpointRegistry.GetLeaderboardReward;
			try
			{
				if (string.IsNullOrEmpty(leaderboardUuid))
				{
					return RequestFactory.CreateValidationErrorRequest(api, "leaderboardUuid");
				}

				return RequestFactory.CreateAuthorizedRequest(api, new object[] { leaderboardUuid });
			}
			catch (Exception e)
			{
				return RequestFactory.CreateErrorRequest(api, 400, "BadRequestException", e.Message);
			}
		}

		public void GetLeaderboardReward(string leaderboardUuid, Backend.BackendCallback<BackendLeaderboardRewardReturnObject> callback)
		{
			// The response type is inferred from the callback's type argument.
			Backend.GetRequestSender().SendRequestAsync(BuildGetLeaderboardRewardRequest(leaderboardUuid), callback, true);
		}

		public BackendLeaderboardRewardReturnObject GetLeaderboardReward(string leaderboardUuid)
		{
			return Backend.GetRequestSender().SendRequest<BackendLeaderboardRewardReturnObject>(BuildGetLeaderboardRewardRequest(leaderboardUuid), true);
		}

		/// <summary>
		/// 사용 가능한 리더보드 리스트를 확인합니다. 리더보드 리스트를 받아올수 있는 콜백함수로 구성되어 있습니다.
		/// </summary>
		/// <param name="callback"></param>
		public void GetLeaderboards(Backend.BackendCallback<BackendLeaderboardTableReturnObject> callback)
		{
			// This request has no arguments, so it is built directly without a builder or
			// validation step.
			Backend.GetRequestSender().SendRequestAsync<BackendLeaderboardTableReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetUserLeaderboards, null), callback, true);
		}

		/// <summary>
		/// 사용 가능한 리더보드 리스트를 확인합니다.
		/// </summary>
		public BackendLeaderboardTableReturnObject GetLeaderboards()
		{
			return Backend.GetRequestSender().SendRequest<BackendLeaderboardTableReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetUserLeaderboards, null), true);
		}

		/// <summary>
		/// gap is passed through GroupLeaderboardFunctions.ClampToZeroToTwentyFive before
		/// leaderboardUuid is validated; the result is sent as the second positional argument.
		/// </summary>
		private SignedRequest BuildGetMyLeaderboardRequest(string leaderboardUuid, int gap)
		{
			ApiRequest api = EndpointRegistry.GetMyLeaderboard;
			try
			{
				GroupLeaderboardFunctions.ClampToZeroToTwentyFive(ref gap);

				if (string.IsNullOrEmpty(leaderboardUuid))
				{
					return RequestFactory.CreateValidationErrorRequest(api, "leaderboardUuid");
				}

				return RequestFactory.CreateAuthorizedRequest(api, new object[] { leaderboardUuid, gap });
			}
			catch (Exception e)
			{
				return RequestFactory.CreateErrorRequest(api, 400, "BadRequestException", e.Message);
			}
		}

		public void GetMyLeaderboard(string leaderboardUuid, int gap, Backend.BackendCallback<BackendUserLeaderboardReturnObject> callback)
		{
			Backend.GetRequestSender().SendRequestAsync<BackendUserLeaderboardReturnObject>(BuildGetMyLeaderboardRequest(leaderboardUuid, gap), callback, true);
		}

		public BackendUserLeaderboardReturnObject GetMyLeaderboard(string leaderboardUuid, int gap)
		{
			return Backend.GetRequestSender().SendRequest<BackendUserLeaderboardReturnObject>(BuildGetMyLeaderboardRequest(leaderboardUuid, gap), true);
		}

		/// <summary>
		/// Without a gap, 0 is sent, after the same clamp.
		/// </summary>
		public void GetMyLeaderboard(string leaderboardUuid, Backend.BackendCallback<BackendUserLeaderboardReturnObject> callback)
		{
			Backend.GetRequestSender().SendRequestAsync<BackendUserLeaderboardReturnObject>(BuildGetMyLeaderboardRequest(leaderboardUuid, 0), callback, true);
		}

		public BackendUserLeaderboardReturnObject GetMyLeaderboard(string leaderboardUuid)
		{
			return Backend.GetRequestSender().SendRequest<BackendUserLeaderboardReturnObject>(BuildGetMyLeaderboardRequest(leaderboardUuid, 0), true);
		}

		/// <summary>
		/// leaderboardUuid is checked before userInDate, so when both are empty the error names
		/// "leaderboardUuid". gap is clamped only after both checks pass.
		/// </summary>
		private SignedRequest BuildGetOtherUserLeaderboardPlaceRequest(string leaderboardUuid, string userInDate, int gap)
		{
			ApiRequest api = EndpointRegistry.GetOtherUserLeaderboardPlace;
			try
			{
				if (string.IsNullOrEmpty(leaderboardUuid))
				{
					return RequestFactory.CreateValidationErrorRequest(api, "leaderboardUuid");
				}
				if (string.IsNullOrEmpty(userInDate))
				{
					return RequestFactory.CreateValidationErrorRequest(api, "userInDate");
				}

				GroupLeaderboardFunctions.ClampToZeroToTwentyFive(ref gap);

				return RequestFactory.CreateAuthorizedRequest(api, new object[] { leaderboardUuid, userInDate, gap });
			}
			catch (Exception e)
			{
				return RequestFactory.CreateErrorRequest(api, 400, "BadRequestException", e.Message);
			}
		}

		public void GetOtherUserLeaderboardPlace(string leaderboardUuid, string userInDate, int gap, Backend.BackendCallback<BackendUserLeaderboardReturnObject> callback)
		{
			Backend.GetRequestSender().SendRequestAsync<BackendUserLeaderboardReturnObject>(BuildGetOtherUserLeaderboardPlaceRequest(leaderboardUuid, userInDate, gap), callback, true);
		}

		public BackendUserLeaderboardReturnObject GetOtherUserLeaderboardPlace(string leaderboardUuid, string userInDate, int gap)
		{
			return Backend.GetRequestSender().SendRequest<BackendUserLeaderboardReturnObject>(BuildGetOtherUserLeaderboardPlaceRequest(leaderboardUuid, userInDate, gap), true);
		}

		public void GetOtherUserLeaderboardPlace(string leaderboardUuid, string userInDate, Backend.BackendCallback<BackendUserLeaderboardReturnObject> callback)
		{
			GetOtherUserLeaderboardPlace(leaderboardUuid, userInDate, 0, callback);
		}

		public BackendUserLeaderboardReturnObject GetOtherUserLeaderboardPlace(string leaderboardUuid, string userInDate)
		{
			return GetOtherUserLeaderboardPlace(leaderboardUuid, userInDate, 0);
		}

		/// <summary>
		/// Unlike BuildGetLeaderboardRequest, the uuid is validated before limit and offset are
		/// adjusted. offset is clamped inline, so -5 becomes 0 and 3 stays 3.
		/// </summary>
		private SignedRequest BuildGetPastLeaderboardRequest(string leaderboardUuid, int limit, int offset)
		{
			ApiRequest api = EndpointRegistry.GetPastLeaderboard;
			try
			{
				if (string.IsNullOrEmpty(leaderboardUuid))
				{
					return RequestFactory.CreateValidationErrorRequest(api, "leaderboardUuid");
				}

				GroupLeaderboardFunctions.NormalizePageSize(ref limit);

				if (offset < 0)
				{
					offset = 0;
				}

				return RequestFactory.CreateAuthorizedRequest(api, new object[] { leaderboardUuid, limit, offset });
			}
			catch (Exception e)
			{
				return RequestFactory.CreateErrorRequest(api, 400, "BadRequestException", e.Message);
			}
		}

		public void GetPastLeaderboard(string leaderboardUuid, int limit, int offset, Backend.BackendCallback<BackendUserPastLeaderboardReturnObject> callback)
		{
			Backend.GetRequestSender().SendRequestAsync(BuildGetPastLeaderboardRequest(leaderboardUuid, limit, offset), callback, true);
		}

		/// <summary>
		/// The defaults here (limit 10, offset 0) match the other GetLeaderboard shortcuts; the
		/// callback overload has no defaults.
		/// </summary>
		public BackendUserPastLeaderboardReturnObject GetPastLeaderboard(string leaderboardUuid, int limit = 10, int offset = 0)
		{
			return Backend.GetRequestSender().SendRequest<BackendUserPastLeaderboardReturnObject>(BuildGetPastLeaderboardRequest(leaderboardUuid, limit, offset), true);
		}

		/// <summary>
		/// The work runs as a coroutine started on the request sender, so backendCallback is
		/// invoked from that coroutine once a step fails or the final request completes.
		/// </summary>
		public void UpdateMyDataAndRefreshLeaderboard(string uuid, string tableName, string rowInDate, Param param, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Backend.GetRequestSender().StartCoroutine(UpdateMyDataAndRefreshLeaderboardRoutine(uuid, tableName, rowInDate, param, backendCallback));
        }

        /// <summary>
        /// The steps are: ensure the table list is loaded, then, if the table exists, load it with
        /// the new values, then send the leaderboard update. A non-null result from either
        /// PlayerTable step ends the routine and goes straight to backendCallback; null means
        /// continue.
        /// </summary>
        private IEnumerator UpdateMyDataAndRefreshLeaderboardRoutine(string uuid, string tableName, string rowInDate, Param param, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            // One done flag and one WaitUntil serve both waits. The flag is reset to false after
            // each wait so the second wait actually blocks.
            var done = false;
		    var waitCoroutine = new WaitUntil(() => done); // 코루틴 종료를 기다립니다.

            // tableParams comes from param.Clone(). This object, not param itself, is used both
            // inside updateParam and in the PlayerTable call.
            var tableParams = (Param)param.Clone();
		    // updateParam carries the table name, the row values and the row inDate.
		    // BuildUpdateMyDataRequest later wraps it under "rankData".
		    var updateParam = new Param();
		    updateParam.Add("table", tableName);
		    updateParam.Add("params", tableParams);
		    updateParam.Add("inDate", rowInDate);

			BackendReturnObject backendReturnObject = null;
            Backend.NewFunctions.PlayerTable.EnsureTableListLoaded(result =>
			{
				backendReturnObject = result;
				done = true;
			});

			yield return waitCoroutine;

			// Reset before the next asynchronous step reuses waitCoroutine.
			done = false;
			if (null != backendReturnObject)
			{
				backendCallback(backendReturnObject);
				yield break;
			}

			// When the table is not in the list, the local load is skipped and the leaderboard
			// update is sent directly.
			if (!Backend.NewFunctions.PlayerTable.HasTable(tableName)) // 게스트 데이터에 해당 테이블의 행이 없으면
			{
                // An empty uuid is only rejected here, when the request is built, so the
                // table-list step has already run by then.
                Backend.GetRequestSender().SendRequestAsync(BuildUpdateMyDataRequest(uuid, updateParam), backendCallback, true);
                yield break;
			}

			BackendReturnObject backendReturnObject2 = null;
			// This callback sets done; if it never fires, the coroutine waits indefinitely.
			Backend.NewFunctions.PlayerTable.LoadTableAndNotify(tableName, tableParams, result =>
			{
				backendReturnObject2 = result;
				done = true;
			});

			yield return waitCoroutine;

			done = false;
			if (null != backendReturnObject2)
			{
				backendCallback(backendReturnObject2);
				yield break;
			}

			// 리더보드에 데이터를 갱신합니다.
		    Backend.GetRequestSender().SendRequestAsync(BuildUpdateMyDataRequest(uuid, updateParam), backendCallback, true);
        }

		/// <summary>
		/// This is the blocking counterpart. It follows the same order, but the Try* methods signal
		/// failure by returning false and give the failing result through bro, which is returned as
		/// is. When the table is absent, TryCompressColumns is skipped and only the leaderboard
		/// request is sent.
		/// </summary>
		public BackendReturnObject UpdateMyDataAndRefreshLeaderboard(string leaderboardUuid, string tableName, string rowInDate, Param param)
		{
			var tableParams = (Param)param.Clone();
			var updateParam = new Param();
			updateParam.Add("table", tableName);
			updateParam.Add("params", tableParams);
			updateParam.Add("inDate", rowInDate);

			if (!Backend.NewFunctions.PlayerTable.TryLoadTableList(out BackendReturnObject bro))
			{
				return bro;
			}

			//게스트 데이터에 해당 테이블의 행이 있는지 확인
			if (Backend.NewFunctions.PlayerTable.HasTable(tableName))
			{
				//게스트 데이터 테이블 수정
				if (!Backend.NewFunctions.PlayerTable.TryCompressColumns(tableName, tableParams, out bro))
				{
					return bro;
				}
			}

			//리더보드 수정
			return Backend.GetRequestSender().SendRequest<BackendReturnObject>(BuildUpdateMyDataRequest(leaderboardUuid, updateParam), true);
        }

        /// <summary>
        /// rankData is nested under the key "rankData" and sent as a SortedList body.
        /// leaderboardUuid goes as the single positional argument. An empty leaderboardUuid yields
        /// a validation-error request for this endpoint.
        /// </summary>
        private SignedRequest BuildUpdateMyDataRequest(string leaderboardUuid, Param rankData)
        {
            ApiRequest api = EndpointRegistry.UpdateMyDataAndRefreshLeaderboard;
            try
            {
                if (string.IsNullOrEmpty(leaderboardUuid))
                {
                    return RequestFactory.CreateValidationErrorRequest(api, "leaderboardUuid");
                }
                var param = new Param();
                param.Add("rankData", rankData);

                return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(api, param.GetValue(), new object[] { leaderboardUuid });
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(api, 400, "BadRequestException", e.Message);
            }
        }
    }
}
