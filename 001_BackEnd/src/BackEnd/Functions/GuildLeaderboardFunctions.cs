/*
 * Sends signed requests to the guild leaderboard endpoints and turns their JSON replies into lists
 * of plain item objects. Every public operation has two forms: a callback form that passes the
 * request to SendRequestAsync, and a blocking form that returns the result of SendRequest. Several
 * operations share a private Make…MethodAndParam builder. These builders clamp or check the
 * arguments and catch their own exceptions, returning an error request with status 400 instead of
 * throwing. The nested return-object classes extend BackendReturnObject, and their list getters
 * log any parsing exception and return whatever they collected. The update operations send a
 * "rankData" body that carries either a guild metadata value or a donated or used amount of goods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Api;
using BackendRequests;
using NumberFormatting;
using DebugLogging;
using RequestBuilders;

namespace BackEnd.Functions
{
    /// <summary>
    /// Holds no fields of its own. Every operation builds a new request from its arguments, so
    /// calls share no state here; any caching lives in the returned objects.
    /// </summary>
    public class GuildLeaderboardFunctions : Utils.Singleton<GuildLeaderboardFunctions>
    {
        #region Get All Leaderboards Method

        /// <summary>
        /// Describes one guild leaderboard definition as it appears in the table-list reply. The
        /// string fields are copied verbatim from the JSON. Optional parts that the reply omits
        /// keep their defaults: initializationTime stays null, the two DateTime fields stay
        /// DateTime.MinValue, and the extra-data pair stays null.
        /// </summary>
        public class BackendGuildLeaderboardTableItem
        {
            public string rankType;                 //예) Amount, Recently, Assent
            public string date;                     //예) 20190822
            public string uuid;                     //예) 20190822_Ascent_Point
            public string order;                    //예) desc, asc
            public string initializationTime;
            public bool isReset;                    //예) false
            public string title;                    //예) 추카추카_금액
            public string table;                    //예) money
            public string column;                   //예) money
            /// <summary>
            /// Filled by DateTime.Parse. A string ending in "Z", like the example above, comes back
            /// converted to local time, so the hour may differ from the one in the JSON.
            /// </summary>
            public DateTime rankStartDateAndTime;   //예) 2021-12-02T11:00:00.000Z
            public DateTime rankEndDateAndTime;     //예) 2021-12-03T10:59:59.000Z
            /// <summary>
            /// Assigned only together with extraDataType. The two are both null or both set, and
            /// ToString relies on this pairing.
            /// </summary>
            public string extraDataColumn;          //예) level  
            public string extraDataType;            //예) integer

            /// <summary>
            /// Prints one "name: value" line per field. The date pair and the extra-data pair are
            /// printed only when ParseFromJson actually filled them.
            /// </summary>
            public override string ToString()
            {
                StringBuilder str = new StringBuilder();
                str.AppendLine("rankType: " + this.rankType);
                str.AppendLine("date: " + this.date);
                str.AppendLine("uuid: " + this.uuid);
                str.AppendLine("order: " + this.order);
                str.AppendLine("initializationTime: " + this.initializationTime);
                str.AppendLine($"isReset: {this.isReset}");
                str.AppendLine("title: " + this.title);
                str.AppendLine("table: " + this.table);
                str.AppendLine("column: " + this.column);

                // DateTime.MinValue works as "not present" because ParseFromJson assigns both
                // dates only when rankStartDateAndTime exists. The end date is therefore printed
                // under the start date's check.
                if (this.rankStartDateAndTime != DateTime.MinValue)
                {
                    str.AppendLine($"rankStartDateAndTime: {this.rankStartDateAndTime}");
                    str.AppendLine($"rankEndDateAndTime: {this.rankEndDateAndTime}");
                }
                // A null extraDataColumn means the reply had no extra-data keys, so the type line
                // is skipped with it.
                if (this.extraDataColumn != null)
                {
                    str.AppendLine("extraDataColumn: " + this.extraDataColumn);
                    str.AppendLine("extraDataType: " + this.extraDataType);
                }
                return str.ToString();
            }
        }

        /// <summary>
        /// Reply wrapper for GetAllLeaderboards. The caller reads the parsed definitions through
        /// GetReturnValueByGuildLeaderboardTableList.
        /// </summary>
        public class BackendGuildLeaderboardTableReturnObject : BackendReturnObject
        {
            /// <summary>
            /// Never returns null. A failed reply gives an empty list. A parsing exception gives
            /// the definitions added before the failure, and the error is logged.
            /// </summary>
            public List<BackendGuildLeaderboardTableItem> GetReturnValueByGuildLeaderboardTableList()
            {
                List<BackendGuildLeaderboardTableItem> resultList = new List<BackendGuildLeaderboardTableItem>();
                try
                {
                    if (!this.IsSuccess())
                        return resultList;

                    // The reply may hold a single definition under a "row" key or several under
                    // rows. The raw JSON is checked for "row" first. If it is there, one item is
                    // built from the unmarshalled "row" object. Otherwise each unmarshalled row
                    // becomes an item in order.
                    if (this.GetJson().ContainsKey("row"))
                    {
                        resultList.Add(ParseFromJson(GetUnmarshalledJson()["row"]));
                    }
                    else
                    {
                        foreach(LitJson.JsonData item in this.GetUnmarshalledJsonRows())
                        {
                            resultList.Add(ParseFromJson(item));
                        }
                    }
                }
                catch (Exception err)
                {
                    // If the third of five rows throws while being parsed, the list still holds
                    // the first two items and the remaining rows are skipped. The message gets
                    // this method's name as a prefix.
                    Logger.LogErrorMessage("GetGuildLeaderboardTableList : " + err.Message);
                }
                return resultList;
            }

            /// <summary>
            /// The keys rankType, date, uuid, order, isReset, title, table and column are read
            /// without a presence check. Any exception from a missing or malformed value propagates
            /// to the caller's try block. Only initializationTime, the date pair and the extra-data
            /// pair are checked with ContainsKey first.
            /// </summary>
            private BackendGuildLeaderboardTableItem ParseFromJson(LitJson.JsonData data)
            {
                BackendGuildLeaderboardTableItem backendRanking = new BackendGuildLeaderboardTableItem();

                backendRanking.rankType = data["rankType"].ToString();
                backendRanking.date = data["date"].ToString();
                backendRanking.uuid = data["uuid"].ToString();
                backendRanking.order = data["order"].ToString();
                if (data.ContainsKey("initializationTime"))
                {
                    backendRanking.initializationTime = data["initializationTime"].ToString();
                }
                // bool.Parse ignores case and surrounding whitespace, so "true" and "False" both
                // work. Any other text throws a FormatException and ends parsing for this list.
                backendRanking.isReset = bool.Parse(data["isReset"].ToString());
                backendRanking.title = data["title"].ToString();
                backendRanking.table = data["table"].ToString();
                backendRanking.column = data["column"].ToString();

                if (data.ContainsKey("rankStartDateAndTime"))
                {
                    // Once rankStartDateAndTime is present, rankEndDateAndTime is read without its
                    // own check, so a reply that has the start but not the end fails here.
                    backendRanking.rankStartDateAndTime = DateTime.Parse(data["rankStartDateAndTime"].ToString());
                    backendRanking.rankEndDateAndTime = DateTime.Parse(data["rankEndDateAndTime"].ToString());
                }

                if (data.ContainsKey("extraDataColumn"))
                {
                    // extraDataType is read under the same check as extraDataColumn, so the reply
                    // must carry both keys whenever it carries the column.
                    backendRanking.extraDataColumn = data["extraDataColumn"].ToString();
                    backendRanking.extraDataType = data["extraDataType"].ToString();
                }

                return backendRanking;
            }

        }

        /// <summary>
        /// Requests the list of guild leaderboard definitions. The endpoint takes no arguments, so
        /// null is passed in place of an argument array. The callback receives a
        /// BackendGuildLeaderboardTableReturnObject for parsing.
        /// </summary>
        public void GetAllLeaderboards(Backend.BackendCallback<BackendGuildLeaderboardTableReturnObject> callback)
        {
            var function = EndpointRegistry.GetGuildRankTableList;
            var guildRankRequest = RequestFactory.CreateAuthorizedRequest(function, null);

            Backend.GetRequestSender().SendRequestAsync<BackendGuildLeaderboardTableReturnObject>(guildRankRequest, callback, true);
        }
        /// <summary>
        /// Blocking form of the same request. It returns the reply object directly instead of
        /// handing it to a callback.
        /// </summary>
        public BackendGuildLeaderboardTableReturnObject GetAllLeaderboards()
        {
            var function = EndpointRegistry.GetGuildRankTableList;
            var guildRankRequest = RequestFactory.CreateAuthorizedRequest(function, null);

            return Backend.GetRequestSender().SendRequest<BackendGuildLeaderboardTableReturnObject>(guildRankRequest, true);
        }

        #endregion

        #region Get Leaderboard Method

        /// <summary>
        /// Builds the request for one page of a leaderboard, with the arguments uuid, limit and
        /// offset in that order. The limit is kept within 1 to 50: 80 becomes 50, while 0 and -3
        /// become 10. A negative offset such as -1 becomes 0. If the request factory throws, an
        /// error request with status 400 and the exception message is returned instead.
        /// </summary>
        private SignedRequest MakeGetGuildLeaderboardMethodAndParam(string uuid, int limit, int offset)
        {
            var function = EndpointRegistry.GetGuildRankList;
            try
            {
                if (limit > 50)
                {
                    limit = 50;
                }
                else if (limit <= 0)
                {
                    // A non-positive limit falls back to 10 rather than to the minimum of 1, which
                    // matches the default used by the overloads that take no limit.
                    limit = 10;
                }
                if (offset < 0)
                {
                    offset = 0;
                }

                var guildRankRequest = RequestFactory.CreateAuthorizedRequest(function, new object[] { uuid, limit, offset });

                return guildRankRequest;
            }
            catch (Exception e)
            {
                // The same error-request shape appears in every Make…MethodAndParam builder in
                // this class, so a builder failure reaches the caller as a reply carrying
                // "BadRequestException" instead of as a thrown exception.
                return RequestFactory.CreateErrorRequest(function, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// One guild's entry on a leaderboard page. All values, including score, index and rank,
        /// stay strings as read from the JSON, and no numeric parsing is done.
        /// </summary>
        public class BackendGuildLeaderboardItem
        {
            public string guildInDate;
            public string guildName;
            public string score;
            public string index;
            public string rank;
            /// <summary>
            /// Not a per-guild value. It is the reply's top-level "totalCount" copied into every
            /// item of the page.
            /// </summary>
            public string totalCount;
            public override string ToString()
            {
                StringBuilder str = new StringBuilder();
                str.AppendLine("guildInDate: " + this.guildInDate);
                str.AppendLine("guildName: " + this.guildName);
                str.AppendLine("score: " + this.score);
                str.AppendLine("index: " + this.index);
                str.AppendLine("rank: " + this.rank);
                str.AppendLine("totalCount: " + this.totalCount);

                return str.ToString();
            }
        }

        /// <summary>
        /// Reply wrapper shared by the page, by-score, my-guild and other-guild requests, which all
        /// reply with rows of the same shape.
        /// </summary>
        public class BackendGuildLeaderboardReturnObject : BackendReturnObject
        {
            /// <summary>
            /// Null until the first call to the getter on a successful reply. After that it holds
            /// the parsed list.
            /// </summary>
            private List<BackendGuildLeaderboardItem> itemList;
            /// <summary>
            /// Parses the rows on the first call and returns the same list instance on later calls,
            /// so changes a caller makes to the list are seen by anyone who reads it afterwards.
            /// </summary>
            public List<BackendGuildLeaderboardItem> GetReturnValueByGuildLeaderboardList()
            {
                try
                {
                    // On a failed reply the field is returned as it stands, without any parsing.
                    if (!IsSuccess())
                        return itemList;

                    if (itemList != null)
                        return itemList;

                    // The list is created before totalCount and rows are read. If either read
                    // throws, the result is this empty list rather than nothing.
                    itemList = new List<BackendGuildLeaderboardItem>();

                    string total_count = GetUnmarshalledJson()["totalCount"].ToString();
                    LitJson.JsonData rows = GetUnmarshalledJsonRows();
                    // A reply with no rows yields the empty list that was just created.
                    if (rows == null) return itemList;

                    for (int i = 0; i < rows.Count; ++i)
                    {
                        var item = new BackendGuildLeaderboardItem();

                        var data = rows[i];
                        // Each row must carry guildInDate, guildName, score, index and rank. An
                        // exception on any row stops the loop, and only the earlier rows stay in
                        // the list.
                        item.guildInDate = data["guildInDate"].ToString();
                        item.guildName = data["guildName"].ToString();
                        item.score = data["score"].ToString();
                        item.index = data["index"].ToString();
                        item.rank = data["rank"].ToString();
                        item.totalCount = total_count;

                        itemList.Add(item);
                    }
                }
                catch (Exception err)
                {
                    // Only the exception message is logged. The list, possibly partly filled, is
                    // still returned below.
                    Logger.LogErrorMessage(err.Message);
                }
                return itemList;
            }
        }

        /// <summary>
        /// The remaining overloads call the same builder with fixed values: 0 for the offset, or 10
        /// for the limit as well. Passing every value explicitly here gives the same clamping as
        /// those shortcuts.
        /// </summary>
        public void GetLeaderboard(string uuid, int limit, int offset, Backend.BackendCallback<BackendGuildLeaderboardReturnObject> callback)
        {
            var guildRankRequest = MakeGetGuildLeaderboardMethodAndParam(uuid, limit, offset);
            Backend.GetRequestSender().SendRequestAsync<BackendGuildLeaderboardReturnObject>(guildRankRequest, callback, true);
        }
        public BackendGuildLeaderboardReturnObject GetLeaderboard(string uuid, int limit, int offset)
        {
            var guildRankRequest = MakeGetGuildLeaderboardMethodAndParam(uuid, limit, offset);
            return Backend.GetRequestSender().SendRequest<BackendGuildLeaderboardReturnObject>(guildRankRequest, true);
        }
        public void GetLeaderboard(string uuid, int limit, Backend.BackendCallback<BackendGuildLeaderboardReturnObject> callback)
        {
            var guildRankRequest = MakeGetGuildLeaderboardMethodAndParam(uuid, limit, 0);
            Backend.GetRequestSender().SendRequestAsync<BackendGuildLeaderboardReturnObject>(guildRankRequest, callback, true);
        }
        public BackendGuildLeaderboardReturnObject GetLeaderboard(string uuid, int limit)
        {
            var guildRankRequest = MakeGetGuildLeaderboardMethodAndParam(uuid, limit, 0);
            return Backend.GetRequestSender().SendRequest<BackendGuildLeaderboardReturnObject>(guildRankRequest, true);
        }
        /// <summary>
        /// 10 is passed explicitly. It lies inside the builder's 1-to-50 range, so it reaches the
        /// request unchanged.
        /// </summary>
        public void GetLeaderboard(string uuid, Backend.BackendCallback<BackendGuildLeaderboardReturnObject> callback)
        {
            int limit = 10;
            var guildRankRequest = MakeGetGuildLeaderboardMethodAndParam(uuid, limit, 0);
            Backend.GetRequestSender().SendRequestAsync<BackendGuildLeaderboardReturnObject>(guildRankRequest, callback, true);
        }
        public BackendGuildLeaderboardReturnObject GetLeaderboard(string uuid)
        {
            int limit = 10;
            var guildRankRequest = MakeGetGuildLeaderboardMethodAndParam(uuid, limit, 0);
            return Backend.GetRequestSender().SendRequest<BackendGuildLeaderboardReturnObject>(guildRankRequest, true);
        }
        #endregion

        #region Get Guild Leaderboard By Score

        /// <summary>
        /// Asks for the leaderboard page around a given score. No builder is used: the uuid and
        /// score go straight into the argument array without any clamping or checks, so a factory
        /// exception is not caught here.
        /// </summary>
        public void GetLeaderboardByScore(string uuid, int score, Backend.BackendCallback<BackendGuildLeaderboardReturnObject> callback)
        {
            var function = EndpointRegistry.GetGuildRankListByScore;
            var guildRankRequest = RequestFactory.CreateAuthorizedRequest(function, new object[] { uuid, score });

            Backend.GetRequestSender().SendRequestAsync<BackendGuildLeaderboardReturnObject>(guildRankRequest, callback, true);
        }
        public BackendGuildLeaderboardReturnObject GetLeaderboardByScore(string uuid, int score)
        {
            var function = EndpointRegistry.GetGuildRankListByScore;
            var guildRankRequest = RequestFactory.CreateAuthorizedRequest(function, new object[] { uuid, score });

            return Backend.GetRequestSender().SendRequest<BackendGuildLeaderboardReturnObject>(guildRankRequest, true);
        }
        /// <summary>
        /// The long overload differs from the int one only in the boxed type of the score that is
        /// placed in the argument array.
        /// </summary>
        public void GetLeaderboardByScore(string uuid, long score, Backend.BackendCallback<BackendGuildLeaderboardReturnObject> callback)
        {
            var function = EndpointRegistry.GetGuildRankListByScore;
            var guildRankRequest = RequestFactory.CreateAuthorizedRequest(function, new object[] { uuid, score });

            Backend.GetRequestSender().SendRequestAsync<BackendGuildLeaderboardReturnObject>(guildRankRequest, callback, true);
        }
        public BackendGuildLeaderboardReturnObject GetLeaderboardByScore(string uuid, long score)
        {
            var function = EndpointRegistry.GetGuildRankListByScore;
            var guildRankRequest = RequestFactory.CreateAuthorizedRequest(function, new object[] { uuid, score });

            return Backend.GetRequestSender().SendRequest<BackendGuildLeaderboardReturnObject>(guildRankRequest, true);
        }
        /// <summary>
        /// The float score is boxed as a float and passed on unchanged. Unlike the metadata update
        /// overloads, no InvariantCulture formatting is applied here.
        /// </summary>
        public void GetLeaderboardByScore(string uuid, float score, Backend.BackendCallback<BackendGuildLeaderboardReturnObject> callback)
        {
            var function = EndpointRegistry.GetGuildRankListByScore;

            var guildRankRequest = RequestFactory.CreateAuthorizedRequest(function, new object[] { uuid, score });

            Backend.GetRequestSender().SendRequestAsync<BackendGuildLeaderboardReturnObject>(guildRankRequest, callback, true);
        }

        public BackendGuildLeaderboardReturnObject GetLeaderboardByScore(string uuid, float score)
        {
            var function = EndpointRegistry.GetGuildRankListByScore;

            var guildRankRequest = RequestFactory.CreateAuthorizedRequest(function, new object[] { uuid, score });

            return Backend.GetRequestSender().SendRequest<BackendGuildLeaderboardReturnObject>(guildRankRequest, true);
        }

        /// <summary>
        /// Same as the float overloads, but the score is boxed as a double, which keeps its full
        /// precision in the argument array.
        /// </summary>
        public void GetLeaderboardByScore(string uuid, double score, Backend.BackendCallback<BackendGuildLeaderboardReturnObject> callback)
        {
            var function = EndpointRegistry.GetGuildRankListByScore;
            var guildRankRequest = RequestFactory.CreateAuthorizedRequest(function, new object[] { uuid, score });

            Backend.GetRequestSender().SendRequestAsync<BackendGuildLeaderboardReturnObject>(guildRankRequest, callback, true);
        }

        public BackendGuildLeaderboardReturnObject GetLeaderboardByScore(string uuid, double score)
        {
            var function = EndpointRegistry.GetGuildRankListByScore;
            var guildRankRequest = RequestFactory.CreateAuthorizedRequest(function, new object[] { uuid, score });

            return Backend.GetRequestSender().SendRequest<BackendGuildLeaderboardReturnObject>(guildRankRequest, true);
        }

        #endregion

        #region Get Guild Leaderboard Reward

        /// <summary>
        /// One reward band of a leaderboard: every rank from startRank to endRank receives the
        /// items listed in rewardItems.
        /// </summary>
        public class BackendGuildLeaderboardRewardItem
        {
            public int startRank;    // 201
            public int endRank;      // 300
            public int rewardItemCount;
            public string rewardChartName;
            /// <summary>
            /// Maps each reward item name to its value as a string. The constructor creates it so
            /// that the parser can add entries at once and ToString can iterate without a null
            /// check.
            /// </summary>
            public Dictionary<string, string> rewardItems;

            public override string ToString()
            {
                StringBuilder str = new StringBuilder();
                str.AppendLine($"startRank : {this.startRank}");
                str.AppendLine($"endRank : {this.endRank}");
                str.AppendLine($"rewardItemCount : {this.rewardItemCount}");
                str.AppendLine($"rewardChartName : {this.rewardChartName}");

                foreach (var item in rewardItems)
                {
                    str.AppendLine($"reward : {item.Key} : {item.Value}");
                }

                return str.ToString();
            }

            public BackendGuildLeaderboardRewardItem()
            {
                rewardItems = new Dictionary<string, string>();
            }
        }

        public class BackendGuildLeaderboardRewardReturnObject : BackendReturnObject
        {
            /// <summary>
            /// Returns an empty list for a failed reply. For each row, the three integer fields are
            /// parsed, the chart name is copied, and every key of the nested rewardItems object is
            /// added.
            /// </summary>
            public List<BackendGuildLeaderboardRewardItem> GetReturnValueByGuildLeaderboardRewardList()
            {
                List<BackendGuildLeaderboardRewardItem> resultList = new List<BackendGuildLeaderboardRewardItem>();
                try
                {
                    if (!this.IsSuccess())
                        return resultList;

                    // There is no null check on rows, unlike the page parser. A reply without rows
                    // throws at rows.Count, which is caught below and results in an empty list.
                    var rows = this.GetUnmarshalledJsonRows();

                    for (int i = 0; i < rows.Count; ++i)
                    {
                        BackendGuildLeaderboardRewardItem reward = new BackendGuildLeaderboardRewardItem();
                        // int.Parse accepts only integer text. A value such as "1.5" throws a
                        // FormatException, and only the rewards of earlier rows are returned.
                        reward.rewardItemCount = int.Parse(rows[i]["rewardItemCount"].ToString());
                        reward.startRank = int.Parse(rows[i]["startRank"].ToString());
                        reward.endRank = int.Parse(rows[i]["endRank"].ToString());
                        reward.rewardChartName = rows[i]["rewardChartName"].ToString();

                        // The value under each key is stored through ToString, so numbers and
                        // strings in the JSON both end up as text in the dictionary.
                        var keys = rows[i]["rewardItems"].Keys;
                        foreach (var key in keys)
                        {
                            reward.rewardItems.Add(key, rows[i]["rewardItems"][key].ToString());
                        }

                        resultList.Add(reward);
                    }
                }
                catch (Exception err)
                {
                    Logger.LogErrorMessage(err.Message);
                }

                return resultList;
            }
        }

        /// <summary>
        /// The reward table is requested by leaderboard uuid alone. No limit or offset applies.
        /// </summary>
        public void GetLeaderboardReward(string uuid, Backend.BackendCallback<BackendGuildLeaderboardRewardReturnObject> callback)
        {
            var function = EndpointRegistry.GetGuildRankRewardList;

            var guildRankRequest = RequestFactory.CreateAuthorizedRequest(function, new object[] { uuid });

            Backend.GetRequestSender().SendRequestAsync<BackendGuildLeaderboardRewardReturnObject>(guildRankRequest, callback, true);
        }

        public BackendGuildLeaderboardRewardReturnObject GetLeaderboardReward(string uuid)
        {
            var function = EndpointRegistry.GetGuildRankRewardList;

            var guildRankRequest = RequestFactory.CreateAuthorizedRequest(function, new object[] { uuid });

            return Backend.GetRequestSender().SendRequest<BackendGuildLeaderboardRewardReturnObject>(guildRankRequest, true);
        }

        #endregion

        #region Get My Leaderboard

        /// <summary>
        /// Builds the request for the caller's own guild's position. gap is kept between 0 and 100:
        /// -5 becomes 0 and 250 becomes 100. The arguments are uuid and gap, in that order.
        /// </summary>
        private SignedRequest MakeGetMyLeaderboardMethodAndParam(string uuid, int gap)
        {
            var function = EndpointRegistry.GetMyGuildRank;

            try
            {
                if (gap < 0)
                    gap = 0;
                else if (gap > 100)
                    gap = 100;

                var guildRankRequest = RequestFactory.CreateAuthorizedRequest(function, new object[] { uuid, gap });

                return guildRankRequest;
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(function, 400, "BadRequestException", e.Message);
            }
        }
        public void GetMyLeaderboard(string uuid, int gap, Backend.BackendCallback<BackendGuildLeaderboardReturnObject> callback)
        {
            var guildRankRequest = MakeGetMyLeaderboardMethodAndParam(uuid, gap);
            Backend.GetRequestSender().SendRequestAsync<BackendGuildLeaderboardReturnObject>(guildRankRequest, callback, true);
        }
        public BackendGuildLeaderboardReturnObject GetMyLeaderboard(string uuid, int gap)
        {
            var guildRankRequest = MakeGetMyLeaderboardMethodAndParam(uuid, gap);
            return Backend.GetRequestSender().SendRequest<BackendGuildLeaderboardReturnObject>(guildRankRequest, true);
        }
        /// <summary>
        /// A gap of 0 is passed here, which is also the lower bound of the builder's range.
        /// </summary>
        public void GetMyLeaderboard(string uuid, Backend.BackendCallback<BackendGuildLeaderboardReturnObject> callback)
        {
            int gap = 0;
            var guildRankRequest = MakeGetMyLeaderboardMethodAndParam(uuid, gap);
            Backend.GetRequestSender().SendRequestAsync<BackendGuildLeaderboardReturnObject>(guildRankRequest, callback, true);
        }
        public BackendGuildLeaderboardReturnObject GetMyLeaderboard(string uuid)
        {
            int gap = 0;
            var guildRankRequest = MakeGetMyLeaderboardMethodAndParam(uuid, gap);
            return Backend.GetRequestSender().SendRequest<BackendGuildLeaderboardReturnObject>(guildRankRequest, true);
        }

        #endregion


        #region Get Other Guild Leaderboard

        /// <summary>
        /// Builds the request for another guild's position. Both uuid and guildInDate must be
        /// non-empty. A null or empty value throws inside the try block, so the caller gets an
        /// error request whose message names the missing argument. gap is clamped to 0 through 100
        /// as in the builder for the caller's own guild.
        /// </summary>
        private SignedRequest MakeGetOtherGuildLeaderboardMethodAndParam(string uuid, string guildInDate, int gap)
        {
            var function = EndpointRegistry.GetGuildRankOfUser;

            try
            {
                if (string.IsNullOrEmpty(uuid))
                    throw new Exception("uuid is null or empty");
                if (string.IsNullOrEmpty(guildInDate))
                    throw new Exception("guildInDate is null or empty");

                if (gap < 0)
                    gap = 0;
                else if (gap > 100)
                    gap = 100;

                // The argument order is uuid, guildInDate, gap.
                var guildRankRequest = RequestFactory.CreateAuthorizedRequest(function, new object[] { uuid, guildInDate, gap });

                return guildRankRequest;
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(function, 400, "BadRequestException", e.Message);
            }
        }
        public void GetOtherGuildLeaderboardPlace(string uuid, string guildInDate, int gap, Backend.BackendCallback<BackendGuildLeaderboardReturnObject> callback)
        {
            var guildRankRequest = MakeGetOtherGuildLeaderboardMethodAndParam(uuid, guildInDate, gap);
            Backend.GetRequestSender().SendRequestAsync<BackendGuildLeaderboardReturnObject>(guildRankRequest, callback, true);
        }
        public BackendGuildLeaderboardReturnObject GetOtherGuildLeaderboardPlace(string uuid, string guildInDate, int gap)
        {
            var guildRankRequest = MakeGetOtherGuildLeaderboardMethodAndParam(uuid, guildInDate, gap);
            return Backend.GetRequestSender().SendRequest<BackendGuildLeaderboardReturnObject>(guildRankRequest, true);
        }
        #endregion

        #region Get Past Leaderboard

        /// <summary>
        /// One guild's entry in a past leaderboard. As with the live entries, all values are kept
        /// as strings.
        /// </summary>
        public class BackendPastGuildLeaderboardItem
        {
            public string guildName;
            public string guildInDate;
            public string score;
            public string rank;

            public override string ToString()
            {
                StringBuilder str = new StringBuilder();
                str.AppendLine("guildName : " + guildName);
                str.AppendLine("guildInDate : " + guildInDate);
                str.AppendLine("score : " + score);
                str.AppendLine("rank : " + rank);

                return str.ToString();
            }
        }

        public class BackendGuildPastLeaderboardReturnObject : BackendReturnObject
        {
            /// <summary>
            /// Returns an empty list for a failed reply. It reads rows through GetJsonRows rather
            /// than the unmarshalled rows used by the other parsers in this class.
            /// </summary>
            public List<BackendPastGuildLeaderboardItem> GetReturnValueByPastLeaderboardList()
            {
                List<BackendPastGuildLeaderboardItem> resultList = new List<BackendPastGuildLeaderboardItem>();
                try
                {
                    if (!this.IsSuccess())
                        return resultList;

                    foreach (LitJson.JsonData data in this.GetJsonRows())
                    {
                        BackendPastGuildLeaderboardItem backendRanking = new BackendPastGuildLeaderboardItem();

                        // A row without guildName is given the name "Deleted Guild", and a row
                        // without guildInDate gets an empty string. score and rank have no such
                        // fallback and must be present.
                        backendRanking.guildName = data.ContainsKey("guildName") ? data["guildName"].ToString() : "Deleted Guild";
                        backendRanking.guildInDate = data.ContainsKey("guildInDate") ? data["guildInDate"].ToString() : string.Empty;
                        backendRanking.score = data["score"].ToString();
                        backendRanking.rank = data["rank"].ToString();


                        resultList.Add(backendRanking);
                    }
                }
                catch (Exception err)
                {
                    Logger.LogErrorMessage(err.Message);
                }
                return resultList;
            }
        }

        /// <summary>
        /// Builds the request for a page of past results. uuid must be non-empty. limit is kept
        /// between 0 and 100, so -5 becomes 0 and 150 becomes 100. Unlike the live page builder, a
        /// limit of 0 passes through as 0. A negative offset becomes 0.
        /// </summary>
        private SignedRequest MakeGetPastGuildLeaderboardMethodAndParam(string uuid, int limit, int offset)
        {
            var function = EndpointRegistry.GetGuildPastRankList;

            try
            {
                if (string.IsNullOrEmpty(uuid))
                    throw new Exception("uuid is null or empty");

                if (limit < 0)
                    limit = 0;
                else if (limit > 100)
                    limit = 100;

                if (offset < 0)
                    offset = 0;

                var guildRankRequest = RequestFactory.CreateAuthorizedRequest(function, new object[] { uuid, limit, offset });
                return guildRankRequest;
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(function, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// 긜드 리더보드 지난 기록을 가져옵니다.
        /// </summary>
        /// <param name="uuid">리더보드의 uuid 입니다.</param>
        /// <param name="limit">객체에서 리턴할 row 리스트의 개수를 제한하는 함수입니다. 기본값은 10입니다.</param>
        /// <param name="offset">쿼리문에서 offset을 지정할 수 있습니다. 기본값은 0입니다.</param>
        /// <param name="callback"></param>
        public void GetPastLeaderboard(string uuid, int limit, int offset, Backend.BackendCallback<BackendGuildPastLeaderboardReturnObject> callback)
        {
            // This callback form has no default values. Only the blocking form below supplies 10
            // for the limit and 0 for the offset.
            var guildRankRequest = MakeGetPastGuildLeaderboardMethodAndParam(uuid, limit, offset);
            Backend.GetRequestSender().SendRequestAsync<BackendGuildPastLeaderboardReturnObject>(guildRankRequest, callback, true);
        }

        /// <summary>
        /// 긜드 리더보드 지난 기록을 가져옵니다.
        /// </summary>
        /// <param name="uuid">리더보드의 uuid 입니다.</param>
        /// <param name="limit">리턴할 length입니다. 기본값은 10입니다.</param>
        /// <param name="offset">쿼리문에서 offset을 지정할 수 있습니다. 기본값은 0입니다.</param>
        public BackendGuildPastLeaderboardReturnObject GetPastLeaderboard(string uuid, int limit = 10, int offset = 0)
        {
            var guildRankRequest = MakeGetPastGuildLeaderboardMethodAndParam(uuid, limit, offset);
            return Backend.GetRequestSender().SendRequest<BackendGuildPastLeaderboardReturnObject>(guildRankRequest, true);
        }
        #endregion


        #region Update Leaderboard Method

        /// <summary>
        /// Builds the body that sets one metadata value for a guild and refreshes its leaderboard.
        /// uuid must be non-empty. The value arrives already converted to a string by the calling
        /// overload.
        /// </summary>
        private SignedRequest MakeUpdateGuildInfoAndRefreshLeaderboardMethodAndParam(string uuid, string metaKey, string metaValue)
        {
            var function = EndpointRegistry.UpdateGuildMetaData;

            try
            {
                if (string.IsNullOrEmpty(uuid))
                    throw new Exception("uuid is null or empty");

                // For metaKey "level" and metaValue "12", the body becomes {"rankData": {"table":
                // "meta", "params": {"level": "12"}}}. The uuid is passed separately as the
                // request argument.
                Param metaRankValue = new Param();
                metaRankValue.Add("table", "meta");
                metaRankValue.Add("params", new Param().Add(metaKey, metaValue));

                var guildRankRequest = RequestFactory.CreateAuthorizedBodyRequest<SortedList>(function, new Param().Add("rankData", metaRankValue).GetValue(), new object[] { uuid });
                return guildRankRequest;
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(function, 400, "BadRequestException", e.Message);
            }
        }


        #region Meta

        /// <summary>
        /// 길드 UUID와 업데이트할 메타 키, 값을 입력해서 리더보드에 정보를 추가 및 갱신하는 메서드입니다.
        /// </summary>
        public void UpdateGuildInfoAndRefreshLeaderboard(string uuid, string metaKey, int metaValue, Backend.BackendCallback<BackendReturnObject> callback)
        {
            // Integer values are turned into text with plain ToString before they go into the
            // body.
            var guildRankRequest = this.MakeUpdateGuildInfoAndRefreshLeaderboardMethodAndParam(uuid, metaKey, metaValue.ToString());
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(guildRankRequest, callback, true);
        }

        /// <summary>
        /// 길드 UUID와 업데이트할 메타 키, 값을 입력해서 리더보드에 정보를 추가 및 갱신하는 메서드입니다.
        /// </summary>
        public BackendReturnObject UpdateGuildInfoAndRefreshLeaderboard(string uuid, string metaKey, int metaValue)
        {
            var guildRankRequest = this.MakeUpdateGuildInfoAndRefreshLeaderboardMethodAndParam(uuid, metaKey, metaValue.ToString());
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(guildRankRequest, true);
        }

        /// <summary>
        /// 길드 UUID와 업데이트할 메타 키, 값을 입력해서 리더보드에 정보를 추가 및 갱신하는 메서드입니다.
        /// </summary>
        public void UpdateGuildInfoAndRefreshLeaderboard(string uuid, string metaKey, long metaValue, Backend.BackendCallback<BackendReturnObject> callback)
        {
            var guildRankRequest = this.MakeUpdateGuildInfoAndRefreshLeaderboardMethodAndParam(uuid, metaKey, metaValue.ToString());
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(guildRankRequest, callback, true);
        }

        /// <summary>
        /// 길드 UUID와 업데이트할 메타 키, 값을 입력해서 리더보드에 정보를 추가 및 갱신하는 메서드입니다.
        /// </summary>
        public BackendReturnObject UpdateGuildInfoAndRefreshLeaderboard(string uuid, string metaKey, long metaValue)
        {
            var guildRankRequest = this.MakeUpdateGuildInfoAndRefreshLeaderboardMethodAndParam(uuid, metaKey, metaValue.ToString());
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(guildRankRequest, true);
        }


        /// <summary>
        /// 길드 UUID와 업데이트할 메타 키, 값을 입력해서 리더보드에 정보를 추가 및 갱신하는 메서드입니다.
        /// </summary>
        public void UpdateGuildInfoAndRefreshLeaderboard(string uuid, string metaKey, float metaValue, Backend.BackendCallback<BackendReturnObject> callback)
        {
            // The float and double overloads format with InvariantCulture, so 1.5 is always sent
            // as "1.5", even where the current culture would write "1,5".
            var guildRankRequest = this.MakeUpdateGuildInfoAndRefreshLeaderboardMethodAndParam(uuid, metaKey, metaValue.ToString(CultureInfo.InvariantCulture));
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(guildRankRequest, callback, true);
        }

        /// <summary>
        /// 길드 UUID와 업데이트할 메타 키, 값을 입력해서 리더보드에 정보를 추가 및 갱신하는 메서드입니다.
        /// </summary>
        public BackendReturnObject UpdateGuildInfoAndRefreshLeaderboard(string uuid, string metaKey, float metaValue)
        {
            var guildRankRequest = this.MakeUpdateGuildInfoAndRefreshLeaderboardMethodAndParam(uuid, metaKey, metaValue.ToString(CultureInfo.InvariantCulture));
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(guildRankRequest, true);
        }

        /// <summary>
        /// 길드 UUID와 업데이트할 메타 키, 값을 입력해서 리더보드에 정보를 추가 및 갱신하는 메서드입니다.
        /// </summary>
        public void UpdateGuildInfoAndRefreshLeaderboard(string uuid, string metaKey, double metaValue, Backend.BackendCallback<BackendReturnObject> callback)
        {
            var guildRankRequest = this.MakeUpdateGuildInfoAndRefreshLeaderboardMethodAndParam(uuid, metaKey, metaValue.ToString(CultureInfo.InvariantCulture));
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(guildRankRequest, callback, true);
        }

        /// <summary>
        /// 길드 UUID와 업데이트할 메타 키, 값을 입력해서 리더보드에 정보를 추가 및 갱신하는 메서드입니다.
        /// </summary>
        public BackendReturnObject UpdateGuildInfoAndRefreshLeaderboard(string uuid, string metaKey, double metaValue)
        {
            var guildRankRequest = this.MakeUpdateGuildInfoAndRefreshLeaderboardMethodAndParam(uuid, metaKey, metaValue.ToString(CultureInfo.InvariantCulture));
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(guildRankRequest, true);
        }

        #endregion

        #region Currency

        /// <summary>
        /// Builds the body that changes an amount of guild goods and refreshes the leaderboard.
        /// uuid must be non-empty. The key inside "params" is the name of the goodsType enum
        /// member, and the value is the amount as text.
        /// </summary>
        private SignedRequest MakeUpdateMyGuildCurrencyAndRefreshLeaderboardMethodAndParam(string uuid, GoodsType goodsType, GoodsUse goodsUse, string value)
        {
            var function = EndpointRegistry.ContributeGuildGoods;

            try
            {
                if (string.IsNullOrEmpty(uuid))
                    throw new Exception("uuid is null or empty");

                Param rankDataParam = new Param();
                rankDataParam.Add("table", "goods");

                Param paramData = new Param();

                // Give becomes type "donate" with the amount unchanged. Any other GoodsUse becomes
                // type "use" with a minus sign in front. For an amount of 100, that is "100" for a
                // donation and "-100" for a use.
                if (goodsUse == GoodsUse.Give)
                {
                    rankDataParam.Add("type", "donate");
                    paramData.Add(goodsType.ToString(), value);
                }
                else
                {
                    rankDataParam.Add("type", "use");
                    paramData.Add(goodsType.ToString(), "-" + value);
                }

                rankDataParam.Add("params", paramData);

                // The uuid goes in the argument array and the "rankData" object forms the body,
                // the same split as in the metadata builder.
                var guildRankRequest = RequestFactory.CreateAuthorizedBodyRequest<SortedList>(function, new Param().Add("rankData", rankDataParam).GetValue(), new object[] { uuid });
                return guildRankRequest;
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(function, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// 해당 유저의 길드코인을 차감하거나, 증가하며 리더보드에 정보를 추가 및 갱신하는 메서드입니다.
        /// </summary>
        public void UpdateMyGuildCurrencyAndRefreshLeaderboard(string uuid, GoodsType goodsType, GoodsUse goodsUse, int value, Backend.BackendCallback<BackendReturnObject> callback)
        {
            // int and long amounts are formatted with plain ToString. The float and double
            // overloads below use NumberFormatter instead.
            var guildRankRequest = this.MakeUpdateMyGuildCurrencyAndRefreshLeaderboardMethodAndParam(uuid, goodsType, goodsUse, value.ToString());
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(guildRankRequest, callback, true);
        }

        /// <summary>
        /// 해당 유저의 길드코인을 차감하거나, 증가하며 리더보드에 정보를 추가 및 갱신하는 메서드입니다.
        /// </summary>
        public BackendReturnObject UpdateMyGuildCurrencyAndRefreshLeaderboard(string uuid, GoodsType goodsType, GoodsUse goodsUse, int value)
        {
            var guildRankRequest = this.MakeUpdateMyGuildCurrencyAndRefreshLeaderboardMethodAndParam(uuid, goodsType, goodsUse, value.ToString());
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(guildRankRequest, true);
        }

        /// <summary>
        /// 해당 유저의 길드코인을 차감하거나, 증가하며 리더보드에 정보를 추가 및 갱신하는 메서드입니다.
        /// </summary>
        public void UpdateMyGuildCurrencyAndRefreshLeaderboard(string uuid, GoodsType goodsType, GoodsUse goodsUse, long value, Backend.BackendCallback<BackendReturnObject> callback)
        {
            var guildRankRequest = this.MakeUpdateMyGuildCurrencyAndRefreshLeaderboardMethodAndParam(uuid, goodsType, goodsUse, value.ToString());
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(guildRankRequest, callback, true);
        }

        /// <summary>
        /// 해당 유저의 길드코인을 차감하거나, 증가하며 리더보드에 정보를 추가 및 갱신하는 메서드입니다.
        /// </summary>
        public BackendReturnObject UpdateMyGuildCurrencyAndRefreshLeaderboard(string uuid, GoodsType goodsType, GoodsUse goodsUse, long value)
        {
            var guildRankRequest = this.MakeUpdateMyGuildCurrencyAndRefreshLeaderboardMethodAndParam(uuid, goodsType, goodsUse, value.ToString());
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(guildRankRequest, true);
        }


        /// <summary>
        /// 해당 유저의 길드코인을 차감하거나, 증가하며 리더보드에 정보를 추가 및 갱신하는 메서드입니다.
        /// </summary>
        public void UpdateMyGuildCurrencyAndRefreshLeaderboard(string uuid, GoodsType goodsType, GoodsUse goodsUse, float value, Backend.BackendCallback<BackendReturnObject> callback)
        {
            // NumberFormatter.FormatFloat produces the text that the builder places after the
            // optional minus sign.
            var guildRankRequest = this.MakeUpdateMyGuildCurrencyAndRefreshLeaderboardMethodAndParam(uuid, goodsType, goodsUse, NumberFormatter.FormatFloat(value));
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(guildRankRequest, callback, true);
        }

        /// <summary>
        /// 해당 유저의 길드코인을 차감하거나, 증가하며 리더보드에 정보를 추가 및 갱신하는 메서드입니다.
        /// </summary>
        public BackendReturnObject UpdateMyGuildCurrencyAndRefreshLeaderboard(string uuid, GoodsType goodsType, GoodsUse goodsUse, float value)
        {
            var guildRankRequest = this.MakeUpdateMyGuildCurrencyAndRefreshLeaderboardMethodAndParam(uuid, goodsType, goodsUse, NumberFormatter.FormatFloat(value));
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(guildRankRequest, true);
        }

        /// <summary>
        /// 해당 유저의 길드코인을 차감하거나, 증가하며 리더보드에 정보를 추가 및 갱신하는 메서드입니다.
        /// </summary>
        public void UpdateMyGuildCurrencyAndRefreshLeaderboard(string uuid, GoodsType goodsType, GoodsUse goodsUse, double value, Backend.BackendCallback<BackendReturnObject> callback)
        {
            // The double amount goes through NumberFormatter.FormatDouble before the same builder
            // and send path as the other overloads.
            var guildRankRequest = this.MakeUpdateMyGuildCurrencyAndRefreshLeaderboardMethodAndParam(uuid, goodsType, goodsUse, NumberFormatter.FormatDouble(value));
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(guildRankRequest, callback, true);
        }
        /// <summary>
        /// 해당 유저의 길드코인을 차감하거나, 증가하며 리더보드에 정보를 추가 및 갱신하는 메서드입니다.
        /// </summary>
        public BackendReturnObject UpdateMyGuildCurrencyAndRefreshLeaderboard(string uuid, GoodsType goodsType, GoodsUse goodsUse, double value)
        {
            var guildRankRequest = this.MakeUpdateMyGuildCurrencyAndRefreshLeaderboardMethodAndParam(uuid, goodsType, goodsUse, NumberFormatter.FormatDouble(value));
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(guildRankRequest, true);
        }
        #endregion
        #endregion
    }
}
