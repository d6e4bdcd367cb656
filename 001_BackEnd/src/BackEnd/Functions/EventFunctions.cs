/*
 * Fetches events from the server, either one at a time or as paged lists in two formats, and turns
 * the JSON replies into BackendEventItem objects. Each public GetEvent or GetEventList overload,
 * plain or V2, builds a SignedRequest through a private Event_* builder. It then either blocks on
 * SendRequest or hands a callback to SendRequestAsync, passing true in both cases. Every reply
 * type is BackendEventReturnObject, whose GetReturnValueByEventList parses on first call and
 * caches the list. ConvertToEventItemList picks the V1 or V2 row layout by the presence of an
 * "eventTitle" key, not by which endpoint was called.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LitJson;
using BackEnd.Utils;
using Api;
using BackendRequests;
using DebugLogging;
using RequestBuilders;

namespace BackEnd.Functions
{
    /// <summary>
    /// Singleton with no fields of its own; every call builds a fresh request, so the overloads
    /// share no state between calls.
    /// </summary>
    public class EventFunctions : Singleton<EventFunctions>
    {
        /// <summary>
        /// Data holder filled only by ConvertToEventItemList. V1 rows set title, and V2 rows set
        /// eventTitle, fallback and language. Any field the reply lacks keeps its default: null
        /// strings, false, or DateTime.MinValue.
        /// </summary>
        public class BackendEventItem
        {
            public string uuid;
            public string content;
            public string contentImageKey;
            public string popUpImageKey;
            public DateTime postingDate;
            public DateTime startDate;
            public DateTime endDate;
            public string inDate;
            public string linkUrl;
            public string author;
            public bool isPublic;
            public string linkButtonName;
            public string title;

            /// <summary>
            /// These three fields are set only on the V2 path, and fallback and language only if
            /// the nested content object carries them.
            /// </summary>
            public bool fallback;
            public string language;
            public string eventTitle;

            /// <summary>
            /// One "name : value" line per field, all 16 fields. The DateTime lines use the current
            /// culture's default format, and null strings print as empty after the colon.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("uuid : " + uuid);
                sb.AppendLine("content : " + content);
                sb.AppendLine("contentImageKey : " + contentImageKey);
                sb.AppendLine("popUpImageKey : " + popUpImageKey);
                sb.AppendLine($"postingDate : {postingDate}");
                sb.AppendLine($"startDate : {startDate}");
                sb.AppendLine($"endDate : {endDate}");
                sb.AppendLine("inDate : " + inDate);
                sb.AppendLine("linkUrl : " + linkUrl);
                sb.AppendLine("author : " + author);
                sb.AppendLine($"isPublic : {isPublic}");
                sb.AppendLine("linkButtonName : " + linkButtonName);
                sb.AppendLine("title : " + title);
                sb.AppendLine($"fallback : {fallback}");
                sb.AppendLine("language : " + language);
                sb.AppendLine("eventTitle : " + eventTitle);

                return sb.ToString();
            }
        }

        /// <summary>
        /// Reply wrapper that adds lazy conversion of the raw JSON into event items on top of
        /// BackendReturnObject.
        /// </summary>
        public class BackendEventReturnObject : BackendReturnObject
        {
            /// <summary>
            /// Cache for the parsed list. It is null until the first successful parse, and stays
            /// null while IsSuccess() is false.
            /// </summary>
            List<EventFunctions.BackendEventItem> returnValue;

            public List<EventFunctions.BackendEventItem> GetReturnValueByEventList()
            {
                try
                {
                    // A failed request returns null. A repeat call returns the cached list without
                    // parsing again, so every caller gets the same list instance and changes to it
                    // are seen by later callers.
                    if (IsSuccess() == false || returnValue != null)
                    {
                        return returnValue;
                    }

                    // The list is assigned before any row is read, so if a row throws, the items
                    // added so far stay cached and are returned now and on later calls.
                    returnValue = new List<EventFunctions.BackendEventItem>();

                    // A reply with a top-level "row" key is one event and yields a one-item list.
                    // Otherwise each element of the unmarshalled rows becomes an item, in server
                    // order.
                    if (GetJson().ContainsKey("row"))
                    {
                        returnValue.Add(ConvertToEventItemList(GetUnmarshalledJson()["row"]));
                    }
                    else
                    {
                        // If GetUnmarshalledJsonRows gives null, this foreach throws. The catch
                        // below logs it and the empty list is returned.
                        foreach (JsonData item in GetUnmarshalledJsonRows())
                        {
                            returnValue.Add(ConvertToEventItemList(item));
                        }
                    }
                }
                catch (Exception e)
                {
                    // Parse errors are logged with this prefix and swallowed; the caller cannot
                    // tell a partial list from a complete one.
                    Logger.LogMessage("GetEventList : " + e.Message);
                }

                return returnValue;
            }

            /// <summary>
            /// Maps one JSON row to an item. A null row gives an item with default fields rather
            /// than null, so the list never holds null entries. The shared fields below are read
            /// without checks, so a row missing one of them throws and ends parsing in the caller's
            /// catch.
            /// </summary>
            private EventFunctions.BackendEventItem ConvertToEventItemList(JsonData jsonData)
            {
                EventFunctions.BackendEventItem eventItem = new EventFunctions.BackendEventItem();

                if (jsonData == null)
                {
                    return eventItem;
                }

                //공통
                eventItem.postingDate = DateTime.Parse(jsonData["postingDate"].ToString());
                eventItem.inDate = jsonData["inDate"].ToString();
                eventItem.uuid = jsonData["uuid"].ToString();
                // True only for an exact lowercase "y"; "Y", "yes" or "true" all give false.
                eventItem.isPublic = (string.Equals("y", jsonData["isPublic"].ToString()));
                eventItem.author = jsonData["author"].ToString();
                // DateTime.Parse uses the current thread culture, so the same date string can
                // parse differently on differently configured devices, and an unparseable string
                // throws.
                eventItem.startDate = DateTime.Parse(jsonData["startDate"].ToString());
                eventItem.endDate = DateTime.Parse(jsonData["endDate"].ToString());

                // The row layout decides the path, not the endpoint. With "eventTitle" present,
                // the display fields sit inside a nested "content" object. Example:
                // {eventTitle:"A", content:{content:"B"}} gives eventTitle "A", content "B" and
                // title null.
                if (jsonData.ContainsKey("eventTitle"))
                {
                    //V2
                    eventItem.eventTitle = jsonData["eventTitle"].ToString();

                    JsonData contentJsonData = jsonData["content"];
                    // A null content object returns the item with only the shared fields and
                    // eventTitle filled. The "content" key itself must exist, or the indexer above
                    // throws.
                    if (contentJsonData == null)
                    {
                        return eventItem;
                    }

                    // On the V2 layout the text is at content.content, so the nested object must
                    // carry a "content" key of its own.
                    eventItem.content = contentJsonData["content"].ToString();

                    if (contentJsonData.ContainsKey("contentImageKey"))
                    {
                        // Image keys are relative and get a fixed host prefix to form a full
                        // address. A missing key leaves the field null rather than a bare prefix.
                        eventItem.contentImageKey = "http://upload-console.example" + contentJsonData["contentImageKey"].ToString();
                    }

                    if (contentJsonData.ContainsKey("popUpImageKey"))
                    {
                        eventItem.popUpImageKey = "http://upload-console.example" + contentJsonData["popUpImageKey"].ToString();
                    }

                    if (contentJsonData.ContainsKey("linkUrl"))
                    {
                        eventItem.linkUrl = contentJsonData["linkUrl"].ToString();
                    }

                    if (contentJsonData.ContainsKey("linkButtonName"))
                    {
                        eventItem.linkButtonName = contentJsonData["linkButtonName"].ToString();
                    }

                    if (contentJsonData.ContainsKey("fallback"))
                    {
                        // Compared after lowercasing, so "True" and "TRUE" give true. Any other
                        // value, or a missing key, leaves fallback false.
                        eventItem.fallback = string.Equals("true", contentJsonData["fallback"].ToString().ToLower());
                    }

                    if (contentJsonData.ContainsKey("language"))
                    {
                        eventItem.language = contentJsonData["language"].ToString();
                    }
                }
                else
                {
                    // V1 layout: title and content are required top-level values, and content is
                    // plain text here rather than the nested object of V2.
                    eventItem.title = jsonData["title"].ToString();
                    eventItem.content = jsonData["content"].ToString();

                    if (jsonData.ContainsKey("contentImageKey"))
                    {
                        // Same prefixing as the V2 branch, applied to top-level keys instead of
                        // nested ones.
                        eventItem.contentImageKey = "http://upload-console.example" + jsonData["contentImageKey"].ToString();
                    }

                    if (jsonData.ContainsKey("popUpImageKey"))
                    {
                        eventItem.popUpImageKey = "http://upload-console.example" + jsonData["popUpImageKey"].ToString();
                    }

                    if (jsonData.ContainsKey("linkUrl"))
                    {
                        eventItem.linkUrl = jsonData["linkUrl"].ToString();
                    }

                    if (jsonData.ContainsKey("linkButtonName"))
                    {
                        eventItem.linkButtonName = jsonData["linkButtonName"].ToString();
                    }
                }

                return eventItem;
            }

            /// <summary>
            /// Starting with a null cache makes the first GetReturnValueByEventList call do the
            /// parse.
            /// </summary>
            public BackendEventReturnObject()
            {
                returnValue = null;
            }
        }

        /// <summary>
        /// 이벤트를 inData로 단일조회하는 함수입니다.
        /// </summary>
        /// <param name="inDate">이벤트 inDate</param>
        public EventFunctions.BackendEventReturnObject GetEvent(string inDate)
        {
            // The blocking overload and the callback overload below share the same builder, so
            // both validate inDate the same way.
            SignedRequest sendQueueItem = Event_GetEvent(inDate);

            // Blocks until the reply arrives. The reply's list holds one item when it carries a
            // "row" key.
            return Backend.GetRequestSender().SendRequest<EventFunctions.BackendEventReturnObject>(sendQueueItem, true);
        }

        /// <summary>
        /// 이벤트를 inData로 단일조회하는 함수입니다.
        /// </summary>
        /// <param name="inDate">이벤트 inDate</param>
        /// <param name="backendCallback">이벤트 단일 조회 결과를 받아오는 비동기 요청의 callback 입니다. backendCallback BackendEventReturnObject를  전달합니다</param>
        public void GetEvent(string inDate, Backend.BackendCallback<EventFunctions.BackendEventReturnObject> backendCallback)
        {
            SignedRequest sendQueueItem = Event_GetEvent(inDate);

            Backend.GetRequestSender().SendRequestAsync<EventFunctions.BackendEventReturnObject>(sendQueueItem, backendCallback, true);
        }

        /// <summary>
        /// 이벤트를 inData로 단일조회하는 함수입니다.
        /// 이벤트 V2 기능입니다.
        /// </summary>
        /// <param name="inDate">이벤트 inDate</param>
        public EventFunctions.BackendEventReturnObject GetEventV2(string inDate)
        {
            SignedRequest sendQueueItem = Event_GetEventV2(inDate);

            return Backend.GetRequestSender().SendRequest<EventFunctions.BackendEventReturnObject>(sendQueueItem, true);
        }

        /// <summary>
        /// 이벤트를 inData로 단일조회하는 함수입니다.
        /// 이벤트 V2 기능입니다.
        /// </summary>
        /// <param name="inDate">이벤트 inDate</param>
        /// <param name="backendCallback">이벤트 단일 조회 결과를 받아오는 비동기 요청의 callback 입니다. backendCallback BackendEventReturnObject를  전달합니다</param>
        public void GetEventV2(string inDate, Backend.BackendCallback<EventFunctions.BackendEventReturnObject> backendCallback)
        {
            SignedRequest sendQueueItem = Event_GetEventV2(inDate);

            Backend.GetRequestSender().SendRequestAsync<EventFunctions.BackendEventReturnObject>(sendQueueItem, backendCallback, true);
        }

        /// <summary>
        /// A null or empty inDate gives a validation-error request naming the "inDate" field in
        /// place of an authorized EventOne request, so the sender still receives a request object
        /// and the caller gets the error through the normal reply.
        /// </summary>
        private SignedRequest Event_GetEvent(string inDate)
        {
            //inDate : EventUUID
            SignedRequest sendQueueItem;

            if (string.IsNullOrEmpty(inDate))
            {
                sendQueueItem = RequestFactory.CreateValidationErrorRequest(EndpointRegistry.EventOne, "inDate");
            }
            else
            {
                sendQueueItem = RequestFactory.CreateAuthorizedRequest(EndpointRegistry.EventOne, new object[] { inDate });
            }

            return sendQueueItem;
        }

        /// <summary>
        /// Same checks as Event_GetEvent, aimed at EventOneV2. Its rows are parsed by the
        /// eventTitle branch only if they contain that key.
        /// </summary>
        private SignedRequest Event_GetEventV2(string inDate)
        {
            //inDate : EventUUID
            SignedRequest sendQueueItem;

            if (string.IsNullOrEmpty(inDate))
            {
                sendQueueItem = RequestFactory.CreateValidationErrorRequest(EndpointRegistry.EventOneV2, "inDate");
            }
            else
            {
                sendQueueItem = RequestFactory.CreateAuthorizedRequest(EndpointRegistry.EventOneV2, new object[] { inDate });
            }

            return sendQueueItem;
        }

        /// <summary>
        /// No firstKey selects the limit-only endpoint. A non-empty key selects EventList with
        /// firstKey placed before limit, and that argument order must match the endpoint's
        /// parameters. The limit is passed through unchecked, so 0 or a negative number goes out as
        /// given.
        /// </summary>
        private SignedRequest Event_GetEventList(int limit, string firstKey)
        {
            SignedRequest sendQueueItem;

            if (string.IsNullOrEmpty(firstKey))
            {
                sendQueueItem = RequestFactory.CreateAuthorizedRequest(EndpointRegistry.EventListByLimit, new object[] { limit });
            }
            else
            {
                sendQueueItem = RequestFactory.CreateAuthorizedRequest(EndpointRegistry.EventList, new object[] { firstKey, limit });
            }

            return sendQueueItem;
        }

        /// <summary>
        /// 서버에 등록된 이벤트 리스트를 조회합니다.
        /// </summary>
        public EventFunctions.BackendEventReturnObject GetEventList()
        {
            // The parameterless overloads use a limit of 10 and an empty key, so they always take
            // the limit-only endpoint.
            SignedRequest sendQueueItem = Event_GetEventList(10, string.Empty);

            return Backend.GetRequestSender().SendRequest<EventFunctions.BackendEventReturnObject>(sendQueueItem, true);
        }

        /// <summary>
        /// 서버에 등록된 이벤트 리스트를 조회합니다.
        /// </summary>
        /// <param name="backendCallback">이벤트 리스트 조회 결과를 받아오는 비동기 요청의 callback 입니다. backendCallback BackendEventReturnObject를  전달합니다</param>
        public void GetEventList(Backend.BackendCallback<EventFunctions.BackendEventReturnObject> backendCallback)
        {
            SignedRequest sendQueueItem = Event_GetEventList(10, string.Empty);

            Backend.GetRequestSender().SendRequestAsync<EventFunctions.BackendEventReturnObject>(sendQueueItem, backendCallback, true);
        }

        /// <summary>
        /// 서버에 등록된 이벤트 리스트를 조회합니다.
        /// </summary>
        /// <param name="limit">한번에 가져오는 데이터 수</param>
        public EventFunctions.BackendEventReturnObject GetEventList(int limit)
        {
            // string.Empty routes this through the limit-only branch of the builder, the same as a
            // null key would.
            SignedRequest sendQueueItem = Event_GetEventList(limit, string.Empty);

            return Backend.GetRequestSender().SendRequest<EventFunctions.BackendEventReturnObject>(sendQueueItem, true);
        }

        /// <summary>
        /// 서버에 등록된 이벤트 리스트를 조회합니다.
        /// </summary>
        /// <param name="limit">한번에 가져오는 데이터 수</param>
        /// <param name="backendCallback">이벤트 리스트 조회 결과를 받아오는 비동기 요청의 callback 입니다. backendCallback BackendEventReturnObject를  전달합니다</param>
        public void GetEventList(int limit, Backend.BackendCallback<EventFunctions.BackendEventReturnObject> backendCallback)
        {
            SignedRequest sendQueueItem = Event_GetEventList(limit, string.Empty);

            Backend.GetRequestSender().SendRequestAsync<EventFunctions.BackendEventReturnObject>(sendQueueItem, backendCallback, true);
        }

        /// <summary>
        /// 서버에 등록된 이벤트 리스트를 조회합니다.
        /// </summary>
        /// <param name="limit">한번에 가져오는 데이터 수</param>
        /// <param name="firstKey">페이징 키</param>
        public EventFunctions.BackendEventReturnObject GetEventList(int limit, string firstKey)
        {
            // A non-empty firstKey switches to the keyed EventList endpoint. A null or empty one
            // behaves exactly like GetEventList(limit).
            SignedRequest sendQueueItem = Event_GetEventList(limit, firstKey);

            return Backend.GetRequestSender().SendRequest<EventFunctions.BackendEventReturnObject>(sendQueueItem, true);
        }

        /// <summary>
        /// 서버에 등록된 이벤트 리스트를 조회합니다.
        /// </summary>
        /// <param name="limit">한번에 가져오는 데이터 수</param>
        /// <param name="firstKey">페이징 키</param>
        /// <param name="backendCallback">이벤트 리스트 조회 결과를 받아오는 비동기 요청의 callback 입니다. backendCallback BackendEventReturnObject를  전달합니다</param>
        public void GetEventList(int limit, string firstKey, Backend.BackendCallback<EventFunctions.BackendEventReturnObject> backendCallback)
        {
            SignedRequest sendQueueItem = Event_GetEventList(limit, firstKey);

            Backend.GetRequestSender().SendRequestAsync<EventFunctions.BackendEventReturnObject>(sendQueueItem, backendCallback, true);
        }

        /// <summary>
        /// Mirrors Event_GetEventList, with the same key check and argument order, but targets the
        /// V2 list endpoints.
        /// </summary>
        private SignedRequest Event_GetEventListV2(int limit, string firstKey)
        {
            SignedRequest sendQueueItem;

            if (string.IsNullOrEmpty(firstKey))
            {
                sendQueueItem = RequestFactory.CreateAuthorizedRequest(EndpointRegistry.EventListV2ByLimit, new object[] { limit });
            }
            else
            {
                sendQueueItem = RequestFactory.CreateAuthorizedRequest(EndpointRegistry.EventListV2, new object[] { firstKey, limit });
            }

            return sendQueueItem;
        }

        /// <summary>
        /// 서버에 등록된 이벤트 리스트를 조회합니다.
        /// </summary>
        public EventFunctions.BackendEventReturnObject GetEventListV2()
        {
            // Same defaults as GetEventList(): a limit of 10 and no key, so the limit-only V2
            // endpoint is used.
            SignedRequest sendQueueItem = Event_GetEventListV2(10, string.Empty);

            return Backend.GetRequestSender().SendRequest<EventFunctions.BackendEventReturnObject>(sendQueueItem, true);
        }

        /// <summary>
        /// 서버에 등록된 이벤트 리스트를 조회합니다.
        /// </summary>
        /// <param name="backendCallback">이벤트 리스트 조회 결과를 받아오는 비동기 요청의 callback 입니다. backendCallback BackendEventReturnObject를  전달합니다</param>
        public void GetEventListV2(Backend.BackendCallback<EventFunctions.BackendEventReturnObject> backendCallback)
        {
            SignedRequest sendQueueItem = Event_GetEventListV2(10, string.Empty);

            Backend.GetRequestSender().SendRequestAsync<EventFunctions.BackendEventReturnObject>(sendQueueItem, backendCallback, true);
        }

        /// <summary>
        /// 서버에 등록된 이벤트 리스트를 조회합니다.
        /// </summary>
        /// <param name="limit">한번에 가져오는 데이터 수</param>
        public EventFunctions.BackendEventReturnObject GetEventListV2(int limit)
        {
            SignedRequest sendQueueItem = Event_GetEventListV2(limit, string.Empty);

            return Backend.GetRequestSender().SendRequest<EventFunctions.BackendEventReturnObject>(sendQueueItem, true);
        }

        /// <summary>
        /// 서버에 등록된 이벤트 리스트를 조회합니다.
        /// </summary>
        /// <param name="limit">한번에 가져오는 데이터 수</param>
        /// <param name="backendCallback">이벤트 리스트 조회 결과를 받아오는 비동기 요청의 callback 입니다. backendCallback BackendEventReturnObject를  전달합니다</param>
        public void GetEventListV2(int limit, Backend.BackendCallback<EventFunctions.BackendEventReturnObject> backendCallback)
        {
            SignedRequest sendQueueItem = Event_GetEventListV2(limit, string.Empty);

            Backend.GetRequestSender().SendRequestAsync<EventFunctions.BackendEventReturnObject>(sendQueueItem, backendCallback, true);
        }

        /// <summary>
        /// 서버에 등록된 이벤트 리스트를 조회합니다.
        /// </summary>
        /// <param name="limit">한번에 가져오는 데이터 수</param>
        /// <param name="firstKey">페이징 키</param>
        public EventFunctions.BackendEventReturnObject GetEventListV2(int limit, string firstKey)
        {
            // Paging works as in GetEventList(limit, firstKey), with the V2 endpoints; the rows
            // still go through the shared layout check in ConvertToEventItemList.
            SignedRequest sendQueueItem = Event_GetEventListV2(limit, firstKey);

            return Backend.GetRequestSender().SendRequest<EventFunctions.BackendEventReturnObject>(sendQueueItem, true);
        }

        /// <summary>
        /// 서버에 등록된 이벤트 리스트를 조회합니다.
        /// </summary>
        /// <param name="limit">한번에 가져오는 데이터 수</param>
        /// <param name="firstKey">페이징 키</param>
        /// <param name="backendCallback">이벤트 리스트 조회 결과를 받아오는 비동기 요청의 callback 입니다. backendCallback BackendEventReturnObject를  전달합니다</param>
        public void GetEventListV2(int limit, string firstKey, Backend.BackendCallback<EventFunctions.BackendEventReturnObject> backendCallback)
        {
            SignedRequest sendQueueItem = Event_GetEventListV2(limit, firstKey);

            Backend.GetRequestSender().SendRequestAsync<EventFunctions.BackendEventReturnObject>(sendQueueItem, backendCallback, true);
        }
    }
}
