using System;
using System.Collections.Generic;
using System.Text;
using DebugLogging;
using BackEnd.Utils;
using LitJson;
using BackendRequests;
using ApiRequests;
using Api;
using RequestBuilders;
using RequestUtilities;

namespace BackEnd.Functions
{
    /// <summary>
    /// Sends announcement requests and reads the fallback notice file from the CDN.
    /// </summary>
    public class AnnouncementFunctions : Singleton<AnnouncementFunctions>
    {
        public class BackendAnnouncementItem
        {
            public string title;
            public string contents;
            public DateTime postingDate;
            public string imageKey;
            public string inDate;
            public string uuid;
            public string linkUrl;
            public bool isPublic;
            public string linkButtonName;
            public string author;

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("title : " + title);

                sb.AppendLine("contents : " + contents);

                sb.AppendLine($"postingDate : {postingDate}");

                sb.AppendLine("imageKey : " + imageKey);

                sb.AppendLine("inDate : " + inDate);

                sb.AppendLine("uuid : " + uuid);
                
                sb.AppendLine("linkUrl : " + linkUrl);

                sb.AppendLine($"isPublic : {isPublic}");

                sb.AppendLine("linkButtonName : " + linkButtonName);

                sb.AppendLine("author : " + author);

                return sb.ToString();
            }
        }
        
        /// <summary>
        /// Parses either a single announcement or a list of them, depending on the response shape.
        /// </summary>
        public class BackendAnnouncementReturnObject : BackendReturnObject
        {
            private List<BackendAnnouncementItem> _cacheAnnouncementList;

            /// <summary>
            /// Returns null on failure. After the first successful call the cached list is
            /// returned, even if parsing stopped partway because of an exception.
            /// </summary>
            public List<BackendAnnouncementItem> GetReturnValueByAnnouncementList()
            {

                try {
                    // The failure check comes first, so a failed response always returns null
                    // rather than an empty list.
                    if(IsSuccess() == false || _cacheAnnouncementList != null) {
                        return _cacheAnnouncementList;
                    }

                    _cacheAnnouncementList = new List<BackendAnnouncementItem>();
                    // A top-level "row" key means a single-announcement response, which becomes a
                    // one-element list.
                    if(GetJson().ContainsKey("row")) {
                        _cacheAnnouncementList.Add(ConvertJavToBackendAnnouncement(GetUnmarshalledJson()["row"]));
                    } else {
                        //limit + offset 검색
                        foreach (JsonData jdAnnouncementInfo in GetUnmarshalledJsonRows()) {
                            _cacheAnnouncementList.Add(ConvertJavToBackendAnnouncement(jdAnnouncementInfo));
                        }
                    }

                } catch (Exception e) {
                    Logger.LogMessage("GetAnnouncementList : " + e.Message);
                }

                return _cacheAnnouncementList;

            }

            /// <summary>
            /// Required keys throw when missing; imageKey, linkUrl and linkButtonName stay null
            /// when absent.
            /// </summary>
            private BackendAnnouncementItem ConvertJavToBackendAnnouncement(JsonData jdAnnouncementInfo)
            {
                BackendAnnouncementItem backendAnnouncementItem = new BackendAnnouncementItem();

                backendAnnouncementItem.title = jdAnnouncementInfo["title"].ToString();

                backendAnnouncementItem.contents = jdAnnouncementInfo["content"].ToString();

                // DateTime.Parse uses the current culture and throws on text it cannot read, and
                // that throw ends the whole list parse.
                backendAnnouncementItem.postingDate = DateTime.Parse(jdAnnouncementInfo["postingDate"].ToString());

                backendAnnouncementItem.inDate = jdAnnouncementInfo["inDate"].ToString();

                backendAnnouncementItem.uuid = jdAnnouncementInfo["uuid"].ToString();

                // Only the exact string "y" counts as public; any other value gives false.
                backendAnnouncementItem.isPublic = jdAnnouncementInfo["isPublic"].ToString() == "y";

                backendAnnouncementItem.author = jdAnnouncementInfo["author"].ToString();
                
                if(jdAnnouncementInfo.ContainsKey("imageKey")) {
                    // The stored key is prefixed with the upload host to form a full image URL.
                    backendAnnouncementItem.imageKey = "http://upload-console.example"  + jdAnnouncementInfo["imageKey"].ToString();
                }

                if(jdAnnouncementInfo.ContainsKey("linkUrl")) {
                    backendAnnouncementItem.linkUrl = jdAnnouncementInfo["linkUrl"].ToString();
                }

                if(jdAnnouncementInfo.ContainsKey("linkButtonName")) {
                    backendAnnouncementItem.linkButtonName = jdAnnouncementInfo["linkButtonName"].ToString();
                }

                return backendAnnouncementItem;
            }
        }

