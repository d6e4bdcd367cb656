/*
 * Wraps the backend's friend endpoints: it lists friends and sent and received friend requests,
 * and it sends, accepts, rejects and cancels requests and removes friends. Each operation has a
 * private packer that clamps or checks its arguments and builds a SignedRequest through
 * RequestFactory. If anything throws while building, the packer returns an error request with
 * status 400 instead. Public overloads pass that request to Backend.GetRequestSender(), using
 * SendRequest to return the result or SendRequestAsync to hand it to a callback. Results come back
 * as BackendReturnObject subclasses whose getters turn the JSON rows into item objects, but only
 * for successful responses.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LitJson;
using BackEnd.Utils;
using Api;
using ApiRequests;
using BackendRequests;
using DebugLogging;
using RequestBuilders;

namespace BackEnd.Functions
{
    /// <summary>
    /// Has no fields of its own, so every public method builds a fresh request on each call and
    /// calls can be made in any order.
    /// </summary>
    public class FriendFunctions : Singleton<FriendFunctions>
    {
        /// <summary>
        /// One friend row, with every value kept as the string form of its JSON field; nickname
        /// stays null when the row has no such key.
        /// </summary>
        public class BackendFriendItem
        {
            public string nickname;
            public string inDate;
            public string lastLogin;
            public string createdAt;

            /// <summary>
            /// Writes one "key : value" line per field with AppendLine; a null nickname prints as
            /// an empty value after its label.
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();

                sb.AppendLine("nickname : " + nickname);
                sb.AppendLine("inDate : " + inDate);
                sb.AppendLine("lastLogin : " + lastLogin);
                sb.AppendLine("createdAt : " + createdAt);

                return sb.ToString();
            }

        }
        
        public class BackendFriendReturnObject : BackendReturnObject
        {
            /// <summary>
            /// Builds a new list on every call with no caching, and never returns null. A failed
            /// response or absent rows gives an empty list. If reading a row throws, the loop
            /// stops, and the rows parsed before it are still returned. For example, with three
            /// rows where the second lacks lastLogin, the list holds only the first row.
            /// </summary>
            public List<BackendFriendItem> GetReturnValueByFriendList()
            {
                List<BackendFriendItem> rows = new List<BackendFriendItem>();
                
                try
                {
                    // For a failed response the caller gets an empty list, not null.
                    if (!IsSuccess())
                    {
                        return rows;
                    }

                    // Null rows are treated as a friend list with no entries.
                    JsonData jsonRows = GetUnmarshalledJsonRows();

                    if (jsonRows == null)
                    {
                        return rows;
                    }

                    for (int i = 0; i < jsonRows.Count; i++)
                    {
                        BackendFriendItem eachRow = new BackendFriendItem();
                        // Only nickname is optional; inDate, lastLogin and createdAt are read
                        // without a key check, so a row missing one of them ends parsing through
                        // the catch below.
                        if (jsonRows[i].ContainsKey("nickname"))
                        {
                            eachRow.nickname = jsonRows[i]["nickname"].ToString();
                        }
                        eachRow.inDate = jsonRows[i]["inDate"].ToString();
                        eachRow.lastLogin = jsonRows[i]["lastLogin"].ToString();
                        eachRow.createdAt = jsonRows[i]["createdAt"].ToString();
                        

                        rows.Add(eachRow);
                    }
                }
                catch (Exception e)
                {
                    // Only the message is logged; the partial list is returned after this block.
                    Logger.LogMessage("GetReturnValueByFriendItemList : " + e.Message);
                }
                return rows;
            }
        }
        
        /// <summary>
        /// One friend-request row: the same fields as a friend row minus lastLogin, with nickname
        /// again optional.
        /// </summary>
        public class BackendFriendRequestItem
        {
            public string nickname;
            public string inDate;
            public string createdAt;

            /// <summary>
            /// Uses "\n" line endings rather than AppendLine.
            /// </summary>
            public override string ToString()
            {
                return "nickname : " + nickname + "\n" +
                       "inDate : " + inDate + "\n" +
                       "createdAt : " + createdAt + "\n"
                    ;
            }
        }

        /// <summary>
        /// Unlike the friend-list result, this result caches its parsed list so later calls skip
        /// parsing.
        /// </summary>
        public class BackendFriendRequestReturnObject : BackendReturnObject
        {
            /// <summary>
            /// Null means "not parsed yet"; once set, the same list instance is handed back on
            /// every later call, so changes a caller makes to it are seen by later callers.
            /// </summary>
            private List<BackendFriendRequestItem> rows;
            
            public BackendFriendRequestReturnObject()
            {
                rows = null;
            }

            /// <summary>
            /// Returns null for a failed response, unlike the friend-list getter, which returns an
            /// empty list. On success the first call parses and caches the rows, and later calls
            /// return the cached list as is, including one left partial by an exception.
            /// </summary>
            public List<BackendFriendRequestItem> GetReturnValueByFriendRequestList()
            {
                try
                {
                    // One check covers both early exits: a failed response returns the still-null
                    // field, and an already parsed response returns the cache.
                    if (!IsSuccess() || rows != null)
                    {
                        return rows;
                    }
                    // Assigned before parsing so that absent rows or a mid-loop exception still
                    // leave a non-null, possibly partial, list cached.
                    rows = new List<BackendFriendRequestItem>();
                    
                    JsonData jsonRows = GetUnmarshalledJsonRows();

                    if (jsonRows == null)
                    {
                        return rows;
                    }

                    // inDate and createdAt are required per row; a missing one throws and stops
                    // the loop with the rows so far kept.
                    for (int i = 0; i < jsonRows.Count; i++)
                    {
                        BackendFriendRequestItem eachRow = new BackendFriendRequestItem();
 
                        if (jsonRows[i].ContainsKey("nickname"))
                        {
                            eachRow.nickname = jsonRows[i]["nickname"].ToString();
                        }

                        eachRow.inDate = jsonRows[i]["inDate"].ToString();
                        eachRow.createdAt = jsonRows[i]["createdAt"].ToString();


                        rows.Add(eachRow);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogMessage("GetReturnValueByFriendRequestItemList : " + e.Message);
                }

                return rows;
            }
        }

        /// <summary>
        /// Clamps the paging values before building the request. A negative limit falls back to 10
        /// and a limit above 100 becomes 100; offset is held to 0..100. For example, limit -5 and
        /// offset 250 become limit 10 and offset 100, while limit 0 passes through unchanged. The
        /// values go as an ordered argument array, limit first.
        /// </summary>
        private SignedRequest getFriendListPacker(int limit, int offset)
        {
            ApiRequest type = EndpointRegistry.GetFriendList;
            try
            {
                if (limit < 0)
                {
                    limit = 10;
                }

                if (limit > 100)
                {
                    limit = 100;
                }

                if (offset > 100)
                {
                    offset = 100;
                }

                if (offset < 0)
                {
                    offset = 0;
                }

                return RequestFactory.CreateAuthorizedRequest(type, new object[] { limit, offset });

            }
            catch (Exception e)
            {
                // Any exception is returned as an error request in place of a normal one, so the
                // public overloads need no try/catch of their own.
                return RequestFactory.CreateErrorRequest(type, 400, "BadRequestException" ,e.Message);
                
            }
        }

        /// <summary>
        /// Delegates with the default page of limit 10 and offset 0.
        /// </summary>
        public void GetFriendList(Backend.BackendCallback<BackendFriendReturnObject> callback)
        {
            GetFriendList(10, 0, callback);
        }
        
        public void GetFriendList(int limit, Backend.BackendCallback<BackendFriendReturnObject> callback)
        {
            GetFriendList(limit, 0, callback);
        }

        /// <summary>
        /// All callback overloads of the friend list end here, so the clamping in the packer
        /// applies to each of them.
        /// </summary>
        public void GetFriendList(int limit, int offset, Backend.BackendCallback<BackendFriendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendFriendReturnObject>(getFriendListPacker(limit, offset), callback);
        }

        /// <summary>
        /// The optional parameters give the same defaults as the callback overloads; the result is
        /// returned directly rather than through a callback.
        /// </summary>
        public BackendFriendReturnObject GetFriendList(int limit = 10, int offset = 0)
        {
            return Backend.GetRequestSender().SendRequest<BackendFriendReturnObject>(getFriendListPacker(limit, offset));
        }

        /// <summary>
        /// Same clamping rules as the friend-list packer, aimed at the sent-requests endpoint.
        /// </summary>
        private SignedRequest getSentFriendRequestListPacker(int limit, int offset)
        {
            ApiRequest type = EndpointRegistry.GetSentRequestList;
            try
            {
                if (limit < 0)
                {
                    limit = 10;
                }

                if (limit > 100)
                {
                    limit = 100;
                }

                if (offset > 100)
                {
                    offset = 100;
                }

                if (offset < 0)
                {
                    offset = 0;
                }

                return RequestFactory.CreateAuthorizedRequest(type, new object[] { limit, offset });

            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(type, 400, "BadRequestException" ,e.Message);
                
            }
        }
        /// <summary>
        /// These overloads each call the packer directly instead of chaining to one another, but
        /// they use the same defaults of 10 and 0.
        /// </summary>
        public void GetSentFriendRequestList(Backend.BackendCallback<BackendFriendRequestReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendFriendRequestReturnObject>(getSentFriendRequestListPacker(10, 0),
                callback);
        }

        public void GetSentFriendRequestList(int limit, Backend.BackendCallback<BackendFriendRequestReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendFriendRequestReturnObject>(
                getSentFriendRequestListPacker(limit, 0), callback);
        }
        
        public void GetSentFriendRequestList(int limit, int offset, Backend.BackendCallback<BackendFriendRequestReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendFriendRequestReturnObject>(
                getSentFriendRequestListPacker(limit, offset), callback);
        }

        public BackendFriendRequestReturnObject GetSentFriendRequestList()
        {
            return Backend.GetRequestSender().SendRequest<BackendFriendRequestReturnObject>(
                getSentFriendRequestListPacker(10, 0));
        }
        
        public BackendFriendRequestReturnObject GetSentFriendRequestList(int limit)
        {
            return Backend.GetRequestSender().SendRequest<BackendFriendRequestReturnObject>(
                getSentFriendRequestListPacker(limit, 0));
        }
        
        public BackendFriendRequestReturnObject GetSentFriendRequestList(int limit, int offset)
        {
            return Backend.GetRequestSender().SendRequest<BackendFriendRequestReturnObject>(
                getSentFriendRequestListPacker(limit, offset));
        }

        /// <summary>
        /// Same clamping rules again, for the received-requests endpoint.
        /// </summary>
        private SignedRequest getUnresolvedFriendRequestListPacker(int limit, int offset)
        {
            ApiRequest type = EndpointRegistry.GetReceivedRequestList;
            try
            {
                if (limit < 0)
                {
                    limit = 10;
                }

                if (limit > 100)
                {
                    limit = 100;
                }

                if (offset > 100)
                {
                    offset = 100;
                }

                if (offset < 0)
                {
                    offset = 0;
                }

                return RequestFactory.CreateAuthorizedRequest(type, new object[] { limit, offset });

            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(type, 400, "BadRequestException" ,e.Message);
                
            }
        }
        /// <summary>
        /// Chains to the three-argument overload with limit 10 and offset 0.
        /// </summary>
        public void GetUnresolvedFriendRequestList(Backend.BackendCallback<BackendFriendRequestReturnObject> callback)
        {
            GetUnresolvedFriendRequestList(10, 0, callback);
        }
        
        public void GetUnresolvedFriendRequestList(int limit, Backend.BackendCallback<BackendFriendRequestReturnObject> callback)
        {
            GetUnresolvedFriendRequestList(limit, 0, callback);
        }
        
        public void GetUnresolvedFriendRequestList(int limit, int offset, Backend.BackendCallback<BackendFriendRequestReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendFriendRequestReturnObject>(
                getUnresolvedFriendRequestListPacker(limit, offset), callback);
        }
        
        /// <summary>
        /// The synchronous overloads chain the same way, ending in the two-argument form.
        /// </summary>
        public BackendFriendRequestReturnObject GetUnresolvedFriendRequestList()
        {
            return GetUnresolvedFriendRequestList(10, 0);
        }
        
        public BackendFriendRequestReturnObject GetUnresolvedFriendRequestList(int limit)
        {
            return GetUnresolvedFriendRequestList(limit, 0);
        }
        
        public BackendFriendRequestReturnObject GetUnresolvedFriendRequestList(int limit, int offset)
        {
            return Backend.GetRequestSender().SendRequest<BackendFriendRequestReturnObject>(
                getUnresolvedFriendRequestListPacker(limit, offset));
        }

        /// <summary>
        /// A null or empty id throws inside the try, so the caller gets a 400 error request with
        /// the message "playerInDate is null or empty" instead of an exception. A valid id is sent
        /// as a positional argument, not in a body.
        /// </summary>
        private SignedRequest rejectFriendRequestPacker(string playerInDate)
        {
            ApiRequest type = EndpointRegistry.RejectFriend;
            try
            {
                if (string.IsNullOrEmpty(playerInDate))
                {
                    throw new Exception("playerInDate is null or empty");
                }

                return RequestFactory.CreateAuthorizedRequest(type, new object[] { playerInDate });

            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(type, 400, "BadRequestException" ,e.Message);
                
            }
        }
        
        public void RejectFriendRequest(string playerInDate, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(rejectFriendRequestPacker(playerInDate), callback);
        }
        
        public BackendReturnObject RejectFriendRequest(string playerInDate)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(rejectFriendRequestPacker(playerInDate));
        }

        /// <summary>
        /// Same check and argument shape as rejecting, but it targets the endpoint for revoking a
        /// request this player sent.
        /// </summary>
        private SignedRequest cancelFriendRequestPacker(string playerInDate)
        {
            ApiRequest type = EndpointRegistry.RevokeSentRequest;
            try
            {
                if (string.IsNullOrEmpty(playerInDate))
                {
                    throw new Exception("playerInDate is null or empty");
                }

                return RequestFactory.CreateAuthorizedRequest(type, new object[] { playerInDate });

            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(type, 400, "BadRequestException" ,e.Message);
                
            }
        }
        
        public void CancelFriendRequest(string playerInDate, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(cancelFriendRequestPacker(playerInDate), callback);
        }

        public BackendReturnObject CancelFriendRequest(string playerInDate)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(cancelFriendRequestPacker(playerInDate));
        }

        /// <summary>
        /// Unlike reject and cancel, this sends the id in a request body, under the key
        /// "gamerInDate".
        /// </summary>
        private SignedRequest acceptFriendRequestPacker(string playerInDate)
        {
            ApiRequest type = EndpointRegistry.AcceptFriend;
            try
            {
                if (string.IsNullOrEmpty(playerInDate))
                {
                    throw new Exception("playerInDate is null or empty");
                }

                Param param = new Param();
                param.Add("gamerInDate", playerInDate);


                return RequestFactory.CreateAuthorizedBodyRequest(type, param.GetValue());

            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(type, 400, "BadRequestException" ,e.Message);
                
            }
        }
        
        public void AcceptFriendRequest(string playerInDate, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(acceptFriendRequestPacker(playerInDate), callback);
        }

        public BackendReturnObject AcceptFriendRequest(string playerInDate)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(acceptFriendRequestPacker(playerInDate));
        }

        /// <summary>
        /// Same body shape and key as accepting, aimed at the endpoint for sending a new friend
        /// request.
        /// </summary>
        private SignedRequest sendFriendRequestPacker(string playerInDate)
        {
            ApiRequest type = EndpointRegistry.RequestFriend;
            try
            {
                if (string.IsNullOrEmpty(playerInDate))
                {
                    throw new Exception("playerInDate is null or empty");
                }

                Param param = new Param();
                param.Add("gamerInDate", playerInDate);


                return RequestFactory.CreateAuthorizedBodyRequest(type, param.GetValue());

            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(type, 400, "BadRequestException" ,e.Message);
                
            }
        }
        public void SendFriendRequest(string playerInDate, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(sendFriendRequestPacker(playerInDate), callback);
        }

        public BackendReturnObject SendFriendRequest(string playerInDate)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(sendFriendRequestPacker(playerInDate));
        }

        /// <summary>
        /// Sends the id as a positional argument, like reject and cancel; an empty id becomes a 400
        /// error request.
        /// </summary>
        private SignedRequest deleteFriendPacker(string playerInDate)
        {
            ApiRequest type = EndpointRegistry.BreakFriend;
            try
            {
                if (string.IsNullOrEmpty(playerInDate))
                {
                    throw new Exception("playerInDate is null or empty");
                }

                return RequestFactory.CreateAuthorizedRequest(type, new object[] { playerInDate });

            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(type, 400, "BadRequestException" ,e.Message);
                
            }
        }
        public void DeleteFriend(string playerInDate, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(deleteFriendPacker(playerInDate), callback);
        }
        
        public BackendReturnObject DeleteFriend(string playerInDate)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(deleteFriendPacker(playerInDate));
        }
    }
}
