namespace BackEnd.Functions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;

    using LitJson;

    using Api;
    using ApiRequests;
    using BackendRequests;
    using DebugLogging;
    using RequestBuilders;

    public class InquiryFunctions : Utils.Singleton<InquiryFunctions>
    {
        /// <summary>
        /// Reads the "form" value from a successful response and caches it as a JSON string.
        /// </summary>
        public class BackendDefaultInquiryFormReturnObject : BackendReturnObject
        {
            private string defaultFormJson;

            public BackendDefaultInquiryFormReturnObject()
            {
                this.defaultFormJson = string.Empty;
            }

            public string GetDefaultFormByString()
            {
                // A failed response always yields an empty string and never touches the cache.
                if (IsSuccess() == false)
                {
                    // 실패시 빈 값을 넣어준다.
                    return string.Empty;
                }
                else
                {
                    // 이미 세팅된 필드값이 있다면 바로 반환
                    if (string.IsNullOrEmpty(this.defaultFormJson) == false)
                    {
                        return this.defaultFormJson;
                    }

                    try
                    {
                        // default_form 을 받아서 반환한다.
                        this.defaultFormJson = GetJson()["form"].ToString();
                    }
                    catch (Exception e)
                    {
                        Logger.LogErrorMessage("GetDefaultFormByString : " + e.Message);
                        return string.Empty;
                    }

                    return this.defaultFormJson;
                }
            }
        }

        /// <summary>
        /// Reads the "authorize" value as a string on every call, with no caching.
        /// </summary>
        public class BackendInquiryCodeReturnObject : BackendReturnObject
        {
            public string GetAuthorizeByString()
            {
                // On failure, or if "authorize" is missing or unreadable, the result is an empty
                // string rather than an exception.
                if (IsSuccess() == false)
                {
                    // 실패시 빈 값을 넣어준다.
                    return string.Empty;
                }
                else
                {
                    try
                    {
                        // authorize json 에서 key 를 받아 온다.
                        return GetJson()["authorize"].ToString();
                    }
                    catch (Exception e)
                    {
                        Logger.LogErrorMessage("GetAuthorizeByString : " + e.Message);
                        return string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Holds one inquiry row as plain strings, copied from the response without conversion.
        /// </summary>
        public class BackendInquiryItem
        {
            public string answerDate;
            public string content;
            public string flag;
            public string nickname;
            public string inDate;
            public string answer;
            public string title;
            public string type;

            /// <summary>
            /// Every field starts as an empty string, so optional fields left out by the response
            /// are never null.
            /// </summary>
            public BackendInquiryItem()
            {
                this.answerDate = string.Empty;
                this.content = string.Empty;
                this.flag = string.Empty;
                this.nickname = string.Empty;
                this.inDate = string.Empty;
                this.answer = string.Empty;
                this.title = string.Empty;
                this.type = string.Empty;
            }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendLine("answerDate : " + this.answerDate);
                stringBuilder.AppendLine("content : " + this.content);
                stringBuilder.AppendLine("flag : " + this.flag);
                stringBuilder.AppendLine("nickname : " + this.nickname);
                stringBuilder.AppendLine("inDate : " + this.inDate);
                stringBuilder.AppendLine("answer : " + this.answer);
                stringBuilder.AppendLine("title : " + this.title);
                stringBuilder.AppendLine("type : " + this.type);
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Turns the rows of a successful response into BackendInquiryItem objects, parsed lazily
        /// on first request.
        /// </summary>
        public class BackendMyInquiryReturnObject : BackendReturnObject
        {
            private List<BackendInquiryItem> inquiryItems;

            public BackendMyInquiryReturnObject()
            {
                inquiryItems = null;
            }

            public List<BackendInquiryItem> GetReturnValueByInquiryItemList()
            {
                try
                {
                    // On failure this returns the field, which is still null unless a list was
                    // built earlier.
                    if (IsSuccess() == false)
                    {
                        // 실패시 null
                        return this.inquiryItems;
                    }

                    // 이미 세팅된 필드값이 있다면 바로 반환
                    if (this.inquiryItems != null)
                    {
                        return this.inquiryItems;
                    }

                    // return 해줄 inquiryItems 를 초기화 하고
                    this.inquiryItems = new List<BackendInquiryItem>();

                    JsonData jsonDataRows = GetJsonRows();

                    // 만들어진 jsonDataRows 만큼 순회하면서 inquiryItems 에 담는다.
                    for (int i = 0; i < jsonDataRows.Count; i++)
                    {
                        BackendInquiryItem inquiryItem = new BackendInquiryItem();

                        // These six keys are read without checking. A row missing any of them
                        // throws, and the catch below ends parsing at that row.
                        inquiryItem.content = jsonDataRows[i]["content"].ToString();
                        inquiryItem.flag = jsonDataRows[i]["flag"].ToString();
                        inquiryItem.nickname = jsonDataRows[i]["nickname"].ToString();
                        inquiryItem.inDate = jsonDataRows[i]["inDate"].ToString();
                        inquiryItem.title = jsonDataRows[i]["title"].ToString();
                        inquiryItem.type = jsonDataRows[i]["type"].ToString();

                        // A row may lack the answer fields, presumably while it is unanswered. In
                        // that case they keep the empty string from the constructor.
                        if (jsonDataRows[i].ContainsKey("answerDate") == true)
                        {
                            inquiryItem.answerDate = jsonDataRows[i]["answerDate"].ToString();
                        }

                        if (jsonDataRows[i].ContainsKey("answer") == true)
                        {
                            inquiryItem.answer = jsonDataRows[i]["answer"].ToString();
                        }

                        this.inquiryItems.Add(inquiryItem);
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and swallowed, so callers see a partial or empty list
                    // rather than an exception.
                    Logger.LogErrorMessage("GetDefaultFormByString : " + e.Message);
                }

                return this.inquiryItems;
            }
        }
        #region 운영자 문의 목록 가져오기 (getDefaultInquiryForm)

        /// <summary>
        /// 운영자 문의 목록 가져오기 (getDefaultInquiryForm)
        /// 
        /// 동기 요청을 보냅니다. 동기방식은 서버에서 응답을 받을 때까지 응답이 리턴되지 않습니다.
        /// 
        /// 기본 질문 폼을 가져옵니다.
        /// </summary>        
        public BackendDefaultInquiryFormReturnObject GetDefaultInquiryForm()
        {
            // SendRequest 함수는 동기방식으로 요청을 처리합니다.
            // 함수 호출의 결과는 BackendReturnObject로 리턴됩니다.
            return Backend.GetRequestSender().SendRequest<BackendDefaultInquiryFormReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetDefaultQuestionForm, null), true);
        }

        /// <summary>
        /// 운영자 문의 목록 가져오기 (getDefaultInquiryForm)
        /// 
        /// 비동기 요청을 보냅니다. 비동기 방식은 함수 결과가 callback을 통해 전달되며 완료를 기다리지 않습니다.
        /// 
        /// 함수 호출시 매개변수로 callback을 전달되어야 합니다.
        /// </summary>
        /// <param name="callback">
        /// 서버에서 응답이 도착하면 호출될 델리게이트(delegate) 객체입니다.
        /// 서버의 응답을 BackendReturnObject로 파싱하여 전달합니다.
        /// </param> 
        public void GetDefaultInquiryForm(Backend.BackendCallback<BackendDefaultInquiryFormReturnObject> callback)
        {
            // SendRequestAsync 함수는 비동기방식으로 요청을 처리합니다.
            // 함수 호출의 결과는 callback 함수를 통해 BackendReturnObject로 리턴됩니다.
            Backend.GetRequestSender().SendRequestAsync<BackendDefaultInquiryFormReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetDefaultQuestionForm, null), callback, true);
        }

        #endregion

        #region 운영자 문의 웹페이지 엑세스 코드 생성(getInquiryCodeForWebview)

        /// <summary>
        /// 운영자 문의 웹페이지 엑세스 코드 생성(getInquiryCodeForWebview)
        /// 
        /// 동기 요청을 보냅니다. 동기방식은 서버에서 응답을 받을 때까지 응답이 리턴되지 않습니다.
        /// 
        /// 운영자 문의 웹페이지 엑세스 코드 생성
        /// </summary>        
        public BackendInquiryCodeReturnObject GetInquiryCodeForWebview()
        {
            // SendRequest 함수는 동기방식으로 요청을 처리합니다.
            // 함수 호출의 결과는 BackendReturnObject로 리턴됩니다.
            return Backend.GetRequestSender().SendRequest<BackendInquiryCodeReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetQuestionAuthorize, null), true);
        }

        /// <summary>
        /// 운영자 문의 웹페이지 엑세스 코드 생성(getInquiryCodeForWebview)
        /// 
        /// 비동기 요청을 보냅니다. 비동기 방식은 함수 결과가 callback을 통해 전달되며 완료를 기다리지 않습니다.
        /// 
        /// 함수 호출시 매개변수로 callback을 전달해 주어야 합니다.
        /// </summary>
        /// <param name="callback">
        /// 서버에서 응답이 도착하면 호출될 델리게이트(delegate) 객체입니다.
        /// 서버의 응답을 BackendReturnObject로 파싱하여 전달합니다.
        /// </param>        
        public void GetInquiryCodeForWebview(Backend.BackendCallback<BackendInquiryCodeReturnObject> callback)
        {
            // SendRequestAsync 함수는 비동기방식으로 요청을 처리합니다.
            // 함수 호출의 결과는 callback 함수를 통해 BackendReturnObject로 리턴됩니다.
            Backend.GetRequestSender().SendRequestAsync<BackendInquiryCodeReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetQuestionAuthorize, null), callback, true);
        }

        #endregion

        #region 내 문의 하나 가져오기(getMyInquiry)

        /// <summary>
        /// 내 문의 하나 가져오기(getMyInquiry)
        /// 
        /// 동기 요청을 보냅니다. 동기방식은 서버에서 응답을 받을 때까지 응답이 리턴되지 않습니다.
        /// 
        /// 내가 문의한 글의 상세 내용 확인
        /// </summary>
        /// <param name="inquiryInDate">
        /// 내 문의 상세 보기 하려는 문의 inDate.
        /// </param>         
        public BackendReturnObject GetMyInquiry(string inquiryInDate)
        {
            // SendRequest 함수는 동기방식으로 요청을 처리합니다.
            // 함수 호출의 결과는 BackendReturnObject로 리턴됩니다.
            return Backend.GetRequestSender().SendRequest<BackendMyInquiryReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetQuestionOne, new object[] { Backend.PlayerInDate, inquiryInDate }), true);
        }

        /// <summary>
        /// 내 문의 하나 가져오기(getMyInquiry)
        /// 
        /// 비동기 요청을 보냅니다. 비동기 방식은 함수 결과가 callback을 통해 전달되며 완료를 기다리지 않습니다.
        /// 
        /// 내가 문의한 글의 상세 내용 확인
        /// </summary>
        /// <param name="inquiryInDate">
        /// 내 문의 상세 보기 하려는 문의 inDate.
        /// </param>         
        /// <param name="callback">
        /// 서버에서 응답이 도착하면 호출될 델리게이트(delegate) 객체입니다.
        /// </param>
        public void GetMyInquiry(string inquiryInDate, Backend.BackendCallback<BackendReturnObject> callback)
        {
            // SendRequestAsync 함수는 비동기방식으로 요청을 처리합니다.
            // 함수 호출의 결과는 callback 함수를 통해 BackendReturnObject로 리턴됩니다.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetQuestionOne, new object[] { Backend.PlayerInDate, inquiryInDate }), callback, true);
        }

        #endregion

        #region 내 문의 리스트 가져오기(getMyInquiryList)

        /// <summary>
        /// 내 문의 리스트 가져오기(getMyInquiryList)
        /// 
        /// 동기 요청을 보냅니다. 동기방식은 서버에서 응답을 받을 때까지 응답이 리턴되지 않습니다.
        /// 
        /// 내가 문의한 글의 리스트를 가져옵니다.
        /// </summary>        
        public BackendMyInquiryReturnObject GetMyInquiryList()
        {
            // SendRequest 함수는 동기방식으로 요청을 처리합니다.
            // 함수 호출의 결과는 BackendReturnObject로 리턴됩니다.
            return Backend.GetRequestSender().SendRequest<BackendMyInquiryReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetQuestionList, new object[] { Backend.PlayerInDate }), true);
        }

        /// <summary>
        /// 내 문의 리스트 가져오기(getMyInquiryList)
        /// 
        /// 비동기 요청을 보냅니다. 비동기 방식은 함수 결과가 callback을 통해 전달되며 완료를 기다리지 않습니다.
        /// 
        /// 내가 문의한 글의 리스트를 가져옵니다.
        /// </summary>        
        /// <param name="callback">
        /// 서버에서 응답이 도착하면 호출될 델리게이트(delegate) 객체입니다.
        /// </param>
        public void GetMyInquiryList(Backend.BackendCallback<BackendMyInquiryReturnObject> callback)
        {
            // SendRequestAsync 함수는 비동기방식으로 요청을 처리합니다.
            // 함수 호출의 결과는 callback 함수를 통해 BackendReturnObject로 리턴됩니다.
            Backend.GetRequestSender().SendRequestAsync<BackendMyInquiryReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetQuestionList, new object[] { Backend.PlayerInDate }), callback, true);
        }

        /// <summary>
        /// 내 문의 리스트 가져오기(getMyInquiryList) with FirstKey
        /// 
        /// 동기 요청을 보냅니다. 동기방식은 서버에서 응답을 받을 때까지 응답이 리턴되지 않습니다.
        /// 
        /// 내가 문의한 글의 리스트를 가져옵니다.
        /// </summary>        
        public BackendMyInquiryReturnObject GetMyInquiryList(string firstKey)
        {
            // SendRequest 함수는 동기방식으로 요청을 처리합니다.
            // 함수 호출의 결과는 BackendReturnObject로 리턴됩니다.
            return Backend.GetRequestSender().SendRequest<BackendMyInquiryReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetQuestionListByFirstKey, new object[] { Backend.PlayerInDate, firstKey }), true);
        }

        /// <summary>
        /// 내 문의 리스트 가져오기(getMyInquiryList) with FirstKey
        /// 
        /// 비동기 요청을 보냅니다. 비동기 방식은 함수 결과가 callback을 통해 전달되며 완료를 기다리지 않습니다.
        /// 
        /// 내가 문의한 글의 리스트를 가져옵니다.
        /// </summary>        
        /// <param name="callback">
        /// 서버에서 응답이 도착하면 호출될 델리게이트(delegate) 객체입니다.
        /// </param>
        public void GetMyInquiryList(string firstKey, Backend.BackendCallback<BackendMyInquiryReturnObject> callback) 
        {
            // SendRequestAsync 함수는 비동기방식으로 요청을 처리합니다.
            // 함수 호출의 결과는 callback 함수를 통해 BackendReturnObject로 리턴됩니다.
            Backend.GetRequestSender().SendRequestAsync<BackendMyInquiryReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetQuestionListByFirstKey, new object[] { Backend.PlayerInDate, firstKey }), callback, true);
        }

        #endregion

        #region 운영자 문의하기(sendInquiry)

        /// <summary>
        /// Builds the signed request for an inquiry. Any exception while building the body is
        /// turned into an error request instead of being thrown, so both SendInquiry overloads
        /// always get a request to send.
        /// </summary>
        private SignedRequest CreateSendInquiryItem(InquiryType inquiryType, string title, string content)
        {
            ApiRequest request = EndpointRegistry.SendQuestion;

            try
            {
                // A value not listed in the switch leaves the type empty, and an empty type is
                // still sent in the body.
                string type = string.Empty;
                // Each category is sent as a fixed label string, not as the enum name or number.
                // Changing a label changes what the server receives for that category.
                switch (inquiryType)
                {
                    case InquiryType.Account:
                        type = "계정";
                        break;
                    case InquiryType.Payment:
                        type = "결제";
                        break;
                    case InquiryType.Restore:
                        type = "복구";
                        break;
                    case InquiryType.GameQuestion:
                        type = "게임문의";
                        break;
                    case InquiryType.Report:
                        type = "신고";
                        break;
                    case InquiryType.SetupOrExecute:
                        type = "설치/실행";
                        break;
                    case InquiryType.Bug:
                        type = "버그";
                        break;
                    case InquiryType.Event:
                        type = "이벤트";
                        break;
                    case InquiryType.Suggestions:
                        type = "건의사항";
                        break;
                    case InquiryType.Etc:
                        type = "기타";
                        break;
                }

                // The keys "type", "title" and "content" are the field names the request body is
                // built from.
                Param param = new Param();
                param.Add("type", type);
                param.Add("title", title);
                param.Add("content", content);

                // The player's inDate goes into the request path arguments, while type, title and
                // content go into the body.
                return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(request, param.GetValue(), new object[] { Backend.PlayerInDate });
            }
            catch (Exception e)
            {
                // The error carries status 400 with the exception message. The caller receives it
                // through the normal return object or callback, not as an exception.
                return RequestFactory.CreateErrorRequest(request, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// 운영자 문의하기(sendInquiry)
        /// 
        /// 동기 요청을 보냅니다. 동기방식은 서버에서 응답을 받을 때까지 응답이 리턴되지 않습니다.
        /// </summary>        
        public BackendReturnObject SendInquiry(InquiryType inquiryType, string title, string content)
        {
            // This returns the error built by CreateSendInquiryItem when the body could not be
            // created.
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateSendInquiryItem(inquiryType, title, content), true);
        }

        /// <summary>
        /// 운영자 문의하기(sendInquiry)
        /// 
        /// 비동기 요청을 보냅니다. 비동기 방식은 함수 결과가 callback을 통해 전달되며 완료를 기다리지 않습니다.
        /// </summary>        
        public void SendInquiry(InquiryType inquiryType, string title, string content, Backend.BackendCallback<BackendReturnObject> callback)
        {
            // SendRequestAsync 함수는 비동기방식으로 요청을 처리합니다.
            // 함수 호출의 결과는 callback 함수를 통해 BackendReturnObject로 리턴됩니다.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateSendInquiryItem(inquiryType, title, content), callback, true);
        }

        #endregion
    }
}
