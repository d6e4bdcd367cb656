/*
 * Guild leaderboard operations, offered on one shared instance, each in a blocking form that
 * returns a BackendReturnObject and a callback form that returns nothing. Reads are handed
 * straight to Backend.NewFunctions.Leaderboard.Guild. Writes for guild metadata and guild goods
 * are built here: a private builder checks the input, packs it into a nested Param body under
 * "rankData" and returns a SignedRequest. The public method then sends that request through
 * Backend.GetRequestSender().
 */
using BackEnd.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Api;
using BackendRequests;
using RequestBuilders;

namespace BackEnd.Functions
{
    /// <summary>
    /// Declares no fields, so each call works only from its arguments and the Backend facade; the
    /// only instance comes from the Singleton&lt;GuildRank&gt; base.
    /// </summary>
    public class GuildRank : Singleton<GuildRank>
    {
        /// <summary>
        /// Obsolete with its second argument true makes any compiled reference to this member a
        /// compile error, not a warning. EditorBrowsable Never hides it from code completion. Every
        /// public member below carries the same pair, so none of them can be called from newly
        /// compiled code.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public BackendReturnObject GetRankTableList()
        {
            // Returns the facade's result object as is; nothing is checked or added on the way.
            return Backend.NewFunctions.Leaderboard.Guild.GetAllLeaderboards();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public void GetRankTableList(Backend.BackendCallback callback)
        {
            // The lambda only relays the facade's result to the caller's callback, so the caller
            // sees exactly what the facade produced. If callback is null, the
            // NullReferenceException comes when the result is relayed, not when this method is
            // called.
            Backend.NewFunctions.Leaderboard.Guild.GetAllLeaderboards(afterCallback =>
            {
                callback(afterCallback);
            });
        }

        // GetRankList

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public BackendReturnObject GetRankList(string rankUuid)
        {
            // Unlike the update builders further down, rankUuid is not checked for null or empty
            // here; that is left to the facade.
            return Backend.NewFunctions.Leaderboard.Guild.GetLeaderboard(rankUuid);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public BackendReturnObject GetRankList(string rankUuid, int limit)
        {
            // limit is forwarded without any range check, so zero or negative values reach the
            // facade unchanged.
            return Backend.NewFunctions.Leaderboard.Guild.GetLeaderboard(rankUuid, limit);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public BackendReturnObject GetRankList(string rankUuid, int limit, int offset)
        {
            // limit and offset are forwarded in the same order as received; swapping them at a
            // call site compiles silently because both are int.
            return Backend.NewFunctions.Leaderboard.Guild.GetLeaderboard(rankUuid, limit, offset);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public void GetRankList(string rankUuid, Backend.BackendCallback callback)
        {
            // Each callback overload mirrors the blocking overload with the same leading arguments
            // and only adds the callback at the end.
            Backend.NewFunctions.Leaderboard.Guild.GetLeaderboard(rankUuid, afterCallback =>
            {
                callback(afterCallback);
            });
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public void GetRankList(string rankUuid, int limit, Backend.BackendCallback callback)
        {
            // Same relay pattern as above: the callback gets the facade's result unchanged.
            Backend.NewFunctions.Leaderboard.Guild.GetLeaderboard(rankUuid, limit, afterCallback =>
            {
                callback(afterCallback);
            });
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public void GetRankList(string rankUuid, int limit, int offset, Backend.BackendCallback callback)
        {
            // The four-argument callback form matches GetRankList(rankUuid, limit, offset) above
            // in argument order.
            Backend.NewFunctions.Leaderboard.Guild.GetLeaderboard(rankUuid, limit, offset, afterCallback =>
            {
                callback(afterCallback);
            });
        }


        // GetMyRank using token

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public BackendReturnObject GetMyGuildRank(string rankUuid)
        {
            // Takes no guild identifier, unlike GetGuildRank below, so which guild's place is
            // returned is decided inside the facade rather than by an argument here.
            return Backend.NewFunctions.Leaderboard.Guild.GetMyLeaderboard(rankUuid);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public BackendReturnObject GetMyGuildRank(string rankUuid, int gap)
        {
            // gap is forwarded as given next to rankUuid; no default or range check is applied in
            // this class.
            return Backend.NewFunctions.Leaderboard.Guild.GetMyLeaderboard(rankUuid, gap);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public void GetMyGuildRank(string rankUuid, Backend.BackendCallback callback)
        {
            // Callback form of the one-argument lookup; the result is relayed untouched.
            Backend.NewFunctions.Leaderboard.Guild.GetMyLeaderboard(rankUuid, afterCallback =>
            {
                callback(afterCallback);
            });
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public void GetMyGuildRank(string rankUuid, int gap, Backend.BackendCallback callback)
        {
            // Callback form with gap; argument order matches the blocking overload above it.
            Backend.NewFunctions.Leaderboard.Guild.GetMyLeaderboard(rankUuid, gap, afterCallback =>
            {
                callback(afterCallback);
            });
        }


        // GetRank using InDate

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public BackendReturnObject GetGuildRank(string rankUuid, string guildIndate)
        {
            // This overload fills in a gap of 0, so GetGuildRank(u, d) sends the same call as
            // GetGuildRank(u, d, 0); both reach GetOtherGuildLeaderboardPlace.
            return Backend.NewFunctions.Leaderboard.Guild.GetOtherGuildLeaderboardPlace(rankUuid, guildIndate, 0);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public BackendReturnObject GetGuildRank(string rankUuid, string guildIndate, int gap)
        {
            // guildIndate picks the guild to look up, in contrast to GetMyGuildRank, which takes
            // no guild argument.
            return Backend.NewFunctions.Leaderboard.Guild.GetOtherGuildLeaderboardPlace(rankUuid, guildIndate, gap);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public void GetGuildRank(string rankUuid, string guildIndate, Backend.BackendCallback callback)
        {
            // The callback form without gap also fills in 0, matching the blocking overload at the
            // top of this group.
            Backend.NewFunctions.Leaderboard.Guild.GetOtherGuildLeaderboardPlace(rankUuid, guildIndate, 0, afterCallback =>
            {
                callback(afterCallback);
            });
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public void GetGuildRank(string rankUuid, string guildIndate, int gap, Backend.BackendCallback callback)
        {
            // The full callback form passes gap through instead of the fixed 0.
            Backend.NewFunctions.Leaderboard.Guild.GetOtherGuildLeaderboardPlace(rankUuid, guildIndate, gap, afterCallback =>
            {
                callback(afterCallback);
            });
        }


        // GetRankList using score

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public BackendReturnObject GetRankListByScore(string rankUuid, int score)
        {
            // int and long score overloads both exist, so the compiler picks this one for an int
            // argument. A score beyond int range, such as 3,000,000,000, must be a long and goes
            // to the next overload.
            return Backend.NewFunctions.Leaderboard.Guild.GetLeaderboardByScore(rankUuid, score);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public BackendReturnObject GetRankListByScore(string rankUuid, long score)
        {
            // The long overload forwards score without narrowing, so large values keep their full
            // range on the way to the facade.
            return Backend.NewFunctions.Leaderboard.Guild.GetLeaderboardByScore(rankUuid, score);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public void GetRankListByScore(string rankUuid, int score, Backend.BackendCallback callback)
        {
            // Callback form for int scores; the result is relayed unchanged.
            Backend.NewFunctions.Leaderboard.Guild.GetLeaderboardByScore(rankUuid, score, afterCallback =>
            {
                callback(afterCallback);
            });
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public void GetRankListByScore(string rankUuid, long score, Backend.BackendCallback callback)
        {
            // Callback form for long scores, otherwise identical to the int version.
            Backend.NewFunctions.Leaderboard.Guild.GetLeaderboardByScore(rankUuid, score, afterCallback =>
            {
                callback(afterCallback);
            });
        }

        //update

        SignedRequest UpdateGuildMetaDataFunction(string rankUuid, string metaKey, object value)
        {
            // Builds, but does not send, the signed request for a metadata update. All eight
            // public UpdateGuildMetaData overloads share this body and differ only in the numeric
            // type of value and in sync or async sending.
            var apiRequest = EndpointRegistry.UpdateGuildMetaData;

            // Any exception while building the body or the request is caught below and returned as
            // an error request, so this method always hands back a SignedRequest and never throws
            // to its callers.
            try
            {
                // Rejects null and the empty string alike, before any body is built;
                // whitespace-only text passes this check.
                if (string.IsNullOrEmpty(rankUuid))
                {
                    // The error request carries status 400 and the code "ValidationException", and
                    // it is still returned to the caller to be sent like a normal request.
                    return RequestFactory.CreateErrorRequest(apiRequest, 400, "ValidationException", "rankUuid is null or empty");
                }

                // metaKey and value are not checked; whatever key is given becomes the single
                // entry of the params object.
                Param metaData = new Param();
                metaData.Add(metaKey, value);

                // The middle layer names the target table "meta" and nests the key/value pair
                // under "params".
                Param param = new Param();
                param.Add("table", "meta");
                param.Add("params", metaData);

                // Resulting body for metaKey "level" and value 3: {"rankData": {"table": "meta",
                // "params": {"level": 3}}}.
                Param updateData = new Param();
                updateData.Add("rankData", param);

                // rankUuid is passed separately in the object array, not inside the body, and
                // GetValue turns the nested Param into the body object handed to the factory.
                return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(apiRequest, updateData.GetValue(), new object[] { rankUuid });
            }
            catch (Exception e)
            {
                // Any exception becomes a 400 "BadRequestException" error request that carries the
                // exception's message text.
                return RequestFactory.CreateErrorRequest(apiRequest, 400, "BadRequestException", e.Message);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public BackendReturnObject UpdateGuildMetaData(string rankUuid, string metaKey, long value)
        {
            // The long, int, double and float overloads all box value into object for the same
            // builder, so the numeric type chosen at the call site is what goes into the body.
            var funcParam = UpdateGuildMetaDataFunction(rankUuid, metaKey, value);
            // Sends whatever the builder returned, including a validation error request,
            // synchronously; true is passed to every send in this class.
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(funcParam, true);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public BackendReturnObject UpdateGuildMetaData(string rankUuid, string metaKey, int value)
        {
            var funcParam = UpdateGuildMetaDataFunction(rankUuid, metaKey, value);
            // The int overload shares the builder and the synchronous send with the long overload
            // above.
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(funcParam, true);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public BackendReturnObject UpdateGuildMetaData(string rankUuid, string metaKey, double value)
        {
            var funcParam = UpdateGuildMetaDataFunction(rankUuid, metaKey, value);
            // The double overload likewise; only the boxed value type differs.
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(funcParam, true);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public BackendReturnObject UpdateGuildMetaData(string rankUuid, string metaKey, float value)
        {
            var funcParam = UpdateGuildMetaDataFunction(rankUuid, metaKey, value);
            // The float overload follows the same path as the three above.
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(funcParam, true);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public void UpdateGuildMetaData(string rankUuid, string metaKey, long value, Backend.BackendCallback callback)
        {
            var funcParam = UpdateGuildMetaDataFunction(rankUuid, metaKey, value);
            // Async send of the built request; the lambda relays the sender's result to the
            // caller's callback unchanged.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(funcParam, afterCallback =>
            {
                callback(afterCallback);
            }, true);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public void UpdateGuildMetaData(string rankUuid, string metaKey, int value, Backend.BackendCallback callback)
        {
            var funcParam = UpdateGuildMetaDataFunction(rankUuid, metaKey, value);
            // Callback form for int values; same builder, same async send.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(funcParam, afterCallback =>
            {
                callback(afterCallback);
            }, true);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public void UpdateGuildMetaData(string rankUuid, string metaKey, double value, Backend.BackendCallback callback)
        {
            var funcParam = UpdateGuildMetaDataFunction(rankUuid, metaKey, value);
            // Callback form for double values.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(funcParam, afterCallback =>
            {
                callback(afterCallback);
            }, true);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public void UpdateGuildMetaData(string rankUuid, string metaKey, float value, Backend.BackendCallback callback)
        {
            var funcParam = UpdateGuildMetaDataFunction(rankUuid, metaKey, value);
            // Callback form for float values, the last of the metadata overloads.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(funcParam, afterCallback =>
            {
                callback(afterCallback);
            }, true);
        }

        #region Guild Goods

        /// <summary>
        /// Builds the signed request for changing a guild goods amount; both ContributeGuildGoods
        /// and UseGuildGoods, blocking and callback, go through here and differ only in the action
        /// passed.
        /// </summary>
        SignedRequest UpdateGuildGoodsFunction(string rankUuid, goodsType goodsType, GoodsEnums.GoodsAction type, int value)
        {
            var apiRequest = EndpointRegistry.ContributeGuildGoods;

            try
            {
                // Same empty-id rule as the metadata builder: null or "" yields a 400
                // "ValidationException" request instead of a body.
                if (string.IsNullOrEmpty(rankUuid))
                {
                    return RequestFactory.CreateErrorRequest(apiRequest, 400, "ValidationException", "rankUuid is null or empty");
                }
                // Zero and negative amounts are refused, so callers always pass a positive count
                // and the action alone decides the direction.
                if(value <= 0)
                {
                    // Uses the code "PreconditionFailed", unlike the empty-id case, so callers can
                    // tell the two rejections apart.
                    return RequestFactory.CreateErrorRequest(apiRequest, 400, "PreconditionFailed", "value only allow more than 0");
                }

                Param param = new Param();
                param.Add("table", "goods");
                // The action's ToString text is sent as "type" next to the signed amount, so the
                // body names the action as well as carrying the sign.
                param.Add("type", type.ToString());
                
                Param goodsData = new Param();
                // A use turns the amount negative: UseGuildGoods(u, g, 5) sends -5, while
                // ContributeGuildGoods(u, g, 5) sends 5. Because value is already known to be
                // above 0, negating it cannot overflow.
                if (type == GoodsEnums.GoodsAction.use)
                {
                    value = -value;
                }
                // The goods entry is keyed by goodsType's ToString text, holding the signed
                // amount.
                goodsData.Add(goodsType.ToString(), value);
                param.Add("params", goodsData);

                Param updateData = new Param();
                // Resulting body for a use of 5: {"rankData": {"table": "goods", "type": <action
                // text>, "params": {<goods text>: -5}}}.
                updateData.Add("rankData", param);

                // As with metadata, rankUuid travels in the object array beside the body, not
                // inside it.
                return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(apiRequest, updateData.GetValue(), new object[] { rankUuid });
            }
            catch (Exception e)
            {
                // Exceptions here are converted the same way as in the metadata builder, into a
                // 400 "BadRequestException" request.
                return RequestFactory.CreateErrorRequest(apiRequest, 400, "BadRequestException", e.Message);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public BackendReturnObject ContributeGuildGoods(string rankUuid, goodsType goodsType, int value)
        {
            // Donate keeps value positive in the body; the request is sent synchronously.
            var funcParam = UpdateGuildGoodsFunction(rankUuid, goodsType, GoodsEnums.GoodsAction.donate, value);
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(funcParam, true);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public BackendReturnObject UseGuildGoods(string rankUuid, goodsType goodsType, int value)
        {
            // Use makes the builder negate value before sending.
            var funcParam = UpdateGuildGoodsFunction(rankUuid, goodsType, GoodsEnums.GoodsAction.use, value);
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(funcParam, true);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public void ContributeGuildGoods(string rankUuid, goodsType goodsType, int value, Backend.BackendCallback callback)
        {
            // Callback form of donating; the sender's result is relayed unchanged.
            var funcParam = UpdateGuildGoodsFunction(rankUuid, goodsType, GoodsEnums.GoodsAction.donate, value);
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(funcParam, afterCallback =>
            {
                callback(afterCallback);
            }, true);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public void UseGuildGoods(string rankUuid, goodsType goodsType, int value, Backend.BackendCallback callback)
        {
            // Callback form of using goods; same negation through the builder.
            var funcParam = UpdateGuildGoodsFunction(rankUuid, goodsType, GoodsEnums.GoodsAction.use, value);
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(funcParam, afterCallback =>
            {
                callback(afterCallback);
            }, true);
        }
        #endregion // Guild Goods
        #region RankReward

        /// <summary>
        /// Reward lookups bypass the local builders and go straight to the facade, like the other
        /// reads.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public BackendReturnObject GetRankRewardList(string rankUuid)
        {
            return Backend.NewFunctions.Leaderboard.Guild.GetLeaderboardReward(rankUuid);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public void GetRankRewardList(string rankUuid, Backend.BackendCallback callback)
        {
            // Callback form; the result reaches the caller unchanged.
            Backend.NewFunctions.Leaderboard.Guild.GetLeaderboardReward(rankUuid, afterCallback =>
            {
                callback(afterCallback);
            });
        }

        #region pastRank

        /// <summary>
        /// The defaults limit 10 and offset 0 apply only to this blocking form; the callback form
        /// below requires both values explicitly.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public BackendReturnObject GetPastRankList(string rankUuid, int limit = 10, int offset = 0)
        {
            return Backend.NewFunctions.Leaderboard.Guild.GetPastLeaderboard(rankUuid, limit, offset);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Leaderboard service documentation: https://docs.leaderboard-sdk.example/sdk-docs/base/leaderboard/guild/get-leaderboard/", true)]
        public void GetPastRankList(string rankUuid, int limit, int offset, Backend.BackendCallback callback)
        {
            // Forwards limit and offset in the same order as the blocking form and relays the
            // result to the callback.
            Backend.NewFunctions.Leaderboard.Guild.GetPastLeaderboard(rankUuid, limit, offset, afterCallback =>
            {
                callback(afterCallback);
            });
        }

        #endregion //pastRank

        #endregion //RankReward
    }
    
}
