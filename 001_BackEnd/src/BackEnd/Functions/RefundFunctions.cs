using System;
using System.Collections;
using BackEnd.Utils;
using static BackEnd.Backend;
using Newtonsoft.Json;
using Api;
using ApiRequests;
using BackendRequests;
using RequestBuilders;

namespace BackEnd.Functions
{
    /// <summary>
    /// Lists refunds and changes refund status. An empty or null gamer id targets the current
    /// player, and any other value uses the other-player endpoint with client credentials.
    /// </summary>
    public class RefundFunctions : Singleton<RefundFunctions>
    {
        #region Retun BackendAync
        #region private
        SignedRequest CreateRefundListRequest(string gamerId, int limit, int offset, RefundSortOrder orderBy)
        {
            // Null and empty both mean the current player, so "" does not select another player.
            bool isAnotheGamerData = !string.IsNullOrEmpty(gamerId) ? true : false;
            ApiRequest webApi = isAnotheGamerData == true ? EndpointRegistry.GetRefundListOpenApi : EndpointRegistry.GetRefundList;
            // The enum name, such as "DESC", is sent as a path segment.
            string orderBy_String = orderBy.ToString();

            try
            {
                //admin
                if (isAnotheGamerData == true)
                {
                    // Other-player requests carry no body, so they are built with the GET helper.
                    // The path order stays limit, offset, order, as in the own-player request.
                    return CreateOpenApiGetRequest(webApi, gamerId, new object[] { limit, offset, orderBy_String });
                }

                return RequestFactory.CreateAuthorizedRequest(webApi, new object[] { limit, offset, orderBy_String });
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(webApi, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// 환불 내역 조회
        /// </summary>
        /// <param name="limit">한번에 조회할 row의 수 : default = 10</param>
        /// <param name="offset"> 건너 뛸 row의 수 : default = 0</param>
        /// <param name="orderBy"> 정렬 순서 : default = RefundSortOrder.DESC</param>
        public BackendReturnObject GetRefundList(int limit = 10, int offset = 0, RefundSortOrder orderBy = RefundSortOrder.DESC)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateRefundListRequest(null, limit, offset, orderBy), true);
        }

        /// <summary>
        /// 다른 유저의 환불 내역 조회
        /// </summary>
        /// <param name="gamerId">"조회하고자 하는 유저의 게이머 인덱스" : default = null</param>
        /// <param name="limit">한번에 조회할 row의 수 : default = 10</param>
        /// <param name="offset"> 건너 뛸 row의 수 : default = 0</param>
        /// <param name="orderBy"> 정렬 순서 : default = RefundSortOrder.DESC</param>
        public BackendReturnObject GetRefundList(string gamerId = null, int limit = 10, int offset = 0, RefundSortOrder orderBy = RefundSortOrder.DESC)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateRefundListRequest(gamerId, limit, offset, orderBy),true);
        }
        #endregion

        #region Asnyc

