/*
 * Builds, sends and parses backend requests that set, delete and query a numeric value stored
 * under a uuid in a random-lookup table, for either a player or a guild. Each request kind has a
 * private builder that checks the uuid, maps RandomLookupType to "user" or "guild" and returns a
 * signed request. When it fails, the builder returns a prebuilt 400 error request instead of
 * throwing. The public overloads pass that request either to the blocking SendRequest or to the
 * callback-based SendRequestAsync. Nested return objects turn the JSON rows of a successful
 * response into typed lists and cache them on first read.
 */
using System.Collections.Generic;
using System.Collections;
using LitJson;

namespace BackEnd.Functions
{
    /// <summary>
    /// The outer class keeps no fields, so every call builds a fresh request and calls do not
    /// depend on each other's order.
    /// </summary>
    public class RandomLookupFunctions : Utils.Singleton<RandomLookupFunctions>
    {
        /// <summary>
        /// Shared builder behind the eight public ChangeMyRandomLookup overloads, which limit T to
        /// int, long, float and double. A uuid check failure or any exception raised while building
        /// comes back as a 400 error request. Callers therefore see it through the normal send path
        /// as a failed result, not as a thrown exception.
        /// </summary>
        private BackendRequests.SignedRequest ChangeMyRandomLookup<T>(RandomLookupType randomType, string uuid, T value)
        {
            ApiRequests.ApiRequest api = Api.EndpointRegistry.SetRandomDataV1;

            try
            {
                if (string.IsNullOrEmpty(uuid))
                {
                    // A missing uuid is reported as a ValidationException. An exception caught
                    // below is reported as a BadRequestException.
                    return RequestBuilders.RequestFactory.CreateErrorRequest(api, 400, "ValidationException", "uuid is null or empty");
                }

                var param = new Param();
                var typeName = string.Empty;

                // Only Player maps to "user". Every other enum value, including any added later,
                // is sent as "guild".
                if (randomType == RandomLookupType.Player)
                {
                    typeName = "user";
                }
                else
                {
                    typeName = "guild";
                }

                param.Add("type", typeName);
                // The value is added with its own numeric type, so an int and a double holding the
                // same number may be sent differently.
                param.Add("value", value);

                // The type and value travel in the body as the SortedList from Param. The uuid is
                // the only entry in the argument array.
                return RequestBuilders.RequestFactory.CreateAuthorizedBodyRequest<SortedList>(api, param.GetValue(), new object[] { uuid });
            }
            catch (System.Exception ex)
            {
                return RequestBuilders.RequestFactory.CreateErrorRequest(api, 400, "BadRequestException", ex.Message);
            }
        }

        /// <summary>
        /// Blocking overloads return the parsed result directly. The async overloads below return
        /// at once and hand the same result type to the callback.
        /// </summary>
        public BackendReturnObject ChangeMyRandomLookup(RandomLookupType randomType, string uuid, int value)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(ChangeMyRandomLookup<int>(randomType, uuid, value), true);
        }

