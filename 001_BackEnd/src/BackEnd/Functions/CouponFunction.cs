/*
 * Covers coupon operations: listing coupons, redeeming a coupon code, and redeeming a web coupon
 * found through its URL. Each operation builds a SignedRequest in a private Make method and sends
 * it through Backend's request sender, either blocking or with a callback. When building fails, an
 * error request with status 400 and "BadRequestException" is sent in place of an exception.
 * BackendCouponReturnObject turns the rows of the list reply into BackendCouponItem objects and
 * caches the resulting list.
 */
using System;
using System.Collections;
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
    public class CouponFunction : Singleton<CouponFunction>
    {
        /// <summary>
        /// A new request is built on every call; it has no parameters or body.
        /// </summary>
        private SignedRequest MakeRequestForGetCouponList()
        {
            return RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetCouponList, null);
        }

        /// <summary>
        /// Coupon 목록을 반환.
        /// </summary>
        /// <returns>Coupon 목록을 반환.</returns>
        public BackendCouponReturnObject GetCouponList()
        {
            return Backend.GetRequestSender().SendRequest<BackendCouponReturnObject>(MakeRequestForGetCouponList(), true);
        }

        /// <summary>
        /// Coupon 목록을 비동기로 반환.
        /// </summary>
        /// <param name="backendCallback">비동기 반환.</param>
        public void GetCouponList(Backend.BackendCallback<BackendCouponReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendCouponReturnObject>(MakeRequestForGetCouponList(), backendCallback, true);
        }

        /// <summary>
        /// Sends the code in the body as {"id": couponCode}; the code is not checked here, and an
        /// exception while building the body becomes a 400 error request.
        /// </summary>
        private SignedRequest MakeRequestForUseCoupon(string couponCode)
        {
            ApiRequest protocol = EndpointRegistry.UseCoupon;

            try
            {
                Param body = new Param();
                body.Add ("id", couponCode);

                return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(protocol, body.GetValue(), null);
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(protocol, 400, "BadRequestException", e.Message);
            }
        }
        
        /// <summary>
        /// 입력된 Coupon을 사용.
        /// </summary>
        /// <param name="couponCode">사용할 Coupon 코드.</param>
        /// <returns>사용 쿠폰 아이템의 리스트를 반환.</returns>
        public BackendReturnObject UseCoupon(string couponCode)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(MakeRequestForUseCoupon(couponCode), true);
        }

        /// <summary>
        /// 입력된 Coupon을 사용.
        /// </summary>
        /// <param name="couponCode">사용할 Coupon 코드.</param>
        /// <param name="backendCallback">비동기 반환.</param>
        public void UseCoupon(string couponCode, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(MakeRequestForUseCoupon(couponCode), backendCallback, true);
        }
        
        /// <summary>
        /// Unlike UseCoupon, this sends query parameters rather than a body. The client app id
        /// comes from the first segment of the URL path.
        /// </summary>
        private SignedRequest MakeRequestForUseWebCoupon(string webCouponUrl, string UID, string couponCode)
        {
            ApiRequest protocol = EndpointRegistry.WebUseCoupon;

            try
            {
                // Created before parsing but returned only if every check passes; a thrown
                // exception replaces it with an error request.
                SignedRequest request = new SignedRequest(protocol, null);
                
                if (string.IsNullOrEmpty(webCouponUrl))
                {
                    throw new Exception("clientAppID is null or empty");
                }

                // Example: a path of "/abc/coupon" splits into "", "abc" and "coupon", so
                // segments[1] is "abc". A path of "/" splits into two empty strings, which passes
                // the length check and fails the empty check below. A relative or malformed URL
                // makes the Uri constructor throw, and the catch below handles it.
                Uri uri = new Uri(webCouponUrl);
                string[] segments = uri.AbsolutePath.Split('/');
                if (segments.Length < 2)
                {
                    throw new Exception("Invalid webCouponUrl format");
                }

                string clientAppID = segments[1];
                if (string.IsNullOrEmpty(clientAppID))
                {
                    throw new Exception("clientAppID is null or empty after parsing");
                }
                
                // UID and couponCode are not validated before they are set as parameters.
                request.SetParameter ("client_app_id", clientAppID);
                request.SetParameter ("couponnumber", couponCode);
                request.SetParameter ("gamerindate", UID);

                return request;
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(protocol, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// 입력된 Web Coupon을 사용.
        /// </summary>
        /// <param name="webCouponUrl">사용할 Web Coupon URL.</param>
        /// <param name="UID">쿠폰 수령자 UUID.</param>
        /// <param name="couponCode">사용한 쿠폰 코드.</param>
        /// <returns>사용 쿠폰 아이템의 리스트를 반환.</returns>
        public BackendReturnObject UseWebCoupon(string webCouponUrl, string UID, string couponCode)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(MakeRequestForUseWebCoupon(webCouponUrl, UID, couponCode), true);
        }

        /// <summary>
        /// 입력된 Web Coupon을 사용.
        /// </summary>
        /// <param name="webCouponUrl">사용할 Web Coupon URL.</param>
        /// <param name="UID">쿠폰 수령자 UUID.</param>
        /// <param name="couponCode">사용한 쿠폰 코드.</param>
        /// <param name="backendCallback">비동기 반환.</param>
        public void UseWebCoupon(string webCouponUrl, string UID, string couponCode, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(MakeRequestForUseWebCoupon(webCouponUrl, UID, couponCode), backendCallback, true);
        }

        /// <summary>
        /// Coupon 아이템을 리턴하는 클래스.
        /// </summary>
        public class BackendCouponItem
        {
            /// <summary>
            /// Coupon정보 uuid.
            /// </summary>
            public string uuid = string.Empty;

            /// <summary>
            /// Coupon정보 title.
            /// </summary>
            public string title = string.Empty;

            /// <summary>
            /// Coupon타입
            /// </summary>
            public string type = string.Empty;

            /// <summary>
            /// Coupon 버전.
            /// </summary>
            public string version = string.Empty;
            
            /// <summary>
            /// 여분필드.
            /// </summary>
            public string redundant = string.Empty;

            /// <summary>
            /// Lists the title first, then uuid, type, version and redundant, one "name: value"
            /// pair per line.
            /// </summary>
            public override string ToString()
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine("title: " + title);
                builder.AppendLine("uuid: " + uuid);
                builder.AppendLine("type: " + type);
                builder.AppendLine("version: " + version);
                builder.AppendLine("redundant: " + redundant);

                return builder.ToString();
            }
        }

        public class BackendCouponReturnObject : BackendReturnObject
        {
            /// <summary>
            /// Cached after the first successful call; it stays null while the response is a
            /// failure.
            /// </summary>
            private List<BackendCouponItem> couponItemList;

            public List<BackendCouponItem> GetReturnValueByCouponList()
            {
                try
                {
                    // A failed response returns the unset cache, which is null. A success returns
                    // the list already built, so the rows are read only once.
                    if (!IsSuccess() || couponItemList != null)
                    {
                        return couponItemList;
                    }

                    // Because the list is stored before any row is read, an exception during the
                    // loop still leaves the rows added so far, and that partial list is returned
                    // now and on later calls.
                    couponItemList = new List<BackendCouponItem>();

                    if (!IsSuccess())
                        return couponItemList;

                    IList jsonRows = GetUnmarshalledJsonRows();

                    foreach (JsonData row in jsonRows)
                    {
                        couponItemList.Add(GetCouponItem(row));
                    }
                }
                catch (Exception e)
                {
                    Logger.LogErrorMessage("GetReturnValueByCouponList : " + e.Message);
                }

                return couponItemList;
            }
            
            /// <summary>
            /// Reads all five keys through the indexer; a row missing any of them throws, which
            /// ends the loop through the catch in GetReturnValueByCouponList.
            /// </summary>
            private BackendCouponItem GetCouponItem(JsonData row)
            {
                BackendCouponItem item = new BackendCouponItem();

                item.title = row["title"].ToString();
                item.uuid = row["uuid"].ToString();
                item.type = row["type"].ToString();
                item.version = row["version"].ToString();
                item.redundant = row["redundant"].ToString();

                return item;
            }
        }
    }
}