        /// <summary>
        /// Chooses the endpoint that includes the author column when hasAuthorColumn is true. An
        /// empty or null inDate takes the keyed-request path instead of a positional argument.
        /// </summary>
        private SignedRequest GetAnnouncementParam(string inDate, bool hasAuthorColumn = false)
        {
            ApiRequest announcementTable = hasAuthorColumn == true ? EndpointRegistry.NoticeOneV2 : EndpointRegistry.NoticeOne;

            if (string.IsNullOrEmpty(inDate))
            {
                return RequestFactory.CreateValidationErrorRequest(announcementTable, "inDate");
            }

            return RequestFactory.CreateAuthorizedRequest(announcementTable, new object[] { inDate });
        }

        #region 공지사항 불러오기

        /// <summary>
        /// 공지사항 inDate로 불러오기, 동기
        /// </summary>
        public BackendAnnouncementReturnObject GetAnnouncement(string inDate)
        {
            return Backend.GetRequestSender().SendRequest<BackendAnnouncementReturnObject>(GetAnnouncementParam(inDate), true);
        }

        /// <summary>
        /// 공지사항 inDate로 불러오기, 비동기
        /// </summary>
        public void GetAnnouncement(string inDate, Backend.BackendCallback<BackendAnnouncementReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendAnnouncementReturnObject>(GetAnnouncementParam(inDate), backendCallback, true);
        }

        /// <summary>
        /// 공지사항 inDate로 불러오기, 동기
        /// </summary>
        public BackendAnnouncementReturnObject GetAnnouncementV2(string inDate)
        {
            return Backend.GetRequestSender().SendRequest<BackendAnnouncementReturnObject>(GetAnnouncementParam(inDate, true), true);
        }

        /// <summary>
        /// 공지사항 inDate로 불러오기, 비동기
        /// </summary>
        public void GetAnnouncementV2(string inDate, Backend.BackendCallback<BackendAnnouncementReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendAnnouncementReturnObject>(GetAnnouncementParam(inDate, true), backendCallback, true);
        }
        #endregion