        public BackendReturnObject ChangeMyRandomLookup(RandomLookupType randomType, string uuid, long value)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(ChangeMyRandomLookup<long>(randomType, uuid, value), true);
        }

        public BackendReturnObject ChangeMyRandomLookup(RandomLookupType randomType, string uuid, float value)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(ChangeMyRandomLookup<float>(randomType, uuid, value), true);
        }

        public BackendReturnObject ChangeMyRandomLookup(RandomLookupType randomType, string uuid, double value)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(ChangeMyRandomLookup<double>(randomType, uuid, value), true);
        }

        /// <summary>
        /// Each callback overload builds its request on the calling thread, so a validation error
        /// is already packed into the request before it is sent.
        /// </summary>
        public void ChangeMyRandomLookup(RandomLookupType randomType, string uuid, int value, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(ChangeMyRandomLookup<int>(randomType, uuid, value), callback, true);
        }

        public void ChangeMyRandomLookup(RandomLookupType randomType, string uuid, long value, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(ChangeMyRandomLookup<long>(randomType, uuid, value), callback, true);
        }

        public void ChangeMyRandomLookup(RandomLookupType randomType, string uuid, float value, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(ChangeMyRandomLookup<float>(randomType, uuid, value), callback, true);
        }

        public void ChangeMyRandomLookup(RandomLookupType randomType, string uuid, double value, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(ChangeMyRandomLookup<double>(randomType, uuid, value), callback, true);
        }

        /// <summary>
        /// Builds the delete request. It has no body, and the argument array holds the uuid
        /// followed by the type name, in that order.
        /// </summary>
        private BackendRequests.SignedRequest DeleteMyRandomLookupRequest(RandomLookupType randomType, string uuid)
        {
            ApiRequests.ApiRequest api = Api.EndpointRegistry.DeleteRandomDataV1;

            try
            {
                if (string.IsNullOrEmpty(uuid))
                {
                    return RequestBuilders.RequestFactory.CreateErrorRequest(api, 400, "ValidationException", "uuid is null or empty");
                }
                var typeName = string.Empty;

                if (randomType == RandomLookupType.Player)
                {
                    typeName = "user";
                }
                else
                {
                    typeName = "guild";
                }

                return RequestBuilders.RequestFactory.CreateAuthorizedRequest(api, new object[] { uuid, typeName });
            }
            catch (System.Exception ex)
            {
                return RequestBuilders.RequestFactory.CreateErrorRequest(api, 400, "BadRequestException", ex.Message);
            }
        }

        public BackendReturnObject DeleteMyRandomLookup(RandomLookupType randomType, string uuid)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(DeleteMyRandomLookupRequest(randomType, uuid), true);
        }

        public void DeleteMyRandomLookup(RandomLookupType randomType, string uuid, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(DeleteMyRandomLookupRequest(randomType, uuid), callback, true);
        }

        /// <summary>
        /// Builds the query around a pivot value. It clamps limit and gap before use, and the
        /// argument array order is uuid, pivot, gap, limit, typeName.
        /// </summary>
        private BackendRequests.SignedRequest GetRandomLookup<T>(RandomLookupType randomType, string uuid, T pivot, int gap, int limit)
        {
            ApiRequests.ApiRequest api = Api.EndpointRegistry.GetRandomDataV1;

            try
            {
                if (string.IsNullOrEmpty(uuid))
                {
                    return RequestBuilders.RequestFactory.CreateErrorRequest(api, 400, "ValidationException", "uuid is null or empty");
                }

                // Clamps limit to at most 10, but only negative values are raised. For example, -3
                // becomes 1, 0 stays 0 and 25 becomes 10.
                if (limit < 0)
                {
                    limit = 1;
                }
                else if (limit > 10)
                {
                    limit = 10;
                }

                // Keeps gap within 0 to 10. For example, -1 becomes 0, 4 stays 4 and 15 becomes
                // 10.
                if (gap < 0)
                {
                    gap = 0;
                }
                else if (gap > 10)
                {
                    gap = 10;
                }

                var typeName = string.Empty;

                if (randomType == RandomLookupType.Player)
                {
                    typeName = "user";
                }
                else
                {
                    typeName = "guild";
                }

                return RequestBuilders.RequestFactory.CreateAuthorizedRequest(api, new object[] { uuid, pivot, gap, limit, typeName });
            }
            catch (System.Exception ex)
            {
                return RequestBuilders.RequestFactory.CreateErrorRequest(api, 400, "BadRequestException", ex.Message);
            }
        }

        /// <summary>
        /// Blocking query. Read the result with the list getter that matches randomType: the player
        /// list for Player, the guild list otherwise.
        /// </summary>
        public BackendRandomLookupItemReturnObject GetRandomLookup(RandomLookupType randomType, string uuid, int pivot, int gap, int limit)
        {
            return Backend.GetRequestSender().SendRequest<BackendRandomLookupItemReturnObject>(GetRandomLookup<int>(randomType, uuid, pivot, gap, limit), true);
        }

        public BackendRandomLookupItemReturnObject GetRandomLookup(RandomLookupType randomType, string uuid, long pivot, int gap, int limit)
        {
            return Backend.GetRequestSender().SendRequest<BackendRandomLookupItemReturnObject>(GetRandomLookup<long>(randomType, uuid, pivot, gap, limit), true);
        }

        public BackendRandomLookupItemReturnObject GetRandomLookup(RandomLookupType randomType, string uuid, float pivot, int gap, int limit)
        {
            return Backend.GetRequestSender().SendRequest<BackendRandomLookupItemReturnObject>(GetRandomLookup<float>(randomType, uuid, pivot, gap, limit), true);
        }

        public BackendRandomLookupItemReturnObject GetRandomLookup(RandomLookupType randomType, string uuid, double pivot, int gap, int limit)
        {
            return Backend.GetRequestSender().SendRequest<BackendRandomLookupItemReturnObject>(GetRandomLookup<double>(randomType, uuid, pivot, gap, limit), true);
        }

        /// <summary>
        /// Async query. The callback receives the same return object as the blocking overload.
        /// </summary>
        public void GetRandomLookup(RandomLookupType randomType, string uuid, int pivot, int gap, int limit, Backend.BackendCallback<BackendRandomLookupItemReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendRandomLookupItemReturnObject>(GetRandomLookup<int>(randomType, uuid, pivot, gap, limit), backendCallback, true);
        }

        public void GetRandomLookup(RandomLookupType randomType, string uuid, long pivot, int gap, int limit, Backend.BackendCallback<BackendRandomLookupItemReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendRandomLookupItemReturnObject>(GetRandomLookup<long>(randomType, uuid, pivot, gap, limit), backendCallback, true);
        }

        public void GetRandomLookup(RandomLookupType randomType, string uuid, float pivot, int gap, int limit, Backend.BackendCallback<BackendRandomLookupItemReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendRandomLookupItemReturnObject>(GetRandomLookup<float>(randomType, uuid, pivot, gap, limit), backendCallback, true);
        }

        public void GetRandomLookup(RandomLookupType randomType, string uuid, double pivot, int gap, int limit, Backend.BackendCallback<BackendRandomLookupItemReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendRandomLookupItemReturnObject>(GetRandomLookup<double>(randomType, uuid, pivot, gap, limit), backendCallback, true);
        }

        /// <summary>
        /// Lists the random-lookup tables. It takes no arguments and builds its request inline
        /// without a try block, so an exception thrown by the request factory reaches the caller.
        /// </summary>
        public BackendRandomLookupTableItemReturnObject GetRandomLookupList()
        {
            return Backend.GetRequestSender().SendRequest<BackendRandomLookupTableItemReturnObject>(RequestBuilders.RequestFactory.CreateAuthorizedRequest(Api.EndpointRegistry.GetRandomDataTableListV1, null), true);
        }

        public void GetRandomLookupList(Backend.BackendCallback<BackendRandomLookupTableItemReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendRandomLookupTableItemReturnObject>(RequestBuilders.RequestFactory.CreateAuthorizedRequest(Api.EndpointRegistry.GetRandomDataTableListV1, null), backendCallback, true);
        }

        /// <summary>
        /// One row of a player query result. The score is kept as the string form of the JSON
        /// value, not as a number.
        /// </summary>
        public class BackendPlayerRandomLookupItem
        {
            public string gamerInDate;
            public string score;

            public override string ToString()
            {
                return $"gamerInDate: {this.gamerInDate}\n score: {this.score}";
            }
        }

        /// <summary>
        /// One row of a guild query result. The guild name comes straight from the row.
        /// </summary>
        public class BackendGuildRandomLookupItem
        {
            public string guildInDate;
            public string score;
            public string guildName;

            public override string ToString()
            {
                return $"guildInDate: {this.guildInDate}\n score: {this.score}\n guildName: {this.guildName}\n";
            }
        }

        /// <summary>
        /// Holds a query response and lazily parses it into one of two cached lists. Both getters
        /// read the same rows, so only the getter matching the queried type yields meaningful
        /// items.
        /// </summary>
        public class BackendRandomLookupItemReturnObject : BackendReturnObject
        {
            private List<BackendPlayerRandomLookupItem> playerList;
            private List<BackendGuildRandomLookupItem> guildList;

            public List<BackendPlayerRandomLookupItem> GetReturnValueByPlayerRandomLookupItemList()
            {
                try
                {
                    // A failed response returns the still-null cache, so callers must handle null.
                    // A list built by an earlier call is returned without parsing the rows again.
                    if (!IsSuccess() || playerList != null)
                    {
                        return playerList;
                    }

                    // The list is stored before parsing. If a row throws partway through, the
                    // partly filled list stays cached and is returned by this and every later
                    // call.
                    playerList = new List<BackendPlayerRandomLookupItem>();
                    
                    var index = GetJsonRows();

                    for (var i = 0; i < index.Count; i++)
                    {
                        var item = new BackendPlayerRandomLookupItem();

                        // A row that lacks one of these keys throws, and the catch below logs the
                        // error and ends the loop.
                        item.gamerInDate = index[i]["gamerInDate"].ToString();
                        item.score = index[i]["score"].ToString();

                        playerList.Add(item);
                    }
                }
                catch (System.Exception ex)
                {
                    DebugLogging.Logger.LogErrorMessage("GetReturnValueByPlayerRandomLookupItemList : " + ex.Message);
                }

                return playerList;
            }

            public List<BackendGuildRandomLookupItem> GetReturnValueByGuildRandomLookupItemList()
            {
                try
                {
                    // Same caching and null rules as the player getter, applied to the guild
                    // cache.
                    if (!IsSuccess() || guildList != null)
                    {
                        return guildList;
                    }

                    guildList = new List<BackendGuildRandomLookupItem>();

                    var index = GetJsonRows();

                    for (var i = 0; i < index.Count; i++)
                    {
                        var item = new BackendGuildRandomLookupItem();
                        item.guildInDate = index[i]["guildInDate"].ToString();
                        item.score = index[i]["score"].ToString();
                        // A guild row must carry all three keys. A missing key stops parsing at
                        // that row.
                        item.guildName = index[i]["guildName"].ToString();
                        guildList.Add(item);
                    }
                }
                catch (System.Exception ex)
                {
                    DebugLogging.Logger.LogErrorMessage("GetReturnValueByGuildRandomLookupItemList : " + ex.Message);
                }

                return guildList;
            }
        }

        /// <summary>
        /// One entry of the table list, pairing a table's title and uuid with whether it holds
        /// player or guild data.
        /// </summary>
        public class BackendRandomLookupTableItem
        {
            public string title;
            public string uuid;
            /// <summary>
            /// Holds the type parsed from the response string, so it can be passed straight back
            /// into the request methods above.
            /// </summary>
            public RandomLookupType randomtype;

            public override string ToString()
            {
                return $"title: {this.title}\n" + $"uuid: {this.uuid}\n" + $"randomtype: {this.randomtype}";
            }
        }

        /// <summary>
        /// Holds the table-list response and caches the parsed list with the same null and
        /// partial-list rules as the query return object.
        /// </summary>
        public class BackendRandomLookupTableItemReturnObject : BackendReturnObject
        {
            private List<BackendRandomLookupTableItem> tableList;

            public List<BackendRandomLookupTableItem> GetReturnValueByRandomLookupTableList()
            {
                try
                {
                    // Returns null when the response failed, and the cached list once it has been
                    // built.
                    if (!IsSuccess() || tableList != null)
                    {
                        return tableList;
                    }

                    tableList = new List<BackendRandomLookupTableItem>();

                    var row = GetJsonRows();

                    for (var i = 0; i < row.Count; i++)
                    {
                        // Each row is converted by the helper below. A row that throws stops the
                        // loop, leaving the earlier rows in the cached list.
                        tableList.Add(GetAnnouncementItem(row[i]));
                    }
                }
                catch (System.Exception ex)
                {
                    DebugLogging.Logger.LogErrorMessage("GetAnnouncementList : " + ex.Message);
                }

                return tableList;
            }

            /// <summary>
            /// Maps one JSON row to a table item. It mirrors the builders' mapping in reverse:
            /// "user" becomes Player, and any other randomType string becomes Guild.
            /// </summary>
            private BackendRandomLookupTableItem GetAnnouncementItem(LitJson.JsonData row)
            {
                var item = new BackendRandomLookupTableItem();
                item.title = row["title"].ToString();
                item.uuid = row["uuid"].ToString();

                // The comparison is exact and case-sensitive, so "User" would be read as Guild.
                if (row["randomType"].ToString() == "user")
                {
                    item.randomtype = RandomLookupType.Player;
                }
                else
                {
                    item.randomtype = RandomLookupType.Guild;
                }

                return item;
            }
        }
    }
}