        /// <summary>
        /// 환불 내역 조회
        /// </summary>
        /// <param name="callback">콜백 함수</param>
        /// <param name="limit">한번에 조회할 row의 수 : default = 10</param>
        /// <param name="offset"> 건너 뛸 row의 수 : default = 0</param>
        /// <param name="orderBy"> 정렬 순서 : default = RefundSortOrder.DESC</param>
        public void GetRefundList(BackendCallback<BackendReturnObject> callback, int limit = 10, int offset = 0, RefundSortOrder orderBy = RefundSortOrder.DESC)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateRefundListRequest(null, limit, offset, orderBy), callback,true);
        }

        /// <summary>
        /// 다른 유저의 환불 내역 조회
        /// </summary>
        /// <param name="callback">콜백 함수</param>        
        /// <param name="gamerId">"조회하고자 하는 유저의 게이머 인덱스" : default = null</param>
        /// <param name="limit">한번에 조회할 row의 수 : default = 10</param>
        /// <param name="offset"> 건너 뛸 row의 수 : default = 0</param>
        /// <param name="orderBy"> 정렬 순서 : default = RefundSortOrder.DESC</param>
        public void GetRefundList(BackendCallback<BackendReturnObject> callback, string gamerId=null, int limit = 10, int offset = 0, RefundSortOrder orderBy = RefundSortOrder.DESC)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateRefundListRequest(gamerId, limit, offset, orderBy), callback,true);
        }
        #endregion
        #endregion

        /// <summary>
        /// Same as CreateOpenApiRequest but with no payload or content type, for requests without a
        /// body. Setup errors are stored in LastResult instead of thrown.
        /// </summary>
        SignedRequest CreateOpenApiGetRequest(ApiRequest webApi, string gamerId, object[] pathParams = null)
        {
            SignedRequest request = new SignedRequest(webApi, pathParams);

            try
            {
                request.SetParameter("client_app_id", Backend.AppConfig.Config.clientAppID);
                request.SetParameter("sdk_version", Backend.AppConfig.SdkVersion);
                request.SetParameter("client_signature_key", Backend.AppConfig.Config.signatureKey);
                request.SetParameter("gamer_id", gamerId);
                request.SetParameter("device_unique_id", Backend.AppConfig.DeviceId);
                request.SetSignatureType(RequestOption.RequestKind.Default, string.Empty);
            }
            catch (Exception e)
            {
                request.LastResult = new BackendReturnObject() { ErrorCode = "BadRequestException", Message = e.Message, StatusCode = 400 };
            }

            return request;
        }

        /// <summary>
        /// Unlike the receipt version, this one never adds a product_type parameter.
        /// </summary>
        SignedRequest CreateOpenApiRequest(ApiRequest webApi, string gamerId, SortedList body, object[] pathParams = null)
        {
            SignedRequest request = new SignedRequest(webApi, pathParams);

            try
            {
                request.SetParameter("client_app_id", Backend.AppConfig.Config.clientAppID);
                request.SetParameter("sdk_version", Backend.AppConfig.SdkVersion);
                request.SetParameter("client_signature_key", Backend.AppConfig.Config.signatureKey);
                request.SetParameter("gamer_id", gamerId);
                request.SetParameter("device_unique_id", Backend.AppConfig.DeviceId);
                request.Payload = JsonConvert.SerializeObject(body);
                request.SetParameter("Content-Type", "application/json");
                request.SetSignatureType(RequestOption.RequestKind.Default, string.Empty);
            }
            catch (Exception e)
            {
                request.LastResult = new BackendReturnObject() { ErrorCode = "BadRequestException", Message = e.Message, StatusCode = 400 };
            }

            return request;
        }

        #region Refund
        #region admin
        #region Admin Query
        #region private

        SignedRequest CreateRefundStatusRequest(string orderId, RefundStatus refundStatus, string gamerId = null)
        {
            // A null or empty gamerId changes the current player's refund. Any other value uses
            // the other-player endpoint.
            var isAdmin = string.IsNullOrEmpty(gamerId) ? false : true;
            ApiRequest webApi = isAdmin == true ? EndpointRegistry.ChangeRefundStatusOpenApi : EndpointRegistry.ChangeRefundStatus;
            // The enum name is sent as is, for example "Approved", so renaming an enum member
            // changes what goes over the wire.
            string refundStatusString = refundStatus.ToString(); //"Received", Rejected, Approved

            try
            {
                Param body = new Param();
                body.Add("refundStatus", refundStatusString);

                //admin
                if (isAdmin == true)
                {
                    // orderId goes into the URL path and only the status goes in the body. A null
                    // orderId is passed through without a check.
                    return CreateOpenApiRequest(webApi, gamerId, body.GetValue(), new object[] { orderId });
                }

                return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(webApi, body.GetValue(), new object[] { orderId });
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(webApi, 400, "BadRequestException", e.Message);
            }
        }
        #endregion

        #region Return BackendAsync
        /// <summary>
        /// 환불 신청 상태 변경
        /// </summary>
        /// <param name="refundStatus">"환불 요청 상태 : 접수 (Received)", Rejected, Approved</param>
        /// <param name="gamerId">"변경하고자 하는 유저의 게이머 인덱스" : default = null</param>
        public BackendReturnObject UpdateRefundStatus(string orderId, RefundStatus refundStatus, string gamerId = null)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateRefundStatusRequest(orderId, refundStatus, gamerId),true);
        }
        #endregion

        #region Asnyc

        /// <summary>
        /// 환불 신청 상태 변경
        /// </summary>
        /// <param name="refundStatus">"환불 요청 상태 : 접수 (Received)", Rejected, Approved</param>        
        /// <param name="gamerId">"변경하고자 하는 유저의 게이머 인덱스" : default = null</param>
        /// <param name="callback">콜백 함수</param>
        public void UpdateRefundStatus(string orderId, RefundStatus refundStatus, BackendCallback<BackendReturnObject> callback, string gamerId = null)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateRefundStatusRequest(orderId, refundStatus, gamerId), callback, true);
        }
        #endregion
        #endregion
        #endregion
        #endregion
	}
}
