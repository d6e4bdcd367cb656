using Api;
using ApiRequests;
using BackEnd.Leaderboard;
using BackEnd.Utils;
using BackendRequests;
using NumberFormatting;
using RequestBuilders;
using System;
using System.Collections;
using System.Globalization;
using static BackEnd.Functions.GuildLeaderboardFunctions;

namespace BackEnd.Functions
{
    /// <summary>
    /// Singleton that builds and sends the guild leaderboard requests. Every public call has a
    /// blocking overload that returns the result object and a callback overload that passes true
    /// and the callback to SendRequestAsync. The private Request methods build the SignedRequest
    /// that both overloads send.
    /// </summary>
    public class GuildGroupLeaderboardFunctions : Singleton<GuildGroupLeaderboardFunctions>
    {
        #region Private
        /// <summary>
        /// 길드 리더보드 조회를 요청합니다.
        /// 서버에 요청하여 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        private SignedRequest RequestLeaderboard(string leaderboardUuid, int limit, int offset)
        {
            // The same endpoint goes into the success request and every error request, so a
            // failure is reported against the call that was made.
            ApiRequest ERROR_AREA = EndpointRegistry.GetGuildLeaderboard;
            try
            {
                // leaderboardUuid null 검사
                if (string.IsNullOrEmpty(leaderboardUuid))
                {
                    // An empty id is reported through NullParamException, the same as null, and no
                    // request is built.
                    return RequestFactory.CreateValidationErrorRequest(ERROR_AREA, "leaderboardUuid");
                }
                // limit 검사
                GroupLeaderboardFunctions.NormalizePageSize(ref limit);

                // offset 검사
                GroupLeaderboardFunctions.ClampToNonNegative(ref offset);

                // limit and offset were adjusted in place by the shared group helpers above, so
                // the values sent can differ from what the caller passed.
                return RequestFactory.CreateAuthorizedRequest(ERROR_AREA, new object[] { leaderboardUuid, limit, offset });
            }
            catch (Exception e)
            {
                // Any exception while building turns into a 400 BadRequestException request
                // instead of escaping, so the builder always hands a SignedRequest to the sending
                // overloads.
                return RequestFactory.CreateErrorRequest(ERROR_AREA, 400, "BadRequestException", e.Message);
            }
        }


        /// <summary>
        /// 길드 리더보드 조회를 요청합니다.
        /// 서버에 요청하여 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public void GetLeaderboard(string leaderboardUuid, int limit, int offset, Backend.BackendCallback<BackendGuildLeaderboardReturnObject> callback)
        {
            // Sends the request built here even when it is an error request, so parameter faults
            // come back on the same path as server replies.
            Backend.GetRequestSender().SendRequestAsync(RequestLeaderboard(leaderboardUuid, limit, offset), callback, true);
        }

        /// <summary>
        /// 길드 리더보드 조회를 요청합니다.
        /// 서버에 요청하여 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public BackendGuildLeaderboardReturnObject GetLeaderboard(string leaderboardUuid, int limit, int offset)
        {
            return Backend.GetRequestSender().SendRequest<BackendGuildLeaderboardReturnObject>(RequestLeaderboard(leaderboardUuid, limit, offset), true);
        }

        /// <summary>
        /// 길드 리더보드 조회를 요청합니다.
        /// 서버에 요청하여 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public void GetLeaderboard(string leaderboardUuid, int limit, Backend.BackendCallback<BackendGuildLeaderboardReturnObject> callback)
        {
            // The overloads that leave out offset start from 0.
            GetLeaderboard(leaderboardUuid, limit, 0, callback);
        }

        /// <summary>
        /// 길드 리더보드 조회를 요청합니다.
        /// 서버에 요청하여 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public BackendGuildLeaderboardReturnObject GetLeaderboard(string leaderboardUuid, int limit)
        {
            return GetLeaderboard(leaderboardUuid, limit, 0);
        }

        /// <summary>
        /// 길드 리더보드 조회를 요청합니다.
        /// 서버에 요청하여 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// <para/><para/>
        /// 0에서부터 10명의 리더보드를 조회하는 메서드입니다.
        /// </summary>
        public void GetLeaderboard(string leaderboardUuid, Backend.BackendCallback<BackendGuildLeaderboardReturnObject> callback)
        {
            // The overloads that leave out both use a page of 10 from offset 0, as the summary
            // says.
            GetLeaderboard(leaderboardUuid, 10, 0, callback);
        }

        /// <summary>
        /// 길드 리더보드 조회를 요청합니다.
        /// 서버에 요청하여 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// <para/><para/>
        /// 0에서부터 10명의 리더보드를 조회하는 메서드입니다.
        /// </summary>
        public BackendGuildLeaderboardReturnObject GetLeaderboard(string leaderboardUuid)
        {
            return GetLeaderboard(leaderboardUuid, 10, 0);
        }
        #endregion

        #region LeaderboardByScore
        #region Private

