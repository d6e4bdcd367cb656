/*
 * Wraps the player-to-player mail endpoints of the backend: listing, deleting, receiving one mail
 * or all mails, and sending a mail that points at a table row and column. Each public operation
 * has a blocking overload that returns a typed result and an async overload that takes a callback,
 * and both hand the same kind of request to Backend.GetRequestSender(). Body requests are built by
 * private Make helpers from a Param whose value is sent as a SortedList. The nested return-object
 * classes parse the response JSON: the list result caches its parsed items, while the content
 * results parse again on every call.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using BackEnd.Utils;
using LitJson;
using RequestBuilders;
using Api;
using BackendRequests;
using DebugLogging;

namespace BackEnd.Functions
{
    public class PlayerMailFunctions : Singleton<PlayerMailFunctions>
    {
        /// <summary>
        /// Holds one mail entry from the "postList" response; every field is kept as the string
        /// form of its JSON value, with no date or number parsing.
        /// </summary>
        public class BackendPlayerMailItem
        {
            public string content;
            public string expirationDate;
            public string receiverInDate;
            public string columnOfItemLocation;
            public string tableOfItemLocation;
            public string receiverNickname;
            public string receivedDate;
            public string sender;
            public string inDate;
            public string senderNickname;
            public string senderInDate;
            public string sentDate;
            public string title;
            public string item;

            /// <summary>
            /// Starting every field as empty means a fresh instance, or an optional key missing
            /// from the response, reads as "" rather than null.
            /// </summary>
            public BackendPlayerMailItem()
            {
                content = string.Empty;
                expirationDate = string.Empty;
                receiverInDate = string.Empty;
                columnOfItemLocation = string.Empty;
                tableOfItemLocation = string.Empty;
                receiverNickname = string.Empty;
                receivedDate = string.Empty;
                sender = string.Empty;
                inDate = string.Empty;
                senderNickname = string.Empty;
                senderInDate = string.Empty;
                sentDate = string.Empty;
                title = string.Empty;
                item = string.Empty;
            }

            /// <summary>
            /// Writes one "name : value" line per field in declaration order, so an empty field
            /// shows as "name : " with nothing after it.
            /// </summary>
            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendLine("content : " + content);
                stringBuilder.AppendLine("expirationDate : " + expirationDate);
                stringBuilder.AppendLine("receiverInDate : " + receiverInDate);
                stringBuilder.AppendLine("columnOfItemLocation : " + columnOfItemLocation);
                stringBuilder.AppendLine("tableOfItemLocation : " + tableOfItemLocation);
                stringBuilder.AppendLine("receiverNickname : " + receiverNickname);
                stringBuilder.AppendLine("receivedDate : " + receivedDate);
                stringBuilder.AppendLine("sender : " + sender);
                stringBuilder.AppendLine("inDate : " + inDate);
                stringBuilder.AppendLine("senderNickname : " + senderNickname);
                stringBuilder.AppendLine("senderInDate : " + senderInDate);
                stringBuilder.AppendLine("sentDate : " + sentDate);
                stringBuilder.AppendLine("title : " + title);
                stringBuilder.AppendLine("item : " + item);
                return stringBuilder.ToString();
            }
        }

        public class BackendPlayerMailReturnObject : BackendReturnObject
        {
            /// <summary>
            /// Null means not parsed yet; once assigned, every later call returns this same list
            /// instance, including a list left partly filled by an exception.
            /// </summary>
            private List<BackendPlayerMailItem> playerMailItemList = null;
            /// <summary>
            /// Parses lazily from "postList" on the first successful call and caches the result. A
            /// failed request returns whatever the field already holds, which is null if parsing
            /// never ran, not an empty list.
            /// </summary>
            public List<BackendPlayerMailItem> GetReturnValueByPlayerMailItemList()
            {
                try
                {
                    // Either check skips parsing: a failed response is not read at all, and a
                    // cached list is returned without parsing the JSON again.
                    if (false == IsSuccess() || null != this.playerMailItemList)
                    {
                        return playerMailItemList;
                    }

                    playerMailItemList = new List<BackendPlayerMailItem>();

                    // Keys read without ContainsKey (content, expirationDate, receiverInDate,
                    // itemLocation, sender, inDate) must be present; a missing one throws and ends
                    // the loop early.
                    foreach (JsonData item in GetJson()["postList"])
                    {
                        BackendPlayerMailItem mailItem = new BackendPlayerMailItem();
                        mailItem.content = item["content"].ToString();
                        mailItem.expirationDate = item["expirationDate"].ToString();
                        mailItem.receiverInDate = item["receiverInDate"].ToString();
                        // The nested itemLocation object is split into two flat fields, so it must
                        // carry both "column" and "table".
                        mailItem.columnOfItemLocation = item["itemLocation"]["column"].ToString();
                        mailItem.tableOfItemLocation = item["itemLocation"]["table"].ToString();
                        // From here on, optional keys fall back to an empty string instead of
                        // throwing, so mails that lack them still parse.
                        mailItem.receiverNickname = item.ContainsKey("receiverNickname") ? item["receiverNickname"].ToString() : string.Empty;
                        mailItem.receivedDate = item.ContainsKey("receivedDate") ? item["receivedDate"].ToString() : string.Empty;
                        mailItem.sender = item["sender"].ToString();
                        mailItem.inDate = item["inDate"].ToString();
                        mailItem.senderNickname = item.ContainsKey("senderNickname") ? item["senderNickname"].ToString() : string.Empty;
                        mailItem.senderInDate = item.ContainsKey("senderInDate") ? item["senderInDate"].ToString() : string.Empty;
                        mailItem.sentDate = item.ContainsKey("sentDate") ? item["sentDate"].ToString() : string.Empty;
                        mailItem.title = item.ContainsKey("title") ? item["title"].ToString() : string.Empty;
                        mailItem.item = item.ContainsKey("item") ? item["item"].ToString() : string.Empty;
                        playerMailItemList.Add(mailItem);
                    }
                }
                catch (Exception e)
                {
                    // Only the message is logged; items added before the failing entry stay in the
                    // cached list, so later calls return that partial list without retrying.
                    Logger.LogErrorMessage("GetReturnValueByPlayerMailItemList : " + e.Message);
                }

                return playerMailItemList;
            }
        }

        public class BackendPlayerMailContentListReturnObject : BackendReturnObject
        {
            /// <summary>
            /// Builds a new list on every call from the "postItems" array of the unmarshalled JSON,
            /// storing each element's string form. A failed request gives an empty list, and an
            /// exception gives whatever was collected before it.
            /// </summary>
            public List<string> GetReturnValueByPlayerMailContentList()
            {
                List<string> playerMailContentList = new List<string>();

                try
                {
                    if (IsSuccess())
                    {
                        foreach (JsonData item in GetUnmarshalledJson()["postItems"])
                        {
                            playerMailContentList.Add(item.ToString());
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogErrorMessage("GetReturnValueByPlayerMailContentList : " + e.Message);
                }

                return playerMailContentList;
            }
        }

        public class BackendPlayerMailContentReturnObject : BackendReturnObject
        {
            /// <summary>
            /// Returns only the first element of "postItems" as a string. A failed request, a
            /// missing key or an empty array all end in an empty string, the last two after logging
            /// the exception.
            /// </summary>
            public string GetReturnValueByPlayerMailContent()
            {
                try
                {
                    if (IsSuccess())
                    {
                        return GetUnmarshalledJson()["postItems"][0].ToString();
                    }
                }
                catch (Exception e)
                {
                    Logger.LogErrorMessage("GetReturnValueByPlayerMailContent : " + e.Message);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The mail's inDate goes into the request as a positional argument of the endpoint rather
        /// than as a body, unlike the receive and send calls below.
        /// </summary>
        public BackendReturnObject DeleteMail(string mailInDate)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.DeleteUserPostItem, new object[] { mailInDate }), true);
        }

        /// <summary>
        /// Same request as the blocking overload; the result reaches the caller only through the
        /// callback.
        /// </summary>
        public void DeleteMail(string mailInDate, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.DeleteUserPostItem, new object[] { mailInDate }), backendCallback, true);
        }

        /// <summary>
        /// The limit is passed positionally to the list endpoint; the returned object is parsed
        /// only when GetReturnValueByPlayerMailItemList is called.
        /// </summary>
        public BackendPlayerMailReturnObject GetPlayerMailList(int limit)
        {
            return Backend.GetRequestSender().SendRequest<BackendPlayerMailReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetUserPostList, new object[] { limit }), true);
        }

        public void GetPlayerMailList(int limit, Backend.BackendCallback<BackendPlayerMailReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetUserPostList, new object[] { limit }), backendCallback, true);
        }

        public BackendPlayerMailReturnObject GetPlayerMailList()
        {
            // The parameterless overloads fix the page size at 10 and delegate to the limit
            // overloads.
            int limit = 10;
            return GetPlayerMailList(limit);
        }

        public void GetPlayerMailList(Backend.BackendCallback<BackendPlayerMailReturnObject> backendCallback)
        {
            int limit = 10;
            GetPlayerMailList(limit, backendCallback);
        }

        /// <summary>
        /// Shared by both ReadAllPlayerMail overloads, so the blocking and async paths always send
        /// the same body, which contains only postType "user".
        /// </summary>
        private SignedRequest MakeGetAllPlayerMail()
        {
            Param param = new Param();
            param.Add("postType", "user");
            return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(EndpointRegistry.ReceiveUserPostItemAll, param.GetValue(), null);
        }

        /// <summary>
        /// The response is read through BackendPlayerMailContentListReturnObject, which turns
        /// "postItems" into a list of strings.
        /// </summary>
        public BackendPlayerMailContentListReturnObject ReadAllPlayerMail()
        {
            return Backend.GetRequestSender().SendRequest<BackendPlayerMailContentListReturnObject>(MakeGetAllPlayerMail(), true);
        }

        public void ReadAllPlayerMail(Backend.BackendCallback<BackendPlayerMailContentListReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync(MakeGetAllPlayerMail(), backendCallback, true);
        }

        /// <summary>
        /// Same body as the receive-all request plus "postInDate", which picks the single mail to
        /// receive.
        /// </summary>
        private SignedRequest MakeGetPlayerMail(string mailInDate)
        {
            Param param = new Param();
            param.Add("postType", "user");
            param.Add("postInDate", mailInDate);
            return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(EndpointRegistry.ReceiveUserPostItem, param.GetValue(), null);
        }

        /// <summary>
        /// The response is read through BackendPlayerMailContentReturnObject, which keeps only the
        /// first entry of "postItems".
        /// </summary>
        public BackendPlayerMailContentReturnObject ReadPlayerMail(string mailInDate)
        {
            return Backend.GetRequestSender().SendRequest<BackendPlayerMailContentReturnObject>(MakeGetPlayerMail(mailInDate), true);
        }

        public void ReadPlayerMail(string mailInDate, Backend.BackendCallback<BackendPlayerMailContentReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync(MakeGetPlayerMail(mailInDate), backendCallback, true);
        }

        /// <summary>
        /// Renames the arguments to the body keys: playerInDate becomes "receiverInDate" and
        /// rowInDate becomes "inDate". The table and column keys share their names with the
        /// itemLocation fields parsed from the mail list.
        /// </summary>
        private SignedRequest MakeSendPlayerMail(string playerInDate, string title, string content, string tableName, string rowInDate, string column)
        {
            Param param = new Param();
            param.Add("receiverInDate", playerInDate);
            param.Add("title", title);
            param.Add("content", content);
            param.Add("table", tableName);
            param.Add("inDate", rowInDate);
            param.Add("column", column);
            return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(EndpointRegistry.SendPost, param.GetValue(), null);
        }

        /// <summary>
        /// Blocking send; success or failure is read from the plain BackendReturnObject, since no
        /// mail-specific parsing applies.
        /// </summary>
        public BackendReturnObject SendMail(string playerInDate, string title, string content, string tableName, string rowInDate, string column)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(MakeSendPlayerMail(playerInDate, title, content, tableName, rowInDate, column), true);
        }

        /// <summary>
        /// Async send built by the same helper, so both overloads always send identical bodies for
        /// the same arguments.
        /// </summary>
        public void SendMail(string playerInDate, string title, string content, string tableName, string rowInDate, string column, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync(MakeSendPlayerMail(playerInDate, title, content, tableName, rowInDate, column), backendCallback, true);
        }
    }
}
