using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BackEnd.Util;

namespace BackEnd.Game.Payment
{
    public class BReceipt : Singleton<BReceipt>
    {
		public BReceipt()
        {
            

        }

		/// <summary>
		/// Shared path for Google and Apple receipts. Only those two types pass; any other type is
		/// answered locally with a 400 "Receipt Parse Error" result and nothing is sent. The
		/// subscription flag picks the endpoint and decides whether receiptType goes in the body.
		/// </summary>
		private Task<BackendReturnObject> ReceiptInternal(V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP.CkJd4leJkmew7KIs3Gx receiptType, string productId, string token, bool isSubscription, string details)
        {
            // Stays null if the receipt type is neither Google nor Apple, so the local error
            // result in that branch carries a null method value.
            E5WZVbGw1065IN2fcLI.x3SuCyGb44fvcM6ZLuJ httpMethod = null;

            BackendReturnObject returnObject = null;

            try
            {
                if (receiptType == V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP.CkJd4leJkmew7KIs3Gx.Google)
                {
                    httpMethod = BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.X4upmwdhBa;

                    // When only the raw receipt JSON is given, productId is empty. The JSON is
                    // split here into productId and token, and the token argument is overwritten,
                    // so the body then carries the extracted token rather than the raw JSON.
                    if (string.IsNullOrEmpty(productId))
                    {
                        //구글c은 토큰만으로 validate api를 호출할 수 있음. 하지만, 이때는 productId 까 null.
                        //서버에서 productId를 파싱하는데시간 소모하지 않도록, 클라이언트에서 json productId로 추출하여 넘김.
                        Singleton<V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP>.GetInstance.BxIecAKya5(token, out productId, out token);
                    }
                }
                else if (receiptType == V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP.CkJd4leJkmew7KIs3Gx.Apple)
                {
                    httpMethod = BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.B1hpLKIgIu;
                    
                    // An Apple receipt that fails this local check is never posted; the throw
                    // below turns it into the local 400 result.
                    if (!Singleton<V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP>.GetInstance.wC9eow0xKy(token))
                    {
                        throw new Exception("this is a fake receipt");
                    }
                }
                else
                {
                    // Any receipt type other than Google or Apple is treated as a bad receipt.
                    throw new Exception("this is a fake receipt");
                }
            }
            catch (Exception e)
            {
                // Parse or check failures become a 400 result with the exception message, so
                // callers always get a result object instead of an exception.
                returnObject = new BackendReturnObject();
                returnObject.EdX790ebH4("400");
                returnObject.BS67VZWwSv("Receipt Parse Error");
                returnObject.uQD7q75fZ0(e.Message);

                // The local result is handed back through the same singleton as real requests, so
                // sync and callback callers see it like a server reply. It is always tagged with
                // the one-time-purchase endpoint, even when isSubscription is true.
                return Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.Bi2thfyhbk(BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.bJSIioN4MM, httpMethod, returnObject);;
            }

            var parameter = new Param();
            
            // productId is left out of the body when still empty, for example when the JSON split
            // yielded nothing.
            if (!string.IsNullOrEmpty(productId))
            {
                parameter.Add("productId", productId);
            }

            parameter.Add("token", token);
            parameter.Add("details", details);

            // The subscription endpoint gets no receiptType field; the one-time endpoint needs it
            // to tell the stores apart.
            if (isSubscription)
            {
                return Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.POST(BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.VQnI9ZMx5V, httpMethod, parameter.GetValue());
            }
            else
            {
                // The lower-cased enum name is the store identifier sent, so renaming the enum
                // member changes the wire value.
                parameter.Add("receiptType", receiptType.ToString().ToLower());
                return Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.POST(BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.bJSIioN4MM, httpMethod, parameter.GetValue());
            }
        }

        /// <summary>
        /// (구글) 영수증 구매 및 '완료'처리에 대해서 검증작업을 수행합니다.
        /// </summary>
        /// <param name="json">구글 영수증 json <br/>
        /// - Utils.getReceiptJson 에서 획득할 수 있습니다.</param>
        /// <param name="receiptDescription">유저가 획득한 아이템에 대한 설명 <br/>
        /// - 뒤끝 콘솔 - 통계에 표시됨 <br/>
        /// - 고객제공 DATA</param>
        public BackendReturnObject IsValidateGooglePurchase(string json, string receiptDescription, bool isSubscription = false)
        {
            // Blocks on .Result until the request finishes; calling it on the Unity main thread
            // stalls the frame for the whole round trip.
            return ReceiptInternal(V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP.CkJd4leJkmew7KIs3Gx.Google, string.Empty, json, isSubscription, receiptDescription).Result;
        }