        /// <summary>
        /// 특정 점수 기준의 길드 순위를 요청합니다.
        /// 서버에 요청하여 특정 점수 기준의 길드 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        private SignedRequest RequestLeaderboardByScore(string leaderboardUuid, Type type, string score)
        {
            // This id check sits outside the try, unlike the others. An empty id returns before
            // any parsing.
            ApiRequest ERROR_AREA = EndpointRegistry.GetGuildLeaderboardByScore;

            // leaderboardUuid null 검사
            if (string.IsNullOrEmpty(leaderboardUuid))
            {
                return RequestFactory.CreateValidationErrorRequest(ERROR_AREA, "leaderboardUuid");
            }

            // Parsing happens inside the try. A score string that does not parse as the requested
            // type ends up in the catch below as a ValidationException, not a BadRequestException.
            try
            {
                // score 타입을 지정해줍니다.
                if (type == typeof(int))
                {
                    // 성공 경로로 가기전 다시한번 검증과정을 거치는 시도
                    int temp = int.Parse(score);
                    // The parsed number is sent, not the caller's string, so the request carries a
                    // value of the declared numeric type. The public overloads build the string
                    // with the default ToString and this parses it with the default Parse, so both
                    // sides use the current culture.
                    return RequestFactory.CreateAuthorizedRequest(ERROR_AREA, new object[] { leaderboardUuid, temp });
                }
                else if (type == typeof(long))
                {
                    // 성공 경로로 가기전 다시한번 검증과정을 거치는 시도
                    long temp = long.Parse(score);
                    return RequestFactory.CreateAuthorizedRequest(ERROR_AREA, new object[] { leaderboardUuid, temp });
                }
                else if (type == typeof(float))
                {
                    // 성공 경로로 가기전 다시한번 검증과정을 거치는 시도
                    float temp = float.Parse(score);
                    return RequestFactory.CreateAuthorizedRequest(ERROR_AREA, new object[] { leaderboardUuid, temp });
                }
                else if (type == typeof(double))
                {
                    // 성공 경로로 가기전 다시한번 검증과정을 거치는 시도
                    double temp = double.Parse(score);
                    return RequestFactory.CreateAuthorizedRequest(ERROR_AREA, new object[] { leaderboardUuid, temp });
                }

                // Any Type other than int, long, float or double is refused here with a 400
                // ValidationException that names the type.
                return RequestFactory.CreateErrorRequest(ERROR_AREA, 400, "ValidationException", score + " can't change to " + type.ToString() + ".\n" + type.ToString() + " not support.");
            }
            catch (Exception e)
            {
                // The message keeps the original score string and the parser's own message, so the
                // caller can see which input failed.
                return RequestFactory.CreateErrorRequest(ERROR_AREA, 400, "ValidationException", score + " can't change to " + type.ToString() + ".\n" + e.Message);
            }
        }
        #endregion

        #region int
        /// <summary>
        /// 특정 점수 기준의 길드 순위를 요청합니다.
        /// 서버에 요청하여 특정 점수 기준의 길드 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public void GetLeaderboardByScore(string leaderboardUuid, int score, Backend.BackendCallback<BackendGuildLeaderboardByScoreReturnObject> callback)
        {
            // score.GetType() here is the boxed int type, so it picks the same branch as the
            // typeof(int) used by the blocking overload.
            Backend.GetRequestSender().SendRequestAsync(RequestLeaderboardByScore(leaderboardUuid, score.GetType(), score.ToString()), callback, true);
        }

        /// <summary>
        /// 특정 점수 기준의 길드 순위를 요청합니다.
        /// 서버에 요청하여 특정 점수 기준의 길드 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public BackendGuildLeaderboardByScoreReturnObject GetLeaderboardByScore(string leaderboardUuid, int score)
        {
            // Passes typeof(int) directly. It matches the GetType() call in the callback overload.
            return Backend.GetRequestSender().SendRequest<BackendGuildLeaderboardByScoreReturnObject>(RequestLeaderboardByScore(leaderboardUuid, typeof(int), score.ToString()), true);
        }
        #endregion

        #region long
        /// <summary>
        /// 특정 점수 기준의 길드 순위를 요청합니다.
        /// 서버에 요청하여 특정 점수 기준의 길드 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public void GetLeaderboardByScore(string leaderboardUuid, long score, Backend.BackendCallback<BackendGuildLeaderboardByScoreReturnObject> callback)
        {
            // score.GetType() is long here and selects the long branch of the parser.
            Backend.GetRequestSender().SendRequestAsync(RequestLeaderboardByScore(leaderboardUuid, score.GetType(), score.ToString()), callback, true);
        }

        /// <summary>
        /// 특정 점수 기준의 길드 순위를 요청합니다.
        /// 서버에 요청하여 특정 점수 기준의 길드 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public BackendGuildLeaderboardByScoreReturnObject GetLeaderboardByScore(string leaderboardUuid, long score)
        {
            return Backend.GetRequestSender().SendRequest<BackendGuildLeaderboardByScoreReturnObject>(RequestLeaderboardByScore(leaderboardUuid, typeof(long), score.ToString()), true);
        }
        #endregion

        #region float
        /// <summary>
        /// 특정 점수 기준의 길드 순위를 요청합니다.
        /// 서버에 요청하여 특정 점수 기준의 길드 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public void GetLeaderboardByScore(string leaderboardUuid, float score, Backend.BackendCallback<BackendGuildLeaderboardByScoreReturnObject> callback)
        {
            // score.GetType() is float here and selects the float branch of the parser.
            Backend.GetRequestSender().SendRequestAsync(RequestLeaderboardByScore(leaderboardUuid, score.GetType(), score.ToString()), callback, true);
        }