        #region 공지사항 리스트 불러오기
        /// <summary>
        /// 공지사항 최신 10개를 불러옴, limit + offset 함수 이용 , 동기
        /// </summary>
        public BackendAnnouncementReturnObject GetAnnouncementsList()
        {
            // 10 is the default page size for the overloads that take no limit.
            return Backend.GetRequestSender().SendRequest<BackendAnnouncementReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.NoticeListByLimit, new object[] { 10 }), true);
        }

        /// <summary>
        /// 공지사항 최신 10개를 불러옴, limit + offset 함수 이용 , 비동기
        /// </summary>
        public void GetAnnouncementsList(Backend.BackendCallback<BackendAnnouncementReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendAnnouncementReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.NoticeListByLimit, new object[] { 10 }), backendCallback, true);
        }

        /// <summary>
        /// 공지사항 최신 limit만큼을 불러옴, limit + offset 함수 이용 , 동기
        /// </summary>
        /// <param name="limit"> 몇 개의 공지사항을 불러올 것인지 넘겨주는 인자 </param>
        public BackendAnnouncementReturnObject GetAnnouncementsList(int limit)
        {
            return Backend.GetRequestSender().SendRequest<BackendAnnouncementReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.NoticeListByLimit, new object[] { limit }), true);
        }

        /// <summary>
        /// 공지사항 최신 limit만큼을 불러옴, limit + offset 함수 이용 , 비동기
        /// </summary>
        /// <param name="limit"> 몇 개의 공지사항을 불러올 것인지 넘겨주는 인자 </param>
        public void GetAnnouncementsList(int limit, Backend.BackendCallback<BackendAnnouncementReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendAnnouncementReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.NoticeListByLimit, new object[] { limit }), backendCallback, true);
        }

        /// <summary>
        /// firstKey를 기준으로 두고 공지사항 최신 limit만큼을 불러옴, limit + offset 함수 이용 , 동기
        /// </summary>
        /// <param name="limit"> 몇 개의 공지사항을 불러올 것인지 넘겨주는 인자 </param>
        /// <param name="firstKey"> 기준점 </param>
        public BackendAnnouncementReturnObject GetAnnouncementsList(int limit, string firstKey)
        {
            // The argument order is firstKey and then limit, which matches what the endpoint
            // expects.
            return Backend.GetRequestSender().SendRequest<BackendAnnouncementReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.NoticeList, new object[] { firstKey, limit }), true);
        }

        /// <summary>
        /// firstKey를 기준으로 두고 공지사항 최신 limit만큼을 불러옴, limit + offset 함수 이용 , 비동기
        /// </summary>
        /// <param name="limit"> 몇 개의 공지사항을 불러올 것인지 넘겨주는 인자 </param>
        /// <param name="firstKey"> 기준점 </param>
        public void GetAnnouncementsList(int limit, string firstKey, Backend.BackendCallback<BackendAnnouncementReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendAnnouncementReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.NoticeList, new object[] { firstKey, limit }), backendCallback, true);
        }

        /// <summary>
        /// 공지사항 최신 10개를 불러옴, limit + offset 함수 이용 , 동기
        /// </summary>
        public BackendAnnouncementReturnObject GetAnnouncementsListV2()
        {
            return Backend.GetRequestSender().SendRequest<BackendAnnouncementReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.NoticeListV2ByLimit, new object[] { 10 }), true);
        }

        /// <summary>
        /// 공지사항 최신 10개를 불러옴, limit + offset 함수 이용 , 비동기
        /// </summary>
        public void GetAnnouncementsListV2(Backend.BackendCallback<BackendAnnouncementReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendAnnouncementReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.NoticeListV2ByLimit, new object[] { 10 }), backendCallback, true);
        }

        /// <summary>
        /// 공지사항 최신 limit만큼을 불러옴, limit + offset 함수 이용 , 동기
        /// </summary>
        /// <param name="limit"> 몇 개의 공지사항을 불러올 것인지 넘겨주는 인자 </param>
        public BackendAnnouncementReturnObject GetAnnouncementsListV2(int limit)
        {
            return Backend.GetRequestSender().SendRequest<BackendAnnouncementReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.NoticeListV2ByLimit, new object[] { limit }), true);
        }

        /// <summary>
        /// 공지사항 최신 limit만큼을 불러옴, limit + offset 함수 이용 , 비동기
        /// </summary>
        /// <param name="limit"> 몇 개의 공지사항을 불러올 것인지 넘겨주는 인자 </param>
        public void GetAnnouncementsListV2(int limit, Backend.BackendCallback<BackendAnnouncementReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendAnnouncementReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.NoticeListV2ByLimit, new object[] { limit }), backendCallback, true);
        }

        /// <summary>
        /// firstKey를 기준으로 두고 공지사항 최신 limit만큼을 불러옴, limit + offset 함수 이용 , 동기
        /// </summary>
        /// <param name="limit"> 몇 개의 공지사항을 불러올 것인지 넘겨주는 인자 </param>
        /// <param name="firstKey"> 기준점 </param>
        public BackendAnnouncementReturnObject GetAnnouncementsListV2(int limit, string firstKey)
        {
            return Backend.GetRequestSender().SendRequest<BackendAnnouncementReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.NoticeListV2, new object[] { firstKey, limit }), true);
        }

        /// <summary>
        /// firstKey를 기준으로 두고 공지사항 최신 limit만큼을 불러옴, limit + offset 함수 이용 , 비동기
        /// </summary>
        /// <param name="limit"> 몇 개의 공지사항을 불러올 것인지 넘겨주는 인자 </param>
        /// <param name="firstKey"> 기준점 </param>
        public void GetAnnouncementsListV2(int limit, string firstKey, Backend.BackendCallback<BackendAnnouncementReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendAnnouncementReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.NoticeListV2, new object[] { firstKey, limit }), backendCallback, true);
        }
        #endregion

        #region for CSharp Client.

        /// <summary>
        /// Builds the CDN path for the fallback notice from a lowercased HMAC-SHA256 of the client
        /// app id, so each app gets its own file path.
        /// </summary>
        private string GetTempAnnouncementAppID()
        {
            string hashClientID = RequestHelper.ComputeHmacSha256("<ANNOUNCEMENT_HASH_KEY>", Backend.AppConfig.Config.clientAppID);

            string appID = string.Format(EndpointRegistry.GetTempNotice.Url(), hashClientID.ToLower());

            return appID;
        }

        /// <summary>
        /// 공지사항 가져오기
        /// </summary>
        public string GetTempAnnouncement()
        {
            Exception exception = null;

            // Errors are only logged. The caller gets whatever Get returned, even when an
            // exception was reported.
            var result = Backend.GetFileDownloader().Get(GetTempAnnouncementAppID(), ref exception);

            if(exception != null)
            {
                Logger.LogMessage("GetTempAnnouncement Exception: " + exception.Message);
            }

            return result;
        }

        /// <summary>
        /// Temp 공지사항 불러오기
        /// </summary>
        public void GetTempAnnouncement(Action<string> tempCallback)
        {
            // The callback is marshalled onto the main thread so game code can touch Unity
            // objects. On error it receives an empty string, never null.
            Backend.GetFileDownloader().GetAsync(GetTempAnnouncementAppID(), (e, result) => Backend.GetCallbackDispatcher().Dispatch(()=>
            {
                if(e != null)
                {
                    Logger.LogMessage("GetTempAnnouncement Exception: " + e.Message);
                    tempCallback(string.Empty);
                }
                else
                    tempCallback(result);
            }));
        }
        #endregion
    }
}
