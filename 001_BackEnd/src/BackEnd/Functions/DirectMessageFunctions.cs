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
    /// Facade for the private message endpoints. Every public call comes in a blocking form that
    /// returns the result and a form that hands it to a callback; both build the same request
    /// through a private DirectMessage_ helper.
    /// </summary>
    public class DirectMessageFunctions : Singleton<DirectMessageFunctions>
    {
        //쪽지 관련 정보
        public class BackendDirectMessageItem
        {
            public string receiver;
            public string sender;
            public string content;
            public string inDate;
            public string senderNickname;
            public bool isRead;
            public string receiverNickname;
            public bool isReceiverDelete;
            public bool isSenderDelete;

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("receiver : " + receiver);
                sb.AppendLine("sender : " + sender);
                sb.AppendLine("content : " + content);
                sb.AppendLine("inDate : " + inDate);
                sb.AppendLine($"senderNickname : {senderNickname}");
                sb.AppendLine($"isRead : {isRead}");
                sb.AppendLine("receiverNickname : " + receiverNickname);
                sb.AppendLine($"isReceiverDelete : {isReceiverDelete}");
                sb.AppendLine($"isSenderDelete : {isSenderDelete}");

                return sb.ToString();
            }

            /// <summary>
            /// Every key is read without a presence check, so a row lacking any of these fields
            /// throws here. The return objects below catch that and log it. isRead and the delete
            /// flags go through bool.Parse on the text, so they must read "true" or "false" in any
            /// letter case.
            /// </summary>
            public BackendDirectMessageItem(JsonData jsonData)
            {
                receiver = jsonData["receiver"].ToString();
                sender = jsonData["sender"].ToString();
                content = jsonData["content"].ToString();
                inDate = jsonData["inDate"].ToString();
                senderNickname = jsonData["senderNickname"].ToString();
                isRead = bool.Parse(jsonData["isRead"].ToString());
                receiverNickname = jsonData["receiverNickname"].ToString();
                isReceiverDelete = bool.Parse(jsonData["isReceiverDelete"].ToString());
                isSenderDelete = bool.Parse(jsonData["isSenderDelete"].ToString());
            }
        }

        /// <summary>
        /// Result of a single-message query. The row is parsed lazily on first access and then
        /// cached in returnValue.
        /// </summary>
        public class BackendDirectMessageReturnObject : BackendReturnObject
        {
            DirectMessageFunctions.BackendDirectMessageItem returnValue;

            public DirectMessageFunctions.BackendDirectMessageItem GetReturnValueByDirectMessage()
            {
                try
                {
                    // On failure this returns whatever is cached, which is null unless an earlier
                    // call succeeded. A non-null cache short-circuits, so repeated calls parse
                    // only once.
                    if (false == IsSuccess() || returnValue != null)
                    {
                        return returnValue;
                    }

                    // If parsing throws, returnValue stays null and the exception is only logged,
                    // so the next call retries the parse.
                    returnValue = new DirectMessageFunctions.BackendDirectMessageItem(GetUnmarshalledJson()["row"]);
                }
                catch (Exception e)
                {
                    Logger.LogMessage(e.Message);
                }

                return returnValue;
            }

            public BackendDirectMessageReturnObject()
            {
                returnValue = null;
            }
        }

        /// <summary>
        /// Result of a message list query. It accepts either a single "row" object or a rows array,
        /// and parses lazily with caching like the single-message result.
        /// </summary>
        public class BackendDirectMessageListReturnObject : BackendReturnObject
        {
            List<DirectMessageFunctions.BackendDirectMessageItem> returnValue;

            public List<DirectMessageFunctions.BackendDirectMessageItem> GetReturnValueByDirectMessageList()
            {
                try
                {
                    // A failed request yields null, not an empty list. Callers must check for null
                    // before iterating.
                    if (false == IsSuccess() || returnValue != null)
                    {
                        return returnValue;
                    }

                    // The empty list is assigned before parsing. If a later row throws, the catch
                    // leaves a partial list cached, and later calls return it unchanged because
                    // returnValue is no longer null.
                    returnValue = new List<DirectMessageFunctions.BackendDirectMessageItem>();
                    // A reply carrying a single "row" is wrapped as a one-element list, so callers
                    // always see a list shape.
                    if (GetJson().ContainsKey("row"))
                    {
                        returnValue.Add(new DirectMessageFunctions.BackendDirectMessageItem(GetUnmarshalledJson()["row"]));
                        return returnValue;
                    }

                    JsonData jsonDataRow = GetUnmarshalledJsonRows();
                    // No rows array gives an empty list, not null.
                    if (jsonDataRow == null)
                    {
                        return returnValue;
                    }

                    for (int i = 0; i < jsonDataRow.Count; ++i)
                    {
                        returnValue.Add(new DirectMessageFunctions.BackendDirectMessageItem(jsonDataRow[i]));
                    }
                }
                catch (Exception e)
                {
                    Logger.LogMessage("GetReturnValueByDirectMessageItemList : " + e.Message);
                }

                return returnValue;
            }

            public BackendDirectMessageListReturnObject()
            {
                returnValue = null;
            }
        }
        //쪽지 관련 정보 끝

        //받은 쪽지 삭제
        private SignedRequest DirectMessage_DeleteReceivedMessage(string messageInDate)
        {
            //messageInDate는 쪽지의 inDate입니다.
            SignedRequest sendQueueItem;

            // An empty or null inDate is not sent to the server. The factory builds a request
            // tagged with the missing parameter name instead, so the failure reaches the caller
            // through the normal result path.
            if (string.IsNullOrEmpty(messageInDate))
            {
                sendQueueItem = RequestFactory.CreateValidationErrorRequest(EndpointRegistry.DeleteReceivedMessage, "messageInDate");
            }
            else
            {
                // The inDate is the only path argument for this endpoint.
                sendQueueItem = RequestFactory.CreateAuthorizedRequest(EndpointRegistry.DeleteReceivedMessage, new object[] { messageInDate });
            }

            return sendQueueItem;
        }

        /// <summary>
        /// 받은 쪽지 삭제 함수입니다.
        /// </summary>
        /// <param name="messageInDate">쪽지의 inDate</param>
        /// <param name="callback">
        /// 받은 쪽지 삭제 결과를 받아오는 비동기 요청의 callback 입니다.
        /// BackendReturnObject를 전달합니다.
        /// </param>
        public void DeleteReceivedMessage(string messageInDate, Backend.BackendCallback<BackendReturnObject> callback)
        {
            // This is the same request as the blocking overload, sent asynchronously; the result
            // arrives in callback.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(DirectMessage_DeleteReceivedMessage(messageInDate), callback, true);
        }

        /// <summary>
        /// 받은 쪽지 삭제 함수입니다.
        /// </summary>
        /// <param name="messageInDate">쪽지의 inDate</param>
        public BackendReturnObject DeleteReceivedMessage(string messageInDate)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(DirectMessage_DeleteReceivedMessage(messageInDate), true);
        }
        //받은 쪽지 삭제 끝


        //보낸 쪽지 삭제
        private SignedRequest DirectMessage_DeleteSentMessage(string messageInDate)
        {
            //messageInDate는 쪽지의 inDate입니다.
            SignedRequest sendQueueItem;

            // The same empty-argument guard as for received messages, applied to the sent-message
            // endpoint.
            if (string.IsNullOrEmpty(messageInDate))
            {
                sendQueueItem = RequestFactory.CreateValidationErrorRequest(EndpointRegistry.DeleteSentMessage, "messageInDate");
            }
            else
            {
                sendQueueItem = RequestFactory.CreateAuthorizedRequest(EndpointRegistry.DeleteSentMessage, new object[] { messageInDate });
            }

            return sendQueueItem;
        }

        /// <summary>
        /// 보낸 쪽지 삭제 함수입니다.
        /// </summary>
        /// <param name="messageInDate">쪽지의 inDate</param>
        /// <param name="callback">
        /// 보낸 쪽지 삭제 결과를 받아오는 비동기 요청의 callback 입니다.
        /// BackendReturnObject를 전달합니다.
        /// </param>
        public void DeleteSentMessage(string messageInDate, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(DirectMessage_DeleteSentMessage(messageInDate), callback, true);
        }

        /// <summary>
        /// 보낸 쪽지 삭제 함수입니다.
        /// </summary>
        /// <param name="messageInDate">쪽지의 inDate</param>
        public BackendReturnObject DeleteSentMessage(string messageInDate)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(DirectMessage_DeleteSentMessage(messageInDate), true);
        }
        //보낸 쪽지 삭제 끝

        //받은 쪽지 요청
        private SignedRequest DirectMessage_GetReceivedMessage(string messageInDate)
        {
            //messageInDate은 조회하고자 하는 쪽지 inDate입니다.
            SignedRequest sendQueueItem;

            // Empty inDate yields a request reporting the missing "messageInDate" rather than
            // querying the server.
            if (string.IsNullOrEmpty(messageInDate))
            {
                sendQueueItem = RequestFactory.CreateValidationErrorRequest(EndpointRegistry.GetReceivedMessage, "messageInDate");
            }
            else
            {
                sendQueueItem = RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetReceivedMessage, new object[] { messageInDate });
            }

            return sendQueueItem;
        }

        /// <summary>
        /// 받은 쪽지 조회 함수입니다.
        /// </summary>
        /// <param name="messageInDate">쪽지의 inDate</param>
        /// <param name="callback">
        /// 받은 쪽지를 조회 결과를 받아오는 비동기 요청의 callback 입니다.
        /// BackendDirectMessageReturnObject를 전달합니다.
        /// </param>
        public void GetReceivedMessage(string messageInDate, Backend.BackendCallback<BackendDirectMessageReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendDirectMessageReturnObject>(DirectMessage_GetReceivedMessage(messageInDate), callback, true);
        }

        /// <summary>
        /// 받은 쪽지 조회 함수입니다.
        /// </summary>
        /// <param name="messageInDate">쪽지의 inDate</param>
        public BackendDirectMessageReturnObject GetReceivedMessage(string messageInDate)
        {
            return Backend.GetRequestSender().SendRequest<BackendDirectMessageReturnObject>(DirectMessage_GetReceivedMessage(messageInDate), true);
        }
        //받은 쪽지 요청 끝


        //받은 쪽지 리스트 요청
        private SignedRequest DirectMessage_GetReceivedMessageList()
        {
            // The list endpoint takes no path arguments, so null is passed.
            SignedRequest sendQueueItem = RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetReceivedMessageList, null);
            return sendQueueItem;
        }

        /// <summary>
        /// 받은 쪽지 리스트 조회 함수입니다.
        /// 유저가 받은 쪽지함에 있는 쪽지 리스트를 불러옵니다.
        /// </summary>
        /// <param name="callback">
        /// 받은 쪽지 리스트를 조회 결과를 받아오는 비동기 요청의 callback 입니다.
        /// BackendDirectMessageListReturnObject를 전달합니다.
        /// </param>
        public void GetReceivedMessageList(Backend.BackendCallback<BackendDirectMessageListReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendDirectMessageListReturnObject>(DirectMessage_GetReceivedMessageList(), callback, true);
        }

        /// <summary>
        /// 받은 쪽지 리스트 조회 함수입니다.
        /// 유저가 받은 쪽지함에 있는 쪽지 리스트를 불러옵니다.
        /// </summary>

        public BackendDirectMessageListReturnObject GetReceivedMessageList()
        {
            return Backend.GetRequestSender().SendRequest<BackendDirectMessageListReturnObject>(DirectMessage_GetReceivedMessageList(), true);
        }
        //받은 쪽지 리스트 요청 끝


        //보낸 쪽지 요청
        private SignedRequest DirectMessage_GetSentMessage(string messageInDate)
        {
            //messageInDate은 조회하고자 하는 쪽지 inDate입니다.
            SignedRequest sendQueueItem;

            // Empty inDate yields a request reporting the missing "messageInDate".
            if (string.IsNullOrEmpty(messageInDate))
            {
                sendQueueItem = RequestFactory.CreateValidationErrorRequest(EndpointRegistry.GetSentMessage, "messageInDate");
            }
            else
            {
                sendQueueItem = RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetSentMessage, new object[] { messageInDate });
            }

            return sendQueueItem;
        }

        /// <summary>
        /// 보낸 쪽지 조회 함수입니다.
        /// </summary>
        /// <param name="messageInDate">쪽지의 inDate</param>
        /// <param name="callback">
        /// 보낸 쪽지 조회 결과를 받아오는 비동기 요청의 callback 입니다.
        /// BackendDirectMessageReturnObject를 전달합니다.
        /// </param>
        public void GetSentMessage(string messageInDate, Backend.BackendCallback<BackendDirectMessageReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendDirectMessageReturnObject>(DirectMessage_GetSentMessage(messageInDate), callback, true);
        }

        /// <summary>
        /// 보낸 쪽지 조회 함수입니다.
        /// </summary>
        /// <param name="messageInDate">쪽지의 inDate</param>
        public BackendDirectMessageReturnObject GetSentMessage(string messageInDate)
        {
            return Backend.GetRequestSender().SendRequest<BackendDirectMessageReturnObject>(DirectMessage_GetSentMessage(messageInDate), true);
        }
        //보낸 쪽지 요청 끝

        //보낸 쪽지 리스트 요청
        private SignedRequest DirectMessage_GetSentMessageList()
        {
            // The list endpoint takes no path arguments.
            SignedRequest sendQueueItem = RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetSentMessageList, null);

            return sendQueueItem;
        }

        /// <summary>
        /// 보낸 쪽지 리스트 조회 함수입니다.
        /// 유저가 보낸 쪽지함에 있는 쪽지 리스트를 불러옵니다.
        /// </summary>
        /// <param name="callback">
        /// 보낸 쪽지 리스트를 조회 결과를 받아오는 비동기 요청의 callback 입니다.
        /// BackendDirectMessageListReturnObject를 전달합니다.
        /// </param>
        public void GetSentMessageList(Backend.BackendCallback<BackendDirectMessageListReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendDirectMessageListReturnObject>(DirectMessage_GetSentMessageList(), callback, true);
        }

        /// <summary>
        /// 보낸 쪽지 리스트 조회 함수입니다.
        /// 유저가 보낸 쪽지함에 있는 쪽지 리스트를 불러옵니다.
        /// </summary>
        public BackendDirectMessageListReturnObject GetSentMessageList()
        {
            return Backend.GetRequestSender().SendRequest<BackendDirectMessageListReturnObject>(DirectMessage_GetSentMessageList(), true);
        }
        //보낸 쪽지 리스트 요청 끝

        //쪽지 보내기
        private SignedRequest DirectMessage_SendMessage(string playerInDate, string content)
        {
            SignedRequest sendQueueItem;

            // Errors from building the body do not escape. They become a 400 "BadRequestException"
            // request carrying the exception message, so both SendMessage overloads report the
            // failure as a result.
            try
            {
                Param param = new Param();

                // receiverInDate and content are passed to Param without being checked here. The
                // doc comment says content is required, but nothing in this method enforces that.
                param.Add("receiverInDate", playerInDate);
                param.Add("content", content); // string

                // The body is the Param contents as a SortedList, so keys are serialized in sorted
                // order.
                sendQueueItem = RequestFactory.CreateAuthorizedBodyRequest<System.Collections.SortedList>(EndpointRegistry.SendMessage, param.GetValue(), null);
            }
            catch (Exception e)
            {
                sendQueueItem = RequestFactory.CreateErrorRequest(EndpointRegistry.SendMessage, 400, "BadRequestException", e.Message);
            }

            return sendQueueItem;
        }

        /// <summary>
        /// 쪽지 보내기 함수입니다.
        /// 유저에게 쪽지를 보냅니다.
        /// </summary>
        /// <param name="playerInDate">쪽지를 수신 받을 유저의 inDate</param>
        /// <param name="content">
        /// 쪽지의 내용
        /// 쪽지의 내용은 필수로 필요합니다.
        /// </param>
        /// <param name="callback">
        /// 쪽지 보내기 결과함수입니다.
        /// 비동기 요청의 callback 입니다.
        /// BackendReturnObject를 전달합니다.
        /// </param>
        public void SendMessage(string playerInDate, string content, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(DirectMessage_SendMessage(playerInDate, content), callback, true);
        }


        /// <summary>
        /// 쪽지 보내기 함수입니다.
        /// 유저에게 쪽지를 보냅니다.
        /// </summary>
        /// <param name="playerInDate">쪽지를 수신 받을 유저의 inDate</param>
        /// <param name="content">
        /// 쪽지의 내용
        /// 쪽지의 내용은 필수로 필요합니다.
        /// </param>
        public BackendReturnObject SendMessage(string playerInDate, string content)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(DirectMessage_SendMessage(playerInDate, content), true);
        }
        //쪽지 보내기 끝
    }
}