        /// <summary>
        /// 특정 점수 기준의 길드 순위를 요청합니다.
        /// 서버에 요청하여 특정 점수 기준의 길드 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public BackendGuildLeaderboardByScoreReturnObject GetLeaderboardByScore(string leaderboardUuid, float score)
        {
            return Backend.GetRequestSender().SendRequest<BackendGuildLeaderboardByScoreReturnObject>(RequestLeaderboardByScore(leaderboardUuid, typeof(float), score.ToString()), true);
        }
        #endregion

        #region double
        /// <summary>
        /// 특정 점수 기준의 길드 순위를 요청합니다.
        /// 서버에 요청하여 특정 점수 기준의 길드 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public void GetLeaderboardByScore(string leaderboardUuid, double score, Backend.BackendCallback<BackendGuildLeaderboardByScoreReturnObject> callback)
        {
            // score.GetType() is double here and selects the double branch of the parser.
            Backend.GetRequestSender().SendRequestAsync(RequestLeaderboardByScore(leaderboardUuid, score.GetType(), score.ToString()), callback, true);
        }

        /// <summary>
        /// 특정 점수 기준의 길드 순위를 요청합니다.
        /// 서버에 요청하여 특정 점수 기준의 길드 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public BackendGuildLeaderboardByScoreReturnObject GetLeaderboardByScore(string leaderboardUuid, double score)
        {
            return Backend.GetRequestSender().SendRequest<BackendGuildLeaderboardByScoreReturnObject>(RequestLeaderboardByScore(leaderboardUuid, typeof(double), score.ToString()), true);
        }
        #endregion
        #endregion

        #region Reward
        #region Private

        /// <summary>
        /// 길드 리더보드 보상 조회 요청합니다.
        /// 서버에 요청하여 리더보드 보상 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        private SignedRequest RequestLeaderboardReward(string leaderboardUuid)
        {
            // This builder has no try block. The only check is the empty id, and everything else
            // goes straight to RequestFactory.Create.
            ApiRequest ERROR_AREA = EndpointRegistry.GetGuildLeaderboardReward;
            if (string.IsNullOrEmpty(leaderboardUuid))
            {
                return RequestFactory.CreateValidationErrorRequest(ERROR_AREA, "leaderboardUuid");
            }

            // The id is the only argument. The reward list is identified by the board alone.
            return RequestFactory.CreateAuthorizedRequest(ERROR_AREA, new object[] { leaderboardUuid });
        }
        #endregion

        /// <summary>
        /// 길드 리더보드 보상 조회 요청합니다.
        /// 서버에 요청하여 리더보드 보상 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public void GetLeaderboardReward(string leaderboardUuid, Backend.BackendCallback<BackendLeaderboardRewardReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync(RequestLeaderboardReward(leaderboardUuid), callback, true);
        }

        /// <summary>
        /// 길드 리더보드 보상 조회 요청합니다.
        /// 서버에 요청하여 리더보드 보상 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public BackendLeaderboardRewardReturnObject GetLeaderboardReward(string leaderboardUuid)
        {
            return Backend.GetRequestSender().SendRequest<BackendLeaderboardRewardReturnObject>(RequestLeaderboardReward(leaderboardUuid), true);
        }
        #endregion

