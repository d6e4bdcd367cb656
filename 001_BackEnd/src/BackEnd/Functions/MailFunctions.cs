/*
 * Lists, receives and parses mailbox posts by building authorized requests to post endpoints and
 * sending them either blocking or with a callback. Coupon mail uses separate coupon endpoints that
 * take only request arguments. Other types pass their type name in lowercase, as a request
 * argument when listing and in a JSON body when receiving. Nested return types extend
 * BackendReturnObject and turn the response JSON into BackendMailItem and BackendMailContentItem
 * objects. Parsing errors are logged rather than thrown, and the caller gets whatever was built up
 * to that point.
 */
using Api;
using ApiRequests;
using BackEnd;
using LitJson;
using BackEnd.Utils;
using BackendRequests;
using RequestBuilders;
using System;
using System.Collections;
using System.Collections.Generic ;
using System.Text ;

namespace BackEnd.Functions
{
    /// <summary>
    /// 우편함과 관련된 기능을 제공하는 Function 클래스입니다
    /// </summary>
    public class MailFunctions : BackEnd.Utils.Singleton<MailFunctions>
    {
        /// <summary>
        /// 메일리스트 반환값 {mail.reservationDate(예약된 날짜) &lt;= 오늘 날짜} &amp;&amp; {today &lt;= mail.expirationDate (만료기간) }
        /// </summary>
        /// <param name="mailType"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public BackendMailReturnObject GetMailList(MailType mailType, int limit)
        {
            // The request comes from GetMailUri, which clamps limit to the range 1 to 100 before
            // anything is sent.
            return Backend.GetRequestSender().SendRequest<BackendMailReturnObject>(GetMailUri(mailType, limit), true);
        }

        /// <summary>
        /// 메일리스트 반환값 {mail.reservationDate(예약된 날짜) &lt;= 오늘 날짜} &amp;&amp; {today &lt;= mail.expirationDate (만료기간) }
        /// </summary>
        /// <param name="mailType">우편함에서 반환할 type입니다</param>
        /// <param name="limit">1~100개 의 우편물을 반환합니다</param>
        /// <param name="backendCallback">callback 함수입니다</param>
        public void GetMailList(MailType mailType, int limit, Backend.BackendCallback<BackendMailReturnObject> backendCallback)
        {
            // Same request as the blocking overload. The parsed BackendMailReturnObject is passed
            // to backendCallback instead of being returned.
            Backend.GetRequestSender().SendRequestAsync(GetMailUri(mailType, limit), backendCallback, true);
        }

        /// <summary>
        /// 메일리스트 반환값 {mail.reservationDate(예약된 날짜) &lt;= 오늘 날짜} &amp;&amp; {today &lt;= mail.expirationDate (만료기간) }
        /// </summary>
        /// <param name="mailType"></param>
        /// <returns></returns>
        public BackendMailReturnObject GetMailList(MailType mailType)
        {
            // Without a limit, 10 posts are requested.
            return GetMailList(mailType, 10);
        }

        /// <summary>
        /// 메일리스트 반환값 {mail.reservationDate(예약된 날짜) &lt;= 오늘 날짜} &amp;&amp; {today &lt;= mail.expirationDate (만료기간) }
        /// </summary>
        /// <param name="mailType">우편함에서 반환할 type입니다</param>
        /// <param name="backendCallback">callback 함수입니다</param>
        public void GetMailList(MailType mailType, Backend.BackendCallback<BackendMailReturnObject> backendCallback)
        {
            // Delegates with the same default limit of 10 as the blocking overload.
            GetMailList(mailType, 10, backendCallback);
        }

