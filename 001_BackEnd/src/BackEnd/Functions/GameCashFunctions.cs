/*
 * Wraps the backend's game-cash (TBC) endpoints: it reads the player's balance, lists products,
 * buys a product by uuid and charges cash from Google, Apple or OneStore receipts. Like
 * FriendFunctions, private packers build SignedRequests with Param bodies and turn exceptions into
 * error requests with status 400. Public overloads send those requests with SendRequest or
 * SendRequestAsync. The receipt-based charge overloads parse or check the receipt before packing.
 * A failure there is caught in the method itself and becomes a BackendReturnObject with status
 * 400, which is either returned or passed to the callback, and no request is sent.
 */
using System;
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
    public class GameCashFunctions : Singleton<GameCashFunctions>
    {
        /// <summary>
        /// Exposes the balance from the response's amountTBC field as a string.
        /// </summary>
        public class BackendMyGameCashReturnObject : BackendReturnObject
        {
            /// <summary>
            /// Starts empty and is overwritten on each successful call to GetMyCashByString.
            /// </summary>
            private string gameCashString;
            public BackendMyGameCashReturnObject()
            {
                gameCashString = string.Empty;
            }

            /// <summary>
            /// Returns null for a failed response. Otherwise it reads amountTBC from GetJson()
            /// again on every call. No try/catch surrounds the lookup, so an exception from it
            /// reaches the caller.
            /// </summary>
            public string GetMyCashByString()
            {
                if (!IsSuccess())
                {
                    return null;
                }

                gameCashString = GetJson()["amountTBC"].ToString();
                return gameCashString;
            }
        }

        /// <summary>
        /// One product row, with each field the string form of the matching JSON value.
        /// </summary>
        public class BackendProductItem
        {
            public string TBC;
            public string inDate;
            public string uuid;
            public string name;
            public string explain;

            public override string ToString()
            {
                var sb = new StringBuilder();

                sb.AppendLine("TBC: " + TBC);
                sb.AppendLine("inDate: " + inDate);
                sb.AppendLine("uuid: " + uuid);
                sb.AppendLine("name: " + name);
                sb.AppendLine("explain: " + explain);

                return sb.ToString();
            }
        }

        /// <summary>
        /// Caches its parsed list the same way as the friend-request result: null until the first
        /// successful parse, then reused.
        /// </summary>
        public class BackendProductReturnObject : BackendReturnObject
        {
            private List<BackendProductItem> productItemList;

            public BackendProductReturnObject()
            {
                productItemList = null;
            }

            /// <summary>
            /// Returns null for a failed response and the cached list after the first parse. The
            /// rows are not checked for null, so absent rows make the Count access throw; that is
            /// caught, leaving an empty cached list. All five keys are read without a check, so a
            /// missing one stops parsing with a partial list cached.
            /// </summary>
            public List<BackendProductItem> GetReturnValueByProductItemList()
            {
                try
                {
                    if (!IsSuccess() || productItemList != null)
                    {
                        return productItemList;
                    }

                    // Created before parsing so the cache is non-null even if the loop throws.
                    productItemList = new List<BackendProductItem>();
                    JsonData jsonRows = GetUnmarshalledJsonRows();


                    for (int i = 0; i < jsonRows.Count; i++)
                    {
                        BackendProductItem eachRow = new BackendProductItem();

                        eachRow.TBC = jsonRows[i]["TBC"].ToString();
                        eachRow.inDate = jsonRows[i]["inDate"].ToString();
                        eachRow.uuid = jsonRows[i]["uuid"].ToString();
                        eachRow.name = jsonRows[i]["name"].ToString();
                        eachRow.explain = jsonRows[i]["explain"].ToString();

                        productItemList.Add(eachRow);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogMessage("GetReturnValueByProductItemList : " + e.Message);
                }

                return productItemList;
            }
        }

        /// <summary>
        /// 게임 아이템을 구매합니다.
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public BackendReturnObject BuyProduct(string uuid, string details)
        {
            // The uuid check lives in buyProductPacker, so an empty uuid comes back as a 400 error
            // result rather than an exception.
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(buyProductPacker(uuid, details));
        }
        
        
        /// <summary>
        /// 게임 아이템을 구매합니다.
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="details"></param>
        /// <param name="callback"></param>
        public void BuyProduct(string uuid, string details, Backend.BackendCallback<BackendReturnObject> callback)
        {
            // Same packer as the synchronous form; packing errors reach the callback as the result
            // of sending the error request.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(buyProductPacker(uuid, details), callback);
        }

        /// <summary>
        /// Without details, an empty string is sent as the details value.
        /// </summary>
        public void BuyProduct(string uuid, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(buyProductPacker(uuid, ""), callback);
        }


        public BackendReturnObject BuyProduct(string uuid)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(buyProductPacker(uuid, ""));
        }

        /// <summary>
        /// 게임 머니 충전 및 인앱 결제 구글 유저의 결제 요청
        /// </summary>
        /// <param name="receiptJson">
        /// 유저의 구매 요청에 따라 인앱 결제 api에서 얻은 값입니다.
        /// {
        ///   "ProductID":"gamemoney_"
        ///   "PurchaseToken":"<purchase token>",
        ///   "PurchaseTime":1505036346386,
        ///   "PurchaseState":0    
        ///  }
        /// 
        /// </param>
        /// <param name="receiptDescription"></param>
        /// <returns></returns>
        [System.Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public BackendReturnObject ChargeGameCashByGoogle(string receiptJson, string receiptDescription)
        {
            // Receipt.FromJson splits the Google receipt JSON into productId and purchaseToken. An
            // exception from parsing or sending lands in the catch.
            try
            {
                string productId, purchaseToken;

                Backend.NewFunctions.Receipt.FromJson(receiptJson, out productId, out purchaseToken);
                return Backend.GetRequestSender().SendRequest<BackendReturnObject>(
                    chargeGameCashPacker(ReceiptType.Google, productId, purchaseToken, receiptDescription));
            }
            catch (Exception e)
            {
                // Built directly rather than through RequestFactory, because no request exists yet
                // when parsing fails.
                return new BackendReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "BadRequestException",
                    Message = e.Message
                };
            }
        }

        [System.Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public void ChargeGameCashByGoogle(string receiptJson, string receiptDescription,
            Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            // Any exception, whether from parsing or from starting the send, makes this method
            // call the callback itself before returning.
            try
            {
                string productId, purchaseToken;

                Backend.NewFunctions.Receipt.FromJson(receiptJson, out productId, out purchaseToken);
                Backend.GetRequestSender().SendRequestAsync(chargeGameCashPacker(ReceiptType.Google, productId, purchaseToken, receiptDescription), backendCallback);
            }
            catch (Exception e)
            {
                // The callback receives the same 400 shape that the synchronous overload returns.
                backendCallback(new BackendReturnObject()
                {
                    StatusCode = 400,
                    ErrorCode = "BadRequestException",
                    Message = e.Message
                });
            }
        }
        
        /// <summary>
        /// Takes an already split productId and token, so it skips parsing and has no local
        /// try/catch.
        /// </summary>
        [System.Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public BackendReturnObject ChargeGameCashByGoogle(string productId, string receiptToken, string receiptDescription)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(
                chargeGameCashPacker(ReceiptType.Google, productId, receiptToken, receiptDescription));
        }

        [System.Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public void ChargeGameCashByGoogle(string productId, string receiptToken, string receiptDescription,
            Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync(
                chargeGameCashPacker(ReceiptType.Google, productId, receiptToken, receiptDescription), backendCallback);
        }

        /// <summary>
        ///  게임 머니 충전 및 인앱 결제 애플 유저의 결제 요청 (구매 영수증만으로 진행하는 방식)
        /// </summary>
        /// <param name="receiptToken">
        /// 유저의 구매 요청에 따라 인앱 결제 api에서 얻은 영수증 값 입니다.
        /// </param>
        /// <param name="receiptDescription">아이템 정보</param>
        /// <param name="backendCallback">결제 영수증 서버 저장 시 성공/실패 여부</param>
        [System.Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public void ChargeGameCashByApple(string receiptToken, string receiptDescription,
            Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            // The Apple overloads without a productId pass string.Empty for it.
            ChargeGameCashByApple(string.Empty, receiptToken, receiptDescription, backendCallback);
        }

        [System.Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public BackendReturnObject ChargeGameCashByApple(string receiptToken, string receiptDescription)
        {
            return ChargeGameCashByApple(string.Empty, receiptToken, receiptDescription);
        }

        [System.Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public BackendReturnObject ChargeGameCashByApple(string productId, string receiptToken, string receiptDescription)
        {
            try
            {
                // The receipt must pass IsGenuineReceipt before anything is packed. Otherwise
                // "this is a fake receipt" is thrown and turned into a 400 result.
                if (!Backend.NewFunctions.Receipt.IsGenuineReceipt(receiptToken))
                {
                    throw new Exception("this is a fake receipt");
                }
                
                return Backend.GetRequestSender().SendRequest<BackendReturnObject>(
                    chargeGameCashPacker(ReceiptType.Apple, productId, receiptToken, receiptDescription));
            }
            catch (Exception e)
            {
                return new BackendReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "BadRequestException",
                    Message = e.Message
                };
            }
        }

        [System.Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public void ChargeGameCashByApple(string productId, string receiptToken, string receiptDescription, 
            Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            try
            {
                // Same check as the synchronous form; on failure the callback is called from the
                // catch below.
                if (!Backend.NewFunctions.Receipt.IsGenuineReceipt(receiptToken))
                {
                    throw new Exception("this is a fake receipt");
                }
                Backend.GetRequestSender().SendRequestAsync(
                    chargeGameCashPacker(ReceiptType.Apple, productId, receiptToken, receiptDescription), backendCallback);
            }
            catch (Exception e)
            {
                backendCallback(new BackendReturnObject()
                {
                    StatusCode = 400,
                    ErrorCode = "BadRequestException",
                    Message = e.Message
                });
            }
        }

        /// <summary>
        /// The only charge path that sets isGlobal. There is no receipt parsing or check here, so
        /// only the packer's own error handling applies.
        /// </summary>
        [System.Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public BackendReturnObject ChargeGameCashByOneStore(bool isGlobal, string productId, string purchaseToken, string receiptDescription)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(
                chargeGameCashPacker(ReceiptType.OneStore, productId, purchaseToken, receiptDescription, isGlobal));
        }
        
        [System.Obsolete("TBC (Game Cash Management) will be deprecated. Available up to SDK version 5.18.7.")]
        public void ChargeGameCashByOneStore(bool isGlobal, string productId, string purchaseToken, string receiptDescription, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(
                chargeGameCashPacker(ReceiptType.OneStore, productId, purchaseToken, receiptDescription, isGlobal), backendCallback);
        }
        
        /// <summary>
        /// Requires a non-empty uuid and sends a body with type "use", uuid and details. The
        /// details value is passed as given.
        /// </summary>
        private SignedRequest buyProductPacker(string uuid, string details)
        {
            ApiRequest type = EndpointRegistry.BuyTbc;
            try
            {
                if (string.IsNullOrEmpty(uuid))
                {
                    throw new Exception("uuid is null or empty");
                }
                
                Param param = new Param();
                param.Add("type", "use");
                param.Add("uuid", uuid);
                param.Add("details", details);


                return RequestFactory.CreateAuthorizedBodyRequest(type, param.GetValue());

            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(type, 400, "BadRequestException" ,e.Message);
                
            }
        }

        /// <summary>
        /// Sends a body with type "save" and the platform as the lower-cased enum name. For
        /// example, ReceiptType.Google becomes "google" and ReceiptType.OneStore becomes
        /// "onestore". isGlobal defaults to false, so the Google and Apple paths always send false.
        /// No argument is checked here.
        /// </summary>
        private SignedRequest chargeGameCashPacker(ReceiptType receiptType, string productId, string token, string details,
            bool isGlobal = false)
        {
            ApiRequest type = EndpointRegistry.ChargeTbc;

            try
            {
                Param param = new Param();
                param.Add("type", "save");
                param.Add("platform", receiptType.ToString().ToLower());
                param.Add("productId", productId);
                param.Add("token", token);
                param.Add("details", details);
                param.Add("isGlobal", isGlobal);

                return RequestFactory.CreateAuthorizedBodyRequest(type, param.GetValue());
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(type, 400, "BadRequestException" ,e.Message);
            }
        }

        public BackendMyGameCashReturnObject GetMyGameCash()
        {
            // Uses no packer and no try/catch; the request carries a null argument array.
            return Backend.GetRequestSender().SendRequest<BackendMyGameCashReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetTbc, null));
        }
        public void GetMyGameCash(Backend.BackendCallback<BackendMyGameCashReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendMyGameCashReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetTbc, null), callback);
        }

        /// <summary>
        /// Built the same way as the balance request, against the product-list endpoint.
        /// </summary>
        public BackendProductReturnObject GetProductList()
        {
            return Backend.GetRequestSender().SendRequest<BackendProductReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetProductList, null));
        }
        
        public void GetProductList(Backend.BackendCallback<BackendProductReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendProductReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetProductList, null), callback);
        }
    }
}