        /// <summary>
        /// (구글) 영수증 구매 및 '완료'처리에 대해서 검증작업을 수행합니다.
        /// </summary>
        /// <param name="productId">구글 영수증의 productId <br/>
        /// - 구글 영수증의 구글 영수증의 PurchaseData json 값 중 productId 값</param>
        /// <param name="token">구글 영수증의 purchase token <br/>
        /// - 구글 영수증의 구글 영수증의 PurchaseData json 값 중 purchase token 값</param>
        /// <param name="receiptDescription">유저가 획득한 아이템에 대한 설명 <br/>
        /// - 뒤끝 콘솔 - 통계에 표시됨 <br/>
        /// - 고객제공 DATA</param>
        public BackendReturnObject IsValidateGooglePurchase(string productId, string token, string receiptDescription, bool isSubscription = false)
        {
            return ReceiptInternal(V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP.CkJd4leJkmew7KIs3Gx.Google, productId, token, isSubscription, receiptDescription).Result;            
        }


        /// <summary>
        /// [비동기] (구글) 영수증 구매 및 '완료'처리에 대해서 검증작업을 수행합니다.
        /// </summary>
        /// <param name="json">구글c 영수증 json <br/>
        /// - Utils.getReceiptJson 에서 획득할 수 있습니다.</param>
        /// <param name="receiptDescription">유저가 획득한 아이템에 대한 설명 <br/>
        /// - 뒤끝 콘솔 - 통계에 표시됨 <br/>
        /// - 고객제공 DATA</param>
        public async void IsValidateGooglePurchase(string json, string receiptDescription, Backend.BackendCallback callback)
        {
            // This overload always sends isSubscription as false. ConfigureAwait(false) means the
            // callback helper may run off the main thread.
            BackendReturnObject backendReturnObject = await ReceiptInternal(V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP.CkJd4leJkmew7KIs3Gx.Google, string.Empty, json, false, receiptDescription).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, backendReturnObject);
        }