        /// <summary>
        /// Picks the list endpoint and its arguments. Example: MailType.Admin with limit 250 gives
        /// arguments admin and 100. MailType.Coupon with limit 0 gives the coupon endpoint with the
        /// single argument 1.
        /// </summary>
        SignedRequest GetMailUri(MailType mailType, int limit)
        {
            var transaction = EndpointRegistry.GetPostList;
            if(mailType == MailType.Coupon)
            {
                //쿠폰은 별도의 처리
                transaction = EndpointRegistry.GetCouponPostList;
            }

            try
            {
                // Clamping runs before the coupon branch, so both endpoints receive a limit
                // between 1 and 100.
                if (limit > 100)
                {
                    limit = 100;
                }
                if (limit < 1)
                {
                    limit = 1;
                }
                if (mailType == MailType.Coupon)
                {
                    return RequestFactory.CreateAuthorizedRequest(transaction, new object[] { limit });
                }

                // The type is sent as its enum name in lowercase, for example user for
                // MailType.User.
                return RequestFactory.CreateAuthorizedRequest(transaction, new object[] { mailType.ToString().ToLower(), limit });
            }
            catch (Exception e)
            {
                // A build failure becomes a 400 BadRequestException error request instead of an
                // exception reaching the caller.
                return RequestFactory.CreateErrorRequest(transaction, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// Builds the receive-all request. Coupon uses its own endpoint with no arguments or body.
        /// Other types send a body holding only postType.
        /// </summary>
        SignedRequest GetReadAllMailUri(MailType mailType)
        {
            var transaction = EndpointRegistry.ReceivePostItemAll;
            if (mailType == MailType.Coupon)
            {
                //쿠폰은 별도의 처리
                transaction = EndpointRegistry.ReceiveCouponPostItemAll;
            }
            try
            {
                if (mailType == MailType.Coupon)
                {
                    return RequestFactory.CreateAuthorizedRequest(transaction, null);
                }
                Param param = new Param();
                param.Add("postType", mailType.ToString().ToLower());
                return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(transaction, param.GetValue(), null);
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(transaction, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// ReadAllMail의 반환 값 args.Statuscode가 200 일 때, args.GetReturnItemAtArray["postItems"]으로 받은 메일 아이템는 posttype에 따라 다음과 같습니다.<br/>
        /// MailType.Admin, MailType.User 인 경우, postItems । [post 1][post 2][post 3] …<br/>
        /// MailType.Coupon인 경우, postItems । [coupon][gift][gift] …
        /// </summary>
        /// <param name="mailType">우편함에서 반환할 type입니다</param>
        /// <returns></returns>
        public BackendMailContentListListReturnObject ReadAllMail(MailType mailType)
        {
            // The received items come back grouped per post;
            // GetReturnValueByMailContentItemListList reads them.
            return Backend.GetRequestSender().SendRequest<BackendMailContentListListReturnObject>(GetReadAllMailUri(mailType), true);
        }

        /// <summary>
        /// 해당 type의 모든 우편을 비동기방식으로 수령합니다
        /// </summary>
        /// <param name="mailType">우편함에서 반환할 type입니다</param>
        /// <param name="backendCallback">callback 함수입니다</param>
        public void ReadAllMail(MailType mailType, Backend.BackendCallback<BackendMailContentListListReturnObject> backendCallback)
        {
            // Same request as the blocking overload, with the result passed to backendCallback.
            Backend.GetRequestSender().SendRequestAsync(GetReadAllMailUri(mailType), backendCallback, true);
        }

        /// <summary>
        /// Builds the receive-one request. Coupon passes mailInDate unchanged as its only argument.
        /// Other types send postInDate and postType in the body.
        /// </summary>
        SignedRequest GetReadMailUri(MailType mailType, string mailInDate)
        {
            var transaction = EndpointRegistry.ReceivePostItem;
            if (mailType == MailType.Coupon)
            {
                //쿠폰은 별도의 처리
                transaction = EndpointRegistry.ReceiveCouponPostItem;
            }
            try
            {
                if (mailType == MailType.Coupon)
                {
                    return RequestFactory.CreateAuthorizedRequest(transaction, new object[] { mailInDate });
                }
                Param param = new Param();
                // A null or empty inDate is sent as a dash, so the body always carries a
                // postInDate value.
                param.Add("postInDate", !string.IsNullOrEmpty(mailInDate) ? mailInDate : "-");
                param.Add("postType", mailType.ToString().ToLower());

                return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(transaction, param.GetValue(), null);
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(transaction, 400, "BadRequestException", e.Message);
            }

        }

        /// <summary>
        /// ReadMail의 반환 값 args.Statuscode가 200 일 때, args.GetReturnItemAtArray["postItems"]으로 받은 메일 아이템는 posttype에 따라 다음과 같습니다.<br/>
        /// MailType.Admin, MailType.User 인 경우, postItems । [Item 1][Item 2][Item 3] …<br/>
        /// MailType.Coupon인 경우, postItems । [coupon][gift][gift] …
        /// </summary>
        /// <param name="mailType">읽어올 메일의 type입니다.</param>
        /// <param name="mailInDate">읽어올 메일의 inDate입니다.</param>
        /// <returns></returns>
        public BackendMailContentListReturnObject ReadMail(MailType mailType, string mailInDate)
        {
            // Built by GetReadMailUri. The result's postItems list is read by
            // GetReturnValueByMailContentItemList.
            return Backend.GetRequestSender().SendRequest<BackendMailContentListReturnObject>(GetReadMailUri(mailType, mailInDate), true);
        }

        /// <summary>
        /// 해당 우편을 비동기방식으로 수령합니다
        /// </summary>
        /// <param name="mailType">읽어올 메일의 type입니다.</param>
        /// <param name="mailInDate">읽어올 메일의 inDate입니다.</param>
        /// <param name="backendCallback">callback 함수입니다</param>
        public void ReadMail(MailType mailType, string mailInDate, Backend.BackendCallback<BackendMailContentListReturnObject> backendCallback)
        {
            // Same request as the blocking overload, with the result passed to backendCallback.
            Backend.GetRequestSender().SendRequestAsync(GetReadMailUri(mailType, mailInDate), backendCallback, true);
        }

        /// <summary>
        /// 우편의 아이템이 보상이 된 정보를 나타낸 클래스 입니다<br/>
        /// </summary>
        public class BackendMailContentItem
        {
            /// <summary>
            /// 우편의 보상 아이템인 코드이름입니다<br/>
            /// </summary>
            public string chartFileName;
            /// <summary>
            /// 우편의 보상 아이템 필드에 들어있는 itemChart 테이블 이름입니다<br/>
            /// </summary>
            public string chartName;
            /// <summary>
            /// 아이템의 정보를 딕셔너리 형식으로 저장한 Dictionary 입니다
            /// </summary>
            public Dictionary<string, string> itemInfo;
            /// <summary>
            /// 우편의 보상 아이템인 자체수량입니다<br/>
            /// </summary>
            public string itemCount;

            /// <summary>
            /// Writes each itemInfo entry, then chartFileName and itemCount, one tab-indented line
            /// each.
            /// </summary>
            public override string ToString()
            {
                StringBuilder textBuilder = new StringBuilder();
                textBuilder.AppendLine("item :");
                foreach (var key in itemInfo.Keys)
                {
                    textBuilder.Append("\t" + key + " : " + itemInfo[key] + "\n");
                }
                textBuilder.AppendLine("\tchartFileName : " + chartFileName);
                textBuilder.AppendLine("\titemCount : " + itemCount);
                return textBuilder.ToString();
            }

            /// <summary>
            /// Strings and the dictionary start empty, so ToString and the parsers can use them
            /// before any value is set.
            /// </summary>
            public BackendMailContentItem() : base()
            {
                chartFileName = string.Empty;
                chartName = string.Empty;
                itemInfo = new Dictionary<string, string>();
                itemCount = string.Empty;
            }
        }

        /// <summary>
        /// 우편함의 내용을 나타낸 클래스 입니다<br/>
        /// </summary>
        public class BackendMailItem
        {
            /// <summary>
            /// postType is set by the parser from the requested type, not read from the response.
            /// </summary>
            public MailType postType;
            public string title;
            public string content;
            public string expirationDate;
            public string reservationDate;
            public string sentDate;
            public string nickname;
            public string inDate;
            public string author;
            public string rankType;
            public List<BackendMailContentItem> items;

            /// <summary>
            /// Prints content, dates and nickname only for Admin and Rank posts, the same types for
            /// which the parser fills them. author is added only for Admin and rankType only for
            /// Rank.
            /// </summary>
            public override string ToString()
            {
                StringBuilder textBuilder = new StringBuilder();
                textBuilder.AppendLine("title : " + title);
                textBuilder.AppendLine("inDate : " + inDate);
                if (postType == MailType.Admin || postType == MailType.Rank)
                {
                    textBuilder.AppendLine("content : " + content);
                    textBuilder.AppendLine("expirationDate : " + expirationDate);
                    textBuilder.AppendLine("reservationDate : " + reservationDate);
                    textBuilder.AppendLine("sentDate : " + sentDate);
                    textBuilder.AppendLine("nickname : " + nickname);
                    if (postType == MailType.Admin)
                    {
                        textBuilder.AppendLine("author : " + author);
                    }
                    if (postType == MailType.Rank)
                    {
                        textBuilder.AppendLine("rankType : " + rankType);
                    }
                }
                textBuilder.AppendLine("items : ");
                foreach (var item in items)
                {
                    textBuilder.AppendLine(item.ToString());
                }
                return textBuilder.ToString();
            }
            /// <summary>
            /// items starts as an empty list, so a post without items still prints and can be added
            /// to.
            /// </summary>
            public BackendMailItem() : base()
            {
                title = string.Empty;
                content = string.Empty;
                expirationDate = string.Empty;
                reservationDate = string.Empty;
                sentDate = string.Empty;
                nickname = string.Empty;
                inDate = string.Empty;
                author = string.Empty;
                rankType = string.Empty;

                items = new List<BackendMailContentItem>();
            }
        }

        /// <summary>
        /// Result of a list request whose JSON holds a postList array. The parsed list is cached in
        /// the object.
        /// </summary>
        public class BackendMailReturnObject : BackendReturnObject
        {
            /// <summary>
            /// Null until parsing starts; after that the same list is returned on every call.
            /// </summary>
            List<BackendMailItem> returnValueByMailItemList = null;
            /// <summary>
            /// MailItem을 반환합니다
            /// </summary>
            /// <param name="mailType">Mail MailType을 선택합니다</param>
            /// <returns>Mail 객체의 List를 반환합니다.</returns>
            public List<BackendMailItem> GetReturnValueByMailItemList(MailType mailType)
            {
                try
                {
                    // A failed response returns null. Once the list exists it is returned
                    // unchanged, even if a different mailType is passed later.
                    if (!IsSuccess() || returnValueByMailItemList != null)
                    {
                        return returnValueByMailItemList;
                    }
                    // The list is created and stored before parsing, so an exception part-way
                    // leaves the posts parsed so far cached and returned.
                    returnValueByMailItemList = new List<BackendMailItem>();
                    // Each element of postList becomes one BackendMailItem, in order. inDate and
                    // title are read for every type.
                    JsonData json = GetUnmarshalledJson()["postList"];
                    for (int i = 0; i < json.Count; i++)
                    {
                        BackendMailItem backendMailItem = new BackendMailItem();
                        backendMailItem.inDate = json[i]["inDate"].ToString();
                        backendMailItem.title = json[i]["title"].ToString();
                        backendMailItem.postType = mailType;

                        // Content, dates and nickname are read only for Admin and Rank; other
                        // types keep empty defaults. author and rankType are optional keys.
                        if (mailType == MailType.Admin || mailType == MailType.Rank)
                        {
                            backendMailItem.content = json[i]["content"].ToString();
                            backendMailItem.expirationDate = json[i]["expirationDate"].ToString();
                            backendMailItem.reservationDate = json[i]["reservationDate"].ToString();
                            // The null-conditional call yields null instead of throwing when the
                            // nickname value is null.
                            backendMailItem.nickname = json[i]["nickname"]?.ToString();
                            backendMailItem.sentDate = json[i]["sentDate"].ToString();
                            if (json[i].ContainsKey("author"))
                            {
                                backendMailItem.author = json[i]["author"].ToString();
                            }
                            if (json[i].ContainsKey("rankType"))
                            {
                                backendMailItem.rankType = json[i]["rankType"].ToString();
                            }
                        }

                        // Each entry of items becomes one BackendMailContentItem. Every key under
                        // item, chartFileName included, is also copied into itemInfo as text.
                        if (json[i]["items"].Count > 0)
                        {
                            for (int j = 0; j < json[i]["items"].Count; j++)
                            {
                                JsonData itemJson = json[i]["items"][j];
                                BackendMailContentItem contentItems = new BackendMailContentItem();
                                contentItems.itemCount = itemJson["itemCount"].ToString();
                                // chartName is optional and falls back to an empty string.
                                contentItems.chartName = itemJson.ContainsKey("chartName") ? itemJson["chartName"].ToString() : string.Empty;
                                contentItems.chartFileName = itemJson["item"]["chartFileName"].ToString();
                                foreach (string str in itemJson["item"].Keys)
                                {
                                    contentItems.itemInfo.Add(str, itemJson["item"][str].ToString());
                                }
                                backendMailItem.items.Add(contentItems);
                            }
                        }
                        returnValueByMailItemList.Add(backendMailItem);
                    }
                }
                catch (Exception e)
                {
                    // The error is only logged. The caller receives the list as far as parsing
                    // got.
                    DebugLogging.Logger.LogErrorMessage("GetReturnValueByMailItemList : " + e.Message);
                }
                return returnValueByMailItemList;
            }
        }

        /// <summary>
        /// Result of a receive-all request, whose postItems is an array holding one inner array of
        /// items per received post.
        /// </summary>
        public class BackendMailContentListListReturnObject : BackendReturnObject
        {
            /// <summary>
            /// post 아이템을 우편함 별로 MailContentItemList 으로 반환합니다
            /// </summary>
            /// <param name="mailType"></param>
            /// <returns>2중 List로 반환됩니다</returns>
            public List<List<BackendMailContentItem>> GetReturnValueByMailContentItemListList(MailType mailType)
            {
                // Created up front, so a failed response yields an empty outer list rather than
                // null.
                List<List<BackendMailContentItem>> mailContentItemList = new List<List<BackendMailContentItem>> ();
                try
                {
                    if (IsSuccess())
                    {
                        foreach (JsonData postItemsJson in GetUnmarshalledJson()["postItems"])
                        {
                            List<BackendMailContentItem> postItems = new List<BackendMailContentItem>();
                            // A post with no items still adds an empty inner list, keeping outer
                            // positions aligned with the posts. Example: postItems [[a,b],[]]
                            // gives two inner lists holding 2 and 0 items.
                            if (postItemsJson.Count > 0)
                            {
                                foreach (JsonData itemJson in postItemsJson)
                                {
                                    BackendMailContentItem contentItems = new BackendMailContentItem();
                                    contentItems.chartFileName = itemJson["item"]["chartFileName"].ToString();
                                    // chartName is optional here as well and falls back to an
                                    // empty string.
                                    contentItems.chartName = itemJson.ContainsKey("chartName") ? itemJson["chartName"].ToString() : string.Empty;
                                    contentItems.itemCount = itemJson["itemCount"].ToString();

                                    foreach (string str in itemJson["item"].Keys)
                                    {
                                        contentItems.itemInfo.Add(str, itemJson["item"][str].ToString());
                                    }
                                    postItems.Add(contentItems);
                                }
                            }
                            mailContentItemList.Add(postItems);
                        }

                    }
                }
                catch (Exception e)
                {
                    // Only logged. The outer list keeps the posts completed before the error.
                    DebugLogging.Logger.LogErrorMessage("GetReturnValueByMailContentItemListList : " + e.Message);
                }

                return mailContentItemList;
            }
        }

        /// <summary>
        /// Result of a single receive request, whose postItems is a flat array of items rather than
        /// one array per post.
        /// </summary>
        public class BackendMailContentListReturnObject : BackendReturnObject
        {
            /// <summary>
            /// post 아이템을 MailContentItemList으로 반환합니다
            /// </summary>
            /// <param name="mailType"></param>
            /// <returns></returns>
            public List<BackendMailContentItem> GetReturnValueByMailContentItemList(MailType mailType)
            {
                // Empty on a failed response. On a parse error it holds the items read before the
                // error.
                List<BackendMailContentItem> mailContentItemList = new List<BackendMailContentItem>();
                try
                {
                    if (IsSuccess())
                    {
                        foreach (JsonData json in GetUnmarshalledJson()["postItems"])
                        {
                            BackendMailContentItem mailContentItem = new BackendMailContentItem();
                            mailContentItem.itemCount = json["itemCount"].ToString();
                            mailContentItem.chartName = json.ContainsKey("chartName") ? json["chartName"].ToString() : string.Empty;
                            mailContentItem.chartFileName = json["item"]["chartFileName"].ToString();
                            
                            // Every key under item is copied into itemInfo as text, the same way
                            // the other two parsers do it.
                            foreach (var key in json["item"].Keys)
                            {
                                mailContentItem.itemInfo.Add(key, json["item"][key].ToString());
                            }

                            mailContentItemList.Add(mailContentItem);
                        }

                    }
                }
                catch (Exception e)
                {
                    // Only logged, so the caller always gets a list back, never an exception.
                    DebugLogging.Logger.LogErrorMessage("GetReturnValueByMailContentItemList : " + e.Message);
                }

                return mailContentItemList;
            }
        }
    }
}
