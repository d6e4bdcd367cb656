/*
 * Wraps the probability-table endpoints, giving each operation a blocking overload that returns
 * the result and an async overload that passes it to a callback. Requests are built with
 * RequestFactory.CreateAuthorizedRequest, and the endpoint arguments are passed as an object array
 * in the order shown. The content lookup alone checks its id locally: a null or empty id produces
 * an error request with status 400 instead of an authorized one. The V2 list call returns a typed
 * object that parses the rows into items on first access and caches the list. The other calls
 * return a plain BackendReturnObject, whose JSON the caller reads itself.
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
    public class ProbabilityTableFunctions : Singleton<ProbabilityTableFunctions>
    {
        /// <summary>
        /// Arguments are ordered count first, then id. For example, count 5 and id "c1" send { 5,
        /// "c1" }.
        /// </summary>
        public BackendReturnObject GetProbabilitiesPickup(string cardFileId, int count)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetProbabilityStorages, new object[] { count, cardFileId }), true);
        }

        public void GetProbabilitiesPickup(string cardFileId, int count, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetProbabilityStorages, new object[] { count, cardFileId }), callback, true);
        }

        /// <summary>
        /// Shared by both GetProbabilityContent overloads, so their validation matches. A null or
        /// "" id yields CreateErrorRequest with 400 and "ValidationException", and the message text
        /// names chartFileId as written.
        /// </summary>
        private SignedRequest BuildProbabilityContentRequest(string cardFileId)
        {
            if (string.IsNullOrEmpty(cardFileId))
            {
                return RequestFactory.CreateErrorRequest(EndpointRegistry.GetProbabilityContents, 400, "ValidationException", "chartFileId is null or empty");
            }

            return RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetProbabilityContents, new object[] { cardFileId });
        }

        public BackendReturnObject GetProbabilityContent(string cardFileId)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(BuildProbabilityContentRequest(cardFileId), true);
        }

        public void GetProbabilityContent(string cardFileId, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(BuildProbabilityContentRequest(cardFileId), callback, true);
        }

        /// <summary>
        /// Single-storage lookup that takes only the id and, unlike the content lookup, does not
        /// check it for emptiness.
        /// </summary>
        public BackendReturnObject GetProbabilityPickup(string cardFileId)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetProbabilityStorage, new object[] { cardFileId }), true);
        }

        public void GetProbabilityPickup(string cardFileId, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetProbabilityStorage, new object[] { cardFileId }), callback, true);
        }

        /// <summary>
        /// 보상 상품 확률표 목록 조회
        /// </summary>
        public BackendProbabilityTableReturnObject GetProbabilityTableList()
        {
            // The argument array is null rather than an empty array, and the result is the typed
            // list object.
            return Backend.GetRequestSender().SendRequest<BackendProbabilityTableReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetProbabilityCardListV2, null), true);
        }

        /// <summary>
        /// 보상 상품 확률표 목록 조회 
        /// </summary>
        public void GetProbabilityTableList(Backend.BackendCallback<BackendProbabilityTableReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendProbabilityTableReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetProbabilityCardListV2, null), callback, true);
        }

        /// <summary>
        /// Targets GetProbabilityCardList instead of the V2 endpoint and returns an untyped
        /// BackendReturnObject.
        /// </summary>
        public BackendReturnObject GetProbabilityTableList_OLD()
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetProbabilityCardList, null), true);
        }

        public void GetProbabilityTableList_OLD(Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetProbabilityCardList, null), callback, true);
        }

        /// <summary>
        /// 보상 상품 확률표 목록 조회 항목
        /// </summary>
        public class BackendProbabilityTableItem
        {
            /// <summary>
            /// 확률표 이름
            /// </summary>
            public string probabilityName;

            /// <summary>
            /// 확률표 설명
            /// </summary>
            public string probabilityExplain;

            /// <summary>
            /// 선택된 확률표 파일 ID
            /// </summary>
            public string selectedProbabilityFileId;

            /// <summary>
            /// One "name: value" line per field, each ending in a newline.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("probabilityName: " + probabilityName);
                sb.AppendLine("probabilityExplain: " + probabilityExplain);
                sb.AppendLine("selectedProbabilityFileId: " + selectedProbabilityFileId);

                return sb.ToString();
            }

            /// <summary>
            /// Fields start empty, so a default-constructed item never holds null strings.
            /// </summary>
            public BackendProbabilityTableItem()
            {
                this.probabilityName = string.Empty;
                this.probabilityExplain = string.Empty;
                this.selectedProbabilityFileId = string.Empty;
            }
        }

        /// <summary>
        /// 보상 상품 확률표 목록 조회에 대한 API 처리 리턴 값
        /// </summary>
        public class BackendProbabilityTableReturnObject : BackendReturnObject
        {
            /// <summary>
            /// 보상 상품 확률표 목록 조회 결과값
            /// </summary>
            private List<BackendProbabilityTableItem> probabilityTableItemList;

            /// <summary>
            /// 보상 상품 확률표 목록 조회 결과값 가져오기
            /// </summary>
            public List<BackendProbabilityTableItem> GetReturnValueByProbabilityTableList()
            {
                try
                {
                    // On failure this returns the field, which is null. Once a list has been
                    // built, it is returned without parsing again.
                    if (!IsSuccess() || probabilityTableItemList != null)                    
                        return probabilityTableItemList;                   

                    probabilityTableItemList = new List<BackendProbabilityTableItem>();

                    // Each row must hold all three keys, and each value is converted with
                    // ToString. For example, two rows give a two-item list in row order.
                    JsonData innerRows = GetUnmarshalledJsonRows();
                    for (int i = 0; i < innerRows.Count; i++)
                    {
                        BackendProbabilityTableItem backendProbabilityItem = new BackendProbabilityTableItem();
                        backendProbabilityItem.probabilityName = innerRows[i]["probabilityName"].ToString();
                        backendProbabilityItem.probabilityExplain = innerRows[i]["probabilityExplain"].ToString();
                        backendProbabilityItem.selectedProbabilityFileId = innerRows[i]["selectedProbabilityFileId"].ToString();
                        probabilityTableItemList.Add(backendProbabilityItem);
                    }
                }
                catch (System.Exception e)
                {
                    // Any exception, such as a missing key or null value, is logged, and the list
                    // as filled so far is returned.
                    Logger.LogMessage($"GetReturnValueByProbabilityTableList : {e.Message}");
                }

                return probabilityTableItemList;
            }
        }
    }
}