        /// <summary>
        /// [비동기] (구글) 영수증 구매 및 '완료'처리에 대해서 검증작업을 수행합니다.
        /// </summary>
        /// <param name="json">구글 영수증 json <br/>
        /// - Utils.getReceiptJson 에서 획득할 수 있습니다.</param>
        /// <param name="receiptDescription">유저가 획득한 아이템에 대한 설명 <br/>
        /// - 뒤끝 콘솔 - 통계에 표시됨 <br/>
        /// - 고객제공 DATA</param>
        public async void IsValidateGooglePurchase(string json, string receiptDescription, bool isSubscription, Backend.BackendCallback callback)
        {
            BackendReturnObject backendReturnObject = await ReceiptInternal(V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP.CkJd4leJkmew7KIs3Gx.Google, string.Empty, json, isSubscription, receiptDescription).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, backendReturnObject);
        }

        /// <summary>
        /// [비동기] (구글) 영수증 구매 및 '완료'처리에 대해서 검증작업을 수행합니다.
        /// </summary>
        /// <param name="productId">구글 영수증의 productId <br/>
        /// - 구글 영수증의 구글 영수증의 PurchaseData json 값 중 productId 값</param>
        /// <param name="token">구글 영수증의 purchase token <br/>
        /// - 구글 영수증의 구글 영수증의 PurchaseData json 값 중 purchase token 값</param>
        /// <param name="receiptDescription">유저가 획득한 아이템에 대한 설명 <br/>
        /// - 뒤끝 콘솔 - 통계에 표시됨 <br/>
        /// - 고객제공 DATA</param>
        public async void IsValidateGooglePurchase(string productId, string token, string receiptDescription, Backend.BackendCallback callback)
        {
            BackendReturnObject backendReturnObject = await ReceiptInternal(V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP.CkJd4leJkmew7KIs3Gx.Google, productId, token, false, receiptDescription).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, backendReturnObject);
        }

        /// <summary>
        /// [비동기] (구글) 영수증 구매 및 '완료'처리에 대해서 검증작업을 수행합니다.
        /// </summary>
        /// <param name="productId">구글 영수증의 productId <br/>
        /// - 구글 영수증의 구글 영수증의 PurchaseData json 값 중 productId 값</param>
        /// <param name="token">구글 영수증의 purchase token <br/>
        /// - 구글 영수증의 구글 영수증의 PurchaseData json 값 중 purchase token 값</param>
        /// <param name="receiptDescription">유저가 획득한 아이템에 대한 설명 <br/>
        /// - 뒤끝 콘솔 - 통계에 표시됨 <br/>
        /// - 고객제공 DATA</param>
        public async void IsValidateGooglePurchase(string productId, string token, string receiptDescription, bool isSubscription, Backend.BackendCallback callback)
        {
            BackendReturnObject backendReturnObject = await ReceiptInternal(V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP.CkJd4leJkmew7KIs3Gx.Google, productId, token, isSubscription, receiptDescription).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, backendReturnObject);
        }

        /// <summary>
        /// (애플) 영수증 구매 및 '완료'처리에 대해서 검증작업을 수행합니다.
        /// </summary>
        /// <param name="json">
        /// 애플 영수증의 json <br/>
        /// - Utils.getReceiptJson 에서 획득할 수 있습니다.</param>
        /// <param name="receiptDescription">유저가 획득한 아이템에 대한 설명 <br/>
        /// - 뒤끝 콘솔 - 통계에 표시됨 <br/>
        /// - 고객제공 DATA</param>
        public BackendReturnObject IsValidateApplePurchase(string json, string receiptDescription)
        {
            // Apple receipts are always sent as one-time purchases here; no subscription flag is
            // passed.
            return ReceiptInternal(V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP.CkJd4leJkmew7KIs3Gx.Apple, string.Empty, json, false, receiptDescription).Result;
        }

        /// <summary>
        /// [비동기] (애플) 영수증 구매 및 '완료'처리에 대해서 검증작업을 수행합니다.
        /// </summary>
        /// <param name="json">애플 영수증의 json <br/>
        /// - Utils.getReceiptJson 에서 획득할 수 있습니다.</param>
        /// <param name="receiptDescription">유저가 획득한 아이템에 대한 설명 <br/>
        /// - 뒤끝 콘솔 - 통계에 표시됨 <br/>
        /// - 고객제공 DATA</param>
        public async void IsValidateApplePurchase(string json, string receiptDescription, Backend.BackendCallback callback)
        {
            BackendReturnObject backendReturnObject = await ReceiptInternal(V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP.CkJd4leJkmew7KIs3Gx.Apple, string.Empty, json, false, receiptDescription).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, backendReturnObject);
        }
        
        /// <summary>
        /// (원스토어) 영수증 구매 및 '완료'처리에 대해서 검증작업을 수행합니다. <br/>
        /// - 원스토어 영수증의 product, signature, tid parameter를 productId와 token으로 대체하여 사용하십니다. <br/>
        /// - product &rarr; productId <br/>
        /// - signature + tid &rarr; token <br/>
        /// </summary>
        /// <param name="productId">원스토어 영수증의 product <br/>
        /// - 뒤끝 콘솔의 인앱 상품이 아닌 원스토어 상품의 product 입니다.</param>
        /// <param name="purchaseToken">원스토어 영수증의 signature, tid <br/>
        /// - signature + tid로 purchase token 값으로 사용합니다.</param>
        /// <param name="receiptDescription">유저가 획득한 아이템에 대한 설명 <br/>
        /// - 뒤끝 콘솔 - 통계에 표시됨 <br/>
        /// - 고객제공 DATA</param>
        public BackendReturnObject IsValidateOneStorePurchase(string productId, string purchaseToken, string receiptDescription)
        {
            return OnestoreInternal(productId, purchaseToken, receiptDescription).Result;
        }

        /// <summary>
        /// [비동기] (원스토어) 영수증 구매 및 '완료'처리에 대해서 검증작업을 수행합니다. <br/>
        /// - 원스토어 영수증의 product, signature, tid parameter를 productId와 token으로 대체하여 사용하십니다. <br/>
        /// - product &rarr; productId <br/>
        /// - signature + tid &rarr; token <br/>
        /// </summary>
        /// <param name="productId">원스토어 영수증의 product <br/>
        /// - 뒤끝 콘솔의 인앱 상품이 아닌 원스토어 상품의 product 입니다.</param>
        /// <param name="purchaseToken">원스토어 영수증의 signature, tid <br/>
        /// - signature + tid로 purchase token 값으로 사용합니다.</param>
        /// <param name="receiptDescription">유저가 획득한 아이템에 대한 설명 <br/>
        /// - 뒤끝 콘솔 - 통계에 표시됨 <br/>
        /// - 고객제공 DATA</param>
        public async void IsValidateOneStorePurchase(string productId, string purchaseToken, string receiptDescription, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await OnestoreInternal(productId, purchaseToken, receiptDescription).ConfigureAwait(false);
            Backend.kYI2Sxfmi(callback, bro);
        }

        /// <summary>
        /// OneStore skips the local receipt check and always posts to the one-time endpoint with
        /// receiptType set. productId and token are sent as given, even when empty.
        /// </summary>
        private async Task<BackendReturnObject> OnestoreInternal(string productId, string token, string details)
        {
            var parameter = new Param();

            parameter.Add("productId", productId);
            parameter.Add("token", token);
            parameter.Add("details", details);
            parameter.Add("receiptType", V5fOlvexyhgYTR6j5Ul.EOLxI1eP2LHff5VXiYP.CkJd4leJkmew7KIs3Gx.OneStore.ToString().ToLower());

            return await Singleton<phxL46t4xiCepoa5Gmo.X0XBf4tXdrtZ1AHsHHJ>.GetInstance.POST(BPuxAIdpLiE8hptMt5l.mLQoiCdvgcMGH6pFeV6.bJSIioN4MM, BhjFLWGFk5Rb4E5MIAp.dixyZlG8niAOqk07vdk.YSIpKJEGxS, parameter.GetValue());
        }
	}
}