        #region LeaderboardList
        /// <summary>
        /// 해당 어카운트와 관련된 리더보드(단, 길드가 등록되어있는 경우)를 검색 요청합니다.
        /// </summary>
        public void GetLeaderboards(Backend.BackendCallback<BackendLeaderboardTableReturnObject> callback)
        {
            // This endpoint takes no parameters, so null is passed as the argument array.
            Backend.GetRequestSender().SendRequestAsync(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetGuildLeaderboards, null), callback, true);
        }

        /// <summary>
        /// 해당 어카운트와 관련된 리더보드(단, 길드가 등록되어있는 경우)를 검색 요청합니다.
        /// </summary>
        public BackendLeaderboardTableReturnObject GetLeaderboards()
        {
            // Same request as the callback version. Both build it fresh on each call.
            return Backend.GetRequestSender().SendRequest<BackendLeaderboardTableReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetGuildLeaderboards, null), true);
        }
        #endregion

        #region MyLeaderboard
        #region Private
        /// <summary>
        /// 내 길드 리더보드 조회를 요청합니다.
        /// 서버에 요청하여 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        private SignedRequest RequestMyLeaderboard(string leaderboardUuid, int gap)
        {
            // Builds the request for the caller's own guild, with gap guild entries around it.
            ApiRequest ERROR_AREA = EndpointRegistry.GetMyGuildLeaderboard;

            try
            {
                if (string.IsNullOrEmpty(leaderboardUuid))
                {
                    return RequestFactory.CreateValidationErrorRequest(ERROR_AREA, "leaderboardUuid");
                }

                // gap 검사
                GroupLeaderboardFunctions.ClampToZeroToTwentyFive(ref gap);


                // Only the board id and gap are sent. The guild is not a parameter, so the server
                // resolves it from the caller.
                return RequestFactory.CreateAuthorizedRequest(ERROR_AREA, new object[] { leaderboardUuid, gap });
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(ERROR_AREA, 400, "BadRequestException", e.Message);
            }
        }
        #endregion

        /// <summary>
        /// 내 길드 리더보드 조회를 요청합니다.
        /// 서버에 요청하여 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public void GetMyLeaderboard(string leaderboardUuid, int gap, Backend.BackendCallback<BackendGuildLeaderboardReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync(RequestMyLeaderboard(leaderboardUuid, gap), callback, true);
        }

        /// <summary>
        /// 내 길드 리더보드 조회를 요청합니다.
        /// 서버에 요청하여 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public BackendGuildLeaderboardReturnObject GetMyLeaderboard(string leaderboardUuid, int gap)
        {
            return Backend.GetRequestSender().SendRequest<BackendGuildLeaderboardReturnObject>(RequestMyLeaderboard(leaderboardUuid, gap), true);
        }

        /// <summary>
        /// 내 길드 리더보드 조회를 요청합니다.
        /// 서버에 요청하여 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public void GetMyLeaderboard(string leaderboardUuid, Backend.BackendCallback<BackendGuildLeaderboardReturnObject> callback)
        {
            // The overloads without gap pass 0, which asks for the guild's own entry with no
            // neighbours.
            GetMyLeaderboard(leaderboardUuid, 0, callback);
        }

        /// <summary>
        /// 내 길드 리더보드 조회를 요청합니다.
        /// 서버에 요청하여 리더보드 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public BackendGuildLeaderboardReturnObject GetMyLeaderboard(string leaderboardUuid)
        {
            return GetMyLeaderboard(leaderboardUuid, 0);
        }
        #endregion

        #region MyLeaderboardByScore
        #region Private
        /// <summary>
        /// 다른 길드의 리더보드 순위 정보를 요청합니다.
        /// 서버에 요청하여 다른 길드 리더보드 순위 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        private SignedRequest RequestOtherGuildLeaderboardPlace(string leaderboardUuid, string guildInDate, int gap)
        {
            // Same shape as the request for the caller's own guild, plus guildInDate to name
            // another guild.
            ApiRequest ERROR_AREA = EndpointRegistry.GetOtherGuildLeaderboardPlace;
            try
            {
                if (string.IsNullOrEmpty(leaderboardUuid))
                {
                    return RequestFactory.CreateValidationErrorRequest(ERROR_AREA, "leaderboardUuid");
                }
                // guildInDate is checked after the board id, so when both are empty the error
                // names leaderboardUuid.
                if (string.IsNullOrEmpty(guildInDate))
                {
                    return RequestFactory.CreateValidationErrorRequest(ERROR_AREA, "guildInDate");
                }
                // gap 검사
                GroupLeaderboardFunctions.ClampToZeroToTwentyFive(ref gap);

                // The arguments go in the order board id, guildInDate, gap, which is the order the
                // endpoint expects from this builder.
                return RequestFactory.CreateAuthorizedRequest(ERROR_AREA, new object[] { leaderboardUuid, guildInDate, gap });

            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(ERROR_AREA, 400, "BadRequestException", e.Message);
            }
        }
        #endregion
        /// <summary>
        /// 다른 길드의 리더보드 순위 정보를 요청합니다.
        /// 서버에 요청하여 다른 길드 리더보드 순위 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public void GetOtherGuildLeaderboardPlace(string leaderboardUuid, string guildInDate, int gap, Backend.BackendCallback<BackendGuildLeaderboardByScoreReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync(RequestOtherGuildLeaderboardPlace(leaderboardUuid, guildInDate, gap), callback, true);
        }

        /// <summary>
        /// 다른 길드의 리더보드 순위 정보를 요청합니다.
        /// 서버에 요청하여 다른 길드 리더보드 순위 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public BackendGuildLeaderboardByScoreReturnObject GetOtherGuildLeaderboardPlace(string leaderboardUuid, string guildInDate, int gap)
        {
            return Backend.GetRequestSender().SendRequest<BackendGuildLeaderboardByScoreReturnObject>(RequestOtherGuildLeaderboardPlace(leaderboardUuid, guildInDate, gap), true);
        }

        /// <summary>
        /// 다른 길드의 리더보드 순위 정보를 요청합니다.
        /// 서버에 요청하여 다른 길드 리더보드 순위 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public void GetOtherGuildLeaderboardPlace(string leaderboardUuid, string guildInDate, Backend.BackendCallback<BackendGuildLeaderboardByScoreReturnObject> callback)
        {
            // The overloads without gap pass 0.
            GetOtherGuildLeaderboardPlace(leaderboardUuid, guildInDate, 0, callback);
        }

        /// <summary>
        /// 다른 길드의 리더보드 순위 정보를 요청합니다.
        /// 서버에 요청하여 다른 길드 리더보드 순위 조회 API를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public BackendGuildLeaderboardByScoreReturnObject GetOtherGuildLeaderboardPlace(string leaderboardUuid, string guildInDate)
        {
            return GetOtherGuildLeaderboardPlace(leaderboardUuid, guildInDate, 0);
        }
        #endregion

        #region PastLeaderboard
        #region Private
        /// <summary>
        /// 과거 Season 길드 리더보드 조회를 요청합니다.
        /// 서버에 요청하여 과거 Season 리더보드 조회 API 를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        private SignedRequest RequestPastLeaderboard(string leaderboardUuid, int limit, int offset)
        {
            // Same checks and argument order as the current-season query, aimed at the past-season
            // endpoint.
            ApiRequest ERROR_AREA = EndpointRegistry.GetGuildPastLeaderboard;
            try
            {
                // leaderboardUuid null 검사
                if (string.IsNullOrEmpty(leaderboardUuid))
                {
                    return RequestFactory.CreateValidationErrorRequest(ERROR_AREA, "leaderboardUuid");
                }

                // limit 검사
                GroupLeaderboardFunctions.NormalizePageSize(ref limit);

                // offset 검사
                GroupLeaderboardFunctions.ClampToNonNegative(ref offset);

                return RequestFactory.CreateAuthorizedRequest(ERROR_AREA, new object[] { leaderboardUuid, limit, offset });

            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(ERROR_AREA, 400, "BadRequestException", e.Message);
            }
        }
        #endregion
        /// <summary>
        /// 과거 Season 길드 리더보드 조회를 요청합니다.
        /// 서버에 요청하여 과거 Season 리더보드 조회 API 를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public void GetPastLeaderboard(string leaderboardUuid, int limit, int offset, Backend.BackendCallback<BackendGuildPastLeaderboardReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync(RequestPastLeaderboard(leaderboardUuid, limit, offset), callback, true);
        }

        /// <summary>
        /// 과거 Season 길드 리더보드 조회를 요청합니다.
        /// 서버에 요청하여 과거 Season 리더보드 조회 API 를 실행할 수 있도록 만들어주는 메서드입니다.
        /// </summary>
        public BackendGuildPastLeaderboardReturnObject GetPastLeaderboard(string leaderboardUuid, int limit = 10, int offset = 0)
        {
            // The blocking overload gets the defaults 10 and 0 from optional parameters. The
            // callback overload has no defaults and needs both values.
            return Backend.GetRequestSender().SendRequest<BackendGuildPastLeaderboardReturnObject>(RequestPastLeaderboard(leaderboardUuid, limit, offset), true);
        }
        #endregion

        #region UpdateRefreshLeaderboard

        /// <summary>
        /// 길드에 대한 정보를 리더 보드에 업데이트하는 요청입니다.
        /// <para/><para/>
        /// 리더보드에 점수 갱신 요청이며, 길드의 info값을 참조합니다.
        /// <para/><para/>
        /// 따라서 갱신할 info 데이터(key, value)를 사전에 Update 해주셔야 합니다.
        /// </summary>
        private SignedRequest RequestUpdateGuildInfoAndRefreshLeaderboard(string uuid, string metaKey, string metaValue)
        {
            // Sends one info key and value for the guild, then refreshes the board from it. The
            // info must already hold this value on the server, as the summary says.
            ApiRequest ERROR_AREA = EndpointRegistry.UpdateGuildInfoAndRefreshLeaderboard;

            try
            {
                if (string.IsNullOrEmpty(uuid))
                {
                    // The parameter is named uuid, but the error names leaderboardUuid so it
                    // matches the other calls.
                    return RequestFactory.CreateValidationErrorRequest(ERROR_AREA, "leaderboardUuid");
                }

                // The body takes the form {"rankData": {"table": "meta", "params": {metaKey:
                // metaValue}}}. For example, key "level" with value 3 gives params {"level": "3"}.
                Param meta = new Param();
                meta.Add("table",    "meta");
                // metaKey is not checked here, and metaValue is always sent as a string.
                meta.Add("params",   new Param().Add(metaKey, metaValue)); // info 내용을 리더보드에 있는 key값과 value값으로 넘겨주세요

                Param param = new Param();
                param.Add("rankData", meta);

                // 업데이트 리더보드
                return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(ERROR_AREA, param.GetValue(), new object[] { uuid });
                
            }
            catch (Exception e)
            {
                // Failures while building the body become a 400 BadRequestException request.
                return RequestFactory.CreateErrorRequest(ERROR_AREA, 400, "BadRequestException", e.Message);
            }
            
            
        }

        /// <summary>
        /// 길드에 대한 정보를 리더 보드에 업데이트하는 요청입니다.
        /// <para/><para/>
        /// 리더보드에 점수 갱신 요청이며, 길드의 info값을 참조합니다.
        /// <para/><para/>
        /// 따라서 갱신할 info 데이터(key, value)를 사전에 Update 해주셔야 합니다.
        /// </summary>
        public void UpdateGuildInfoAndRefreshLeaderboard(string uuid, string metaKey, int metaValue, Backend.BackendCallback<BackendReturnObject> callback)
        {
            // The int and long overloads format with the default ToString. The float and double
            // ones use the invariant culture, so their decimal point is always '.'.
            Backend.GetRequestSender().SendRequestAsync(RequestUpdateGuildInfoAndRefreshLeaderboard(uuid, metaKey, metaValue.ToString()), callback, true);
        }

        /// <summary>
        /// 길드에 대한 정보를 리더 보드에 업데이트하는 요청입니다.
        /// <para/><para/>
        /// 리더보드에 점수 갱신 요청이며, 길드의 info값을 참조합니다.
        /// <para/><para/>
        /// 따라서 갱신할 info 데이터(key, value)를 사전에 Update 해주셔야 합니다.
        /// </summary>
        public BackendReturnObject UpdateGuildInfoAndRefreshLeaderboard(string uuid, string metaKey, int metaValue)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestUpdateGuildInfoAndRefreshLeaderboard(uuid, metaKey, metaValue.ToString()), true);
        }

        /// <summary>
        /// 길드에 대한 정보를 리더 보드에 업데이트하는 요청입니다.
        /// <para/><para/>
        /// 리더보드에 점수 갱신 요청이며, 길드의 info값을 참조합니다.
        /// <para/><para/>
        /// 따라서 갱신할 info 데이터(key, value)를 사전에 Update 해주셔야 합니다.
        /// </summary>
        public void UpdateGuildInfoAndRefreshLeaderboard(string uuid, string metaKey, long metaValue, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync(RequestUpdateGuildInfoAndRefreshLeaderboard(uuid, metaKey, metaValue.ToString()), callback, true);
        }

        /// <summary>
        /// 길드에 대한 정보를 리더 보드에 업데이트하는 요청입니다.
        /// <para/><para/>
        /// 리더보드에 점수 갱신 요청이며, 길드의 info값을 참조합니다.
        /// <para/><para/>
        /// 따라서 갱신할 info 데이터(key, value)를 사전에 Update 해주셔야 합니다.
        /// </summary>
        public BackendReturnObject UpdateGuildInfoAndRefreshLeaderboard(string uuid, string metaKey, long metaValue)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestUpdateGuildInfoAndRefreshLeaderboard(uuid, metaKey, metaValue.ToString()), true);
        }

        /// <summary>
        /// 길드에 대한 정보를 리더 보드에 업데이트하는 요청입니다.
        /// <para/><para/>
        /// 리더보드에 점수 갱신 요청이며, 길드의 info값을 참조합니다.
        /// <para/><para/>
        /// 따라서 갱신할 info 데이터(key, value)를 사전에 Update 해주셔야 합니다.
        /// </summary>
        public void UpdateGuildInfoAndRefreshLeaderboard(string uuid, string metaKey, float metaValue, Backend.BackendCallback<BackendReturnObject> callback)
        {
            // Invariant formatting keeps the decimal separator fixed. For example, 1.5 is sent as
            // "1.5" under any culture.
            Backend.GetRequestSender().SendRequestAsync(RequestUpdateGuildInfoAndRefreshLeaderboard(uuid, metaKey, metaValue.ToString(NumberFormatInfo.InvariantInfo)), callback, true);
        }

        /// <summary>
        /// 길드에 대한 정보를 리더 보드에 업데이트하는 요청입니다.
        /// <para/><para/>
        /// 리더보드에 점수 갱신 요청이며, 길드의 info값을 참조합니다.
        /// <para/><para/>
        /// 따라서 갱신할 info 데이터(key, value)를 사전에 Update 해주셔야 합니다.
        /// </summary>
        public BackendReturnObject UpdateGuildInfoAndRefreshLeaderboard(string uuid, string metaKey, float metaValue)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestUpdateGuildInfoAndRefreshLeaderboard(uuid, metaKey, metaValue.ToString(NumberFormatInfo.InvariantInfo)), true);
        }

        /// <summary>
        /// 길드에 대한 정보를 리더 보드에 업데이트하는 요청입니다.
        /// <para/><para/>
        /// 리더보드에 점수 갱신 요청이며, 길드의 info값을 참조합니다.
        /// <para/><para/>
        /// 따라서 갱신할 info 데이터(key, value)를 사전에 Update 해주셔야 합니다.
        /// </summary>
        public void UpdateGuildInfoAndRefreshLeaderboard(string uuid, string metaKey, double metaValue, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync(RequestUpdateGuildInfoAndRefreshLeaderboard(uuid, metaKey, metaValue.ToString(NumberFormatInfo.InvariantInfo)), callback, true);
        }

        /// <summary>
        /// 길드에 대한 정보를 리더 보드에 업데이트하는 요청입니다.
        /// <para/><para/>
        /// 리더보드에 점수 갱신 요청이며, 길드의 info값을 참조합니다.
        /// <para/><para/>
        /// 따라서 갱신할 info 데이터(key, value)를 사전에 Update 해주셔야 합니다.
        /// </summary>
        public BackendReturnObject UpdateGuildInfoAndRefreshLeaderboard(string uuid, string metaKey, double metaValue)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestUpdateGuildInfoAndRefreshLeaderboard(uuid, metaKey, metaValue.ToString(NumberFormatInfo.InvariantInfo)), true);
        }

        /// <summary>
        /// 길드에 대한 정보를 리더 보드에 업데이트하는 요청입니다.
        /// <para/><para/>
        /// 리더보드에 점수 갱신 요청이며, 길드의 goods값을 참조합니다.
        /// <para/><para/>
        /// 따라서 갱신될 길드의 goods 데이터는 get / use 요청을 통해 미리 반영되어 있어야 합니다.
        /// </summary>
        private SignedRequest RequestUpdateMyGuildGoodsAndRefreshLeaderboard(string leaderboardUuid, goodsType goodsType, GoodsUse goodsUse, Type type, string goodsValue)
        {
            // Sends a donate or use record for one goods slot and refreshes the board from the
            // guild's goods. The goods change itself must already be applied through get or use
            // requests.
            ApiRequest ERROR_AREA = EndpointRegistry.UpdateMyGuildGoodsAndRefreshLeaderboard;

            try
            {
                // An empty board id stops here, before any goods parsing.
                if (string.IsNullOrEmpty(leaderboardUuid))
                {
                    return RequestFactory.CreateValidationErrorRequest(ERROR_AREA, "leaderboardUuid");
                }
                else
                {
                    Param goods = new Param();
                    goods.Add("table", "goods");

                    Param param = new Param();
                    try
                    {
                        // GoodsUse.Give maps to "donate". Every other GoodsUse value maps to
                        // "use".
                        if (goodsUse == GoodsUse.Give)
                            goods.Add("type", "donate");
                        else
                            goods.Add("type", "use");


                        // The value comes as a string tagged with its type, so one builder serves
                        // all four numeric overloads. Integer types are parsed with
                        // NumberStyles.Integer and the invariant culture.
                        if (type == typeof(int))
                        {
                            int value = int.Parse(goodsValue, NumberStyles.Integer, CultureInfo.InvariantCulture);

                            // Negative input is refused, so the sign is always decided by goodsUse
                            // and never by the caller. Zero is accepted.
                            if (value < 0)
                                return RequestFactory.CreateErrorRequest(ERROR_AREA, 400, "ValidationException", "value can not be negative");

                            // The value is re-formatted after parsing, so the string sent is in
                            // canonical invariant form and not the caller's text.
                            string valueStr = value.ToString(NumberFormatInfo.InvariantInfo);

                            // The key is the goodsType enum name. Give 5 sends "5", and use 5
                            // sends "-5".
                            if (goodsUse == GoodsUse.Give)
                                param.Add(goodsType.ToString(), valueStr);
                            else
                                param.Add(goodsType.ToString(), "-" + valueStr);

                        }
                        else if (type == typeof(long))
                        {
                            // Same rules as the int branch, parsed as a long.
                            long value = long.Parse(goodsValue, NumberStyles.Integer, CultureInfo.InvariantCulture);
                            if (value < 0)
                                return RequestFactory.CreateErrorRequest(ERROR_AREA, 400, "ValidationException", "value can not be negative");

                            string valueStr = value.ToString(NumberFormatInfo.InvariantInfo);
                            if (goodsUse == GoodsUse.Give)
                                param.Add(goodsType.ToString(), valueStr);
                            else
                                param.Add(goodsType.ToString(), "-" + valueStr);

                        }
                        else if (type == typeof(float))
                        {
                            // float and double are parsed with NumberStyles.Float, so exponent
                            // input is also accepted before re-formatting.
                            float value = float.Parse(goodsValue, NumberStyles.Float, CultureInfo.InvariantCulture);
                            if (value < 0)
                                return RequestFactory.CreateErrorRequest(ERROR_AREA, 400, "ValidationException", "value can not be negative");

                            // Re-formatted with NumberFormatter.FormatFloat, the same formatter
                            // the float and double overloads use to build the input.
                            string valueStr = NumberFormatter.FormatFloat(value);

                            if (goodsUse == GoodsUse.Give)
                                param.Add(goodsType.ToString(), valueStr);
                            else
                                param.Add(goodsType.ToString(), "-" + valueStr);
                        }
                        else if (type == typeof(double))
                        {
                            // Same rules as the float branch, on a double.
                            double value = double.Parse(goodsValue, NumberStyles.Float, CultureInfo.InvariantCulture);
                            if (value < 0)
                                return RequestFactory.CreateErrorRequest(ERROR_AREA, 400, "ValidationException", "value can not be negative");
                            string valueStr = NumberFormatter.FormatDouble(value);
                            if (goodsUse == GoodsUse.Give)
                                param.Add(goodsType.ToString(), valueStr);
                            else
                                param.Add(goodsType.ToString(), "-" + valueStr);
                        }
                        else
                        {
                            // Any other type is refused with a 400 ValidationException.
                            return RequestFactory.CreateErrorRequest(ERROR_AREA, 400, "ValidationException", goodsValue + " can not change to " + type.ToString() + ".\n" + type.ToString() + " not support.");
                        }
                    }
                    catch (Exception e)
                    {
                        // The inner catch turns parse failures into a ValidationException. The
                        // outer catch below reports other build failures as a BadRequestException.
                        return RequestFactory.CreateErrorRequest(ERROR_AREA, 400, "ValidationException", goodsValue + " can not change to " + type.ToString() + ".\n" + e.Message);
                    }

                    // For example, donating 5 of a goods type gives {"rankData": {"table":
                    // "goods", "type": "donate", "params": {"<goodsType name>": "5"}}}.
                    goods.Add("params", param);

                    Param rankData = new Param();
                    rankData.Add("rankData", goods);

                    // As with the info update, the body is a SortedList and the board id goes in
                    // the path arguments.
                    return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(ERROR_AREA, rankData.GetValue(), new object[] { leaderboardUuid });
                }
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(ERROR_AREA, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// 길드에 대한 정보를 리더 보드에 업데이트하는 요청입니다.
        /// 리더보드에 점수 갱신 요청이며, 길드의 goods값을 참조합니다.
        /// 따라서 갱신될 길드의 goods 데이터는 get / use 요청을 통해 미리 반영되어 있어야 합니다.
        /// </summary>
        public void UpdateMyGuildGoodsAndRefreshLeaderboard(string leaderboardUuid, goodsType goodsType, GoodsUse goodsUse, int value, Backend.BackendCallback<BackendReturnObject> callback)
        {
            // The int overloads format with the invariant culture to match the invariant parse in
            // the builder.
            Backend.GetRequestSender().SendRequestAsync(RequestUpdateMyGuildGoodsAndRefreshLeaderboard(leaderboardUuid, goodsType, goodsUse, value.GetType(), value.ToString(NumberFormatInfo.InvariantInfo)), callback, true);
        }

        /// <summary>
        /// 길드에 대한 정보를 리더 보드에 업데이트하는 요청입니다.
        /// 리더보드에 점수 갱신 요청이며, 길드의 goods값을 참조합니다.
        /// 따라서 갱신될 길드의 goods 데이터는 get / use 요청을 통해 미리 반영되어 있어야 합니다.
        /// </summary>
        public BackendReturnObject UpdateMyGuildGoodsAndRefreshLeaderboard(string leaderboardUuid, goodsType goodsType, GoodsUse goodsUse, int value)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestUpdateMyGuildGoodsAndRefreshLeaderboard(leaderboardUuid, goodsType, goodsUse, value.GetType(), value.ToString(NumberFormatInfo.InvariantInfo)), true);
        }

        /// <summary>
        /// 길드에 대한 정보를 리더 보드에 업데이트하는 요청입니다.
        /// 리더보드에 점수 갱신 요청이며, 길드의 goods값을 참조합니다.
        /// 따라서 갱신될 길드의 goods 데이터는 get / use 요청을 통해 미리 반영되어 있어야 합니다.
        /// </summary>
        public void UpdateMyGuildGoodsAndRefreshLeaderboard(string leaderboardUuid, goodsType goodsType, GoodsUse goodsUse, long value, Backend.BackendCallback<BackendReturnObject> callback)
        {
            // The long overloads use the default ToString while the builder parses with the
            // invariant culture, so the two must agree for the value to parse.
            Backend.GetRequestSender().SendRequestAsync(RequestUpdateMyGuildGoodsAndRefreshLeaderboard(leaderboardUuid, goodsType, goodsUse, value.GetType(), value.ToString()), callback, true);
        }

        /// <summary>
        /// 길드에 대한 정보를 리더 보드에 업데이트하는 요청입니다.
        /// 리더보드에 점수 갱신 요청이며, 길드의 goods값을 참조합니다.
        /// 따라서 갱신될 길드의 goods 데이터는 get / use 요청을 통해 미리 반영되어 있어야 합니다.
        /// </summary>
        public BackendReturnObject UpdateMyGuildGoodsAndRefreshLeaderboard(string leaderboardUuid, goodsType goodsType, GoodsUse goodsUse, long value)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestUpdateMyGuildGoodsAndRefreshLeaderboard(leaderboardUuid, goodsType, goodsUse, value.GetType(), value.ToString()), true);
        }

        /// <summary>
        /// 길드에 대한 정보를 리더 보드에 업데이트하는 요청입니다.
        /// 리더보드에 점수 갱신 요청이며, 길드의 goods값을 참조합니다.
        /// 따라서 갱신될 길드의 goods 데이터는 get / use 요청을 통해 미리 반영되어 있어야 합니다.
        /// </summary>
        public void UpdateMyGuildGoodsAndRefreshLeaderboard(string leaderboardUuid, goodsType goodsType, GoodsUse goodsUse, float value, Backend.BackendCallback<BackendReturnObject> callback)
        {
            // The float and double overloads format with FormatFloat / FormatDouble, and the builder parses
            // that string and formats it again the same way.
            Backend.GetRequestSender().SendRequestAsync(RequestUpdateMyGuildGoodsAndRefreshLeaderboard(leaderboardUuid, goodsType, goodsUse, value.GetType(), NumberFormatter.FormatFloat(value)), callback, true);
        }

        /// <summary>
        /// 길드에 대한 정보를 리더 보드에 업데이트하는 요청입니다.
        /// 리더보드에 점수 갱신 요청이며, 길드의 goods값을 참조합니다.
        /// 따라서 갱신될 길드의 goods 데이터는 get / use 요청을 통해 미리 반영되어 있어야 합니다.
        /// </summary>
        public BackendReturnObject UpdateMyGuildGoodsAndRefreshLeaderboard(string leaderboardUuid, goodsType goodsType, GoodsUse goodsUse, float value)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestUpdateMyGuildGoodsAndRefreshLeaderboard(leaderboardUuid, goodsType, goodsUse, value.GetType(), NumberFormatter.FormatFloat(value)), true);
        }

        /// <summary>
        /// 길드에 대한 정보를 리더 보드에 업데이트하는 요청입니다.
        /// 리더보드에 점수 갱신 요청이며, 길드의 goods값을 참조합니다.
        /// 따라서 갱신될 길드의 goods 데이터는 get / use 요청을 통해 미리 반영되어 있어야 합니다.
        /// </summary>
        public void UpdateMyGuildGoodsAndRefreshLeaderboard(string leaderboardUuid, goodsType goodsType, GoodsUse goodsUse, double value, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync(RequestUpdateMyGuildGoodsAndRefreshLeaderboard(leaderboardUuid, goodsType, goodsUse, value.GetType(), NumberFormatter.FormatDouble(value)), callback, true);
        }

        /// <summary>
        /// 길드에 대한 정보를 리더 보드에 업데이트하는 요청입니다.
        /// 리더보드에 점수 갱신 요청이며, 길드의 goods값을 참조합니다.
        /// 따라서 갱신될 길드의 goods 데이터는 get / use 요청을 통해 미리 반영되어 있어야 합니다.
        /// </summary>
        public BackendReturnObject UpdateMyGuildGoodsAndRefreshLeaderboard(string leaderboardUuid, goodsType goodsType, GoodsUse goodsUse, double value)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestUpdateMyGuildGoodsAndRefreshLeaderboard(leaderboardUuid, goodsType, goodsUse, value.GetType(), NumberFormatter.FormatDouble(value)), true);
        }
        #endregion
    }
}
