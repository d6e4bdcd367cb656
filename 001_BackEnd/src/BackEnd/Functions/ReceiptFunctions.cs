/*
 * Builds requests that ask the backend to validate store purchase receipts for Apple, Google
 * one-time purchases, Google subscriptions, OneStore, and a generic ReceiptParam path, then sends
 * them through the shared request sender either synchronously or with a callback. The public
 * overloads funnel into private Create...Request builders. Each builder assembles a Param body of
 * string keys, picks an endpoint, and turns any exception into an error request with status 400
 * and "BadRequestException", so callers get a BackendReturnObject instead of an exception. Receipt
 * JSON is parsed with LitJson, and a receipt whose Store value equals the fake marker is rejected.
 * The generic path uses the authorized request factory, or, when a gamer id is supplied, builds a
 * request carrying app config credentials for that gamer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using BackEnd.Utils;
using System.Linq;
using static BackEnd.Backend;
using Newtonsoft.Json;
using Api;
using ApiRequests;
using BackendRequests;
using RequestBuilders;

namespace BackEnd.Functions
{
    public class ReceiptFunctions : Singleton<ReceiptFunctions>
    {
		/// <summary>
		/// Compared with the receipt's Store value using string.Equals, so the match is exact and
		/// case-sensitive; a matching receipt is treated as not genuine.
		/// </summary>
		private readonly string FakeStoreName = "fake";

        /// <summary>
        /// Discards the parsed JSON and keeps only the verdict: false for unparsable input or a
        /// fake Store, true otherwise.
        /// </summary>
        internal bool IsGenuineReceipt(string recpt) => ConvertJsonCheckFake(recpt, out JsonData json);

        /// <summary>
        /// Returns false with json set to null when parsing fails, and false with json set when
        /// Store matches the fake marker. It returns true in every other case, including receipts
        /// that have no Store key at all.
        /// </summary>
        bool ConvertJsonCheckFake(string recpt, out JsonData json)
        {
            try
            {
                // Every single quote is turned into a double quote before parsing, so receipts
                // whose keys and strings are written with single quotes still parse as JSON.
                json = JsonMapper.ToObject(recpt.Replace("'", "\""));
            }
            catch
            {
                // Any parse failure lands here, including a null receipt, because the Replace call
                // on null throws inside the try.
                json = null;
                return false;
            }
            // The fake check only applies when Store is present; a receipt without Store passes
            // this method.
            if (json.ContainsKey("Store"))
            {
                if (FakeStoreName.Equals(json["Store"].ToString()))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a SignedRequest directly rather than through RequestFactory. It attaches the
        /// client app id, SDK version, signature key, target gamer id and device id as parameters,
        /// and serializes the body with Newtonsoft into the payload. Failures do not throw; they
        /// are recorded in LastResult as a 400 BadRequestException and the request is still
        /// returned.
        /// </summary>
        SignedRequest CreateOpenApiRequest(ApiRequest webApi, string gamerId, bool isSubscription, SortedList body, object[] pathParams = null)
        {
            SignedRequest request = new SignedRequest(webApi, pathParams);

            try
            {
                request.SetParameter("client_app_id", Backend.AppConfig.Config.clientAppID);
                request.SetParameter("sdk_version", Backend.AppConfig.SdkVersion);
                request.SetParameter("client_signature_key", Backend.AppConfig.Config.signatureKey);
                request.SetParameter("gamer_id", gamerId);
                request.SetParameter("device_unique_id", Backend.AppConfig.DeviceId);

                // Non-subscription requests omit product_type entirely rather than sending a
                // different value.
                if (isSubscription)
                    request.SetParameter("product_type", "subscription");

                // The SortedList body becomes the JSON payload, and the Content-Type parameter
                // marks it as JSON.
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

        /// <summary>
        /// 검증해야할 영수증 전체를 넣어주세요.
        /// </summary>
        public void FromJson(string json, out string productId, out string purchaseToken)
        {
            // Walks a full Google receipt in three levels: outer object, then Payload, then json,
            // then the productId and purchaseToken fields. Example:
            // {"Store":"GooglePlay","Payload":"{\"json\":\"{\\\"productId\\\":\\\"gem_10\\\",\\\"purchaseToken\\\":\\\"abc\\\"}\"}"}
            // yields productId "gem_10" and purchaseToken "abc". A fake or unparsable receipt, or
            // any missing key, throws with a message naming what was missing.
            JsonData purchesJsonData = null;
            if (!ConvertJsonCheckFake(json, out purchesJsonData)) { throw new Exception("this is fake receipt"); }
            if (!purchesJsonData.Keys.Contains("Payload")) { throw new Exception("receipt not contain Payload Data"); }

            JsonData payloadJsonData = null;

            // Payload may arrive either as a nested object or as a string that itself holds JSON.
            // The string form is parsed a second time, without the quote replacement done on the
            // outer receipt.
            if (purchesJsonData["Payload"].IsObject)
                payloadJsonData = purchesJsonData["Payload"];
            else
                payloadJsonData = JsonMapper.ToObject(purchesJsonData["Payload"].ToString());

            if (!payloadJsonData.Keys.Contains("json")) { throw new Exception("receipt not contain Purchase Data"); }

            JsonData jsonData = null;

            // The same object-or-string handling is repeated for the inner json field.
            if (payloadJsonData["json"].IsObject)
                jsonData = payloadJsonData["json"];
            else
                jsonData = JsonMapper.ToObject(payloadJsonData["json"].ToString());

            if (!jsonData.Keys.Contains("productId")) { throw new Exception("receipt not contain productId Data"); }
            if (!jsonData.Keys.Contains("purchaseToken")) { throw new Exception("receipt not contain purchaseToken Data"); }

            // ToString on the JsonData values returns their text, so a numeric value would also
            // come back as a string.
            productId = jsonData["productId"].ToString();
            purchaseToken = jsonData["purchaseToken"].ToString();
        }

        #region ValidateAppStoreReceipt

        /// <summary>
        /// Apple builder. The token must pass the genuineness check first; otherwise the thrown
        /// exception becomes a 400 error request. The body always carries token, details and
        /// receiptType "apple", even when details is an empty string.
        /// </summary>
        SignedRequest CreateAppStoreReceiptRequest(string token, string receiptDescription, decimal iapPrice, string iapCurrency)
        {
			ApiRequest webApi		= EndpointRegistry.ValidateApplePurchase;

            try
            {
                if (IsGenuineReceipt(token) == false) { throw new Exception("this is a fake receipt"); }

                Param body = new Param();
                body.Add("token", token);
                body.Add("details", receiptDescription);

                body.Add("receiptType", "apple");

            // A price of zero means no price: both iapPrice and iapCurrency are then left out.
            // With 1.99m and a currency code, the price is sent as its decimal text along with
            // that code.
            if (iapPrice != 0)
            {
                body.Add("iapPrice", iapPrice.ToString());
                body.Add("iapCurrency", iapCurrency);
            }

            // Passes null path parameters, so the endpoint is used without path substitutions.
            return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(webApi, body.GetValue(), null);
            }
			catch (Exception e)
			{
				// Exceptions from the genuineness check or from body building end up here, so the
				// public overloads return a failed result instead of throwing.
				return RequestFactory.CreateErrorRequest(webApi, 400, "BadRequestException", e.Message);
			}
		}

        public BackendReturnObject ValidateAppStoreReceipt(
            string token,
            string receiptDescription)
        {
            // Overloads without a price pass 0 and an empty currency, which the builder treats as
            // no price.
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateAppStoreReceiptRequest(token, receiptDescription, 0, String.Empty),true);
        }

        public void ValidateAppStoreReceipt(string token, string receiptDescription, BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateAppStoreReceiptRequest(token, receiptDescription, 0, String.Empty), callback,true);
        }

        public BackendReturnObject ValidateAppStoreReceipt(string token, string receiptDescription, decimal iapPrice, string iapCurrency)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateAppStoreReceiptRequest(token, receiptDescription, iapPrice, iapCurrency), true);
        }

        public void ValidateAppStoreReceipt(string token, string receiptDescription, decimal iapPrice, string iapCurrency, BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateAppStoreReceiptRequest(token, receiptDescription, iapPrice, iapCurrency), callback,true);
        }

        /// <summary>
        /// Overloads without a description send details as an empty string; the key is still
        /// present in the body.
        /// </summary>
        public BackendReturnObject ValidateAppStoreReceipt(string token)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateAppStoreReceiptRequest(token, string.Empty, 0, string.Empty), true);
        }

        public void ValidateAppStoreReceipt(string token, BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateAppStoreReceiptRequest(token, string.Empty, 0, string.Empty), callback,true);
        }

        public BackendReturnObject ValidateAppStoreReceipt(string token, decimal iapPrice, string iapCurrency)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateAppStoreReceiptRequest(token, string.Empty, iapPrice, iapCurrency), true);
        }

        public void ValidateAppStoreReceipt(string token, decimal iapPrice, string iapCurrency, BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateAppStoreReceiptRequest(token, string.Empty, iapPrice, iapCurrency), callback,true);
        }

        #endregion

        #region ValidateGooglePlayStoreReceipt


        /// <summary>
        /// Google one-time builder. Unlike the Apple builder, it runs no genuineness check.
        /// productId is added only when it is non-empty, and token is sent exactly as given.
        /// </summary>
        SignedRequest CreateGooglePlayStoreReceiptRequest(string productId, string token, string receiptDescription, decimal iapPrice, string iapCurrency)
        {
            ApiRequest webApi       = EndpointRegistry.ValidateGooglePurchase;

            try
            {
                Param body = new Param();
                if (!String.IsNullOrEmpty(productId))
                    body.Add("productId", productId);
                body.Add("token", token);
                body.Add("details", receiptDescription);
                body.Add("receiptType", "google");

            if (iapPrice != 0)
            {
                body.Add("iapPrice", iapPrice.ToString());
                body.Add("iapCurrency", iapCurrency);
            }

            return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(webApi, body.GetValue(), null);
            }
			catch (Exception e)
			{
				return RequestFactory.CreateErrorRequest(webApi, 400, "BadRequestException", e.Message);
			}
		}

        /// <summary>
        /// tokenJson is forwarded as the token unchanged; no receipt parsing happens on this path.
        /// </summary>
        public BackendReturnObject ValidateGooglePlayStoreReceipt(string productId, string tokenJson, string receiptDescription)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateGooglePlayStoreReceiptRequest(productId, tokenJson, receiptDescription, 0, String.Empty),true);
        }

        public void ValidateGooglePlayStoreReceipt(string productId, string tokenJson, string receiptDescription, BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateGooglePlayStoreReceiptRequest(productId, tokenJson, receiptDescription, 0, String.Empty), callback,true);
        }


        public BackendReturnObject ValidateGooglePlayStoreReceipt(string productId, string tokenJson, string receiptDescription, decimal iapPrice, string iapCurrency)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateGooglePlayStoreReceiptRequest(productId, tokenJson, receiptDescription, iapPrice, iapCurrency),true);
        }

        public void ValidateGooglePlayStoreReceipt(string productId, string tokenJson, string receiptDescription, decimal iapPrice, string iapCurrency, BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateGooglePlayStoreReceiptRequest(productId, tokenJson, receiptDescription, iapPrice, iapCurrency), callback,true);
        }


        //오버로딩 제외
        #region private
        SignedRequest CreateGooglePlayStoreReceiptRequestFromJson(string json, string receiptDescription, decimal iapPrice, string iapCurrency)
        {
            // Parses a full receipt into productId and token first, then delegates to the regular
            // Google builder with them. A fake receipt or a missing field is reported as a 400
            // error request built for the same Google endpoint.
            ApiRequest webApi       = EndpointRegistry.ValidateGooglePurchase;

            string productId = null;
            string token = null;

			try
			{
				// FromJson also applies the fake Store check, so this path rejects receipts that
				// the direct productId/token overloads would send.
				FromJson(json, out productId, out token);

				return CreateGooglePlayStoreReceiptRequest(productId, token, receiptDescription, iapPrice, iapCurrency);
			}
			catch (Exception e)
			{
				return RequestFactory.CreateErrorRequest(webApi, 400, "BadRequestException", e.Message);
			}
		}
        #endregion

        /// <summary>
        /// The two-string overloads treat the first argument as the whole receipt JSON rather than
        /// a product id.
        /// </summary>
        public BackendReturnObject ValidateGooglePlayStoreReceipt(string json, string receiptDescription)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateGooglePlayStoreReceiptRequestFromJson(json, receiptDescription, 0, String.Empty),true);
        }

        public void ValidateGooglePlayStoreReceipt(string json, string receiptDescription, BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateGooglePlayStoreReceiptRequestFromJson(json, receiptDescription, 0, String.Empty), callback,true);
        }

        public BackendReturnObject ValidateGooglePlayStoreReceipt(string json, string receiptDescription, decimal iapPrice, string iapCurrency)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateGooglePlayStoreReceiptRequestFromJson(json, receiptDescription, iapPrice, iapCurrency),true);
        }

        public void ValidateGooglePlayStoreReceipt(string json, string receiptDescription, decimal iapPrice, string iapCurrency, BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateGooglePlayStoreReceiptRequestFromJson(json, receiptDescription, iapPrice, iapCurrency), callback,true);
        }

        #endregion

        #region ValidateGoogleSubscriptionReceipt

        SignedRequest CreateGoogleSubscriptionReceiptRequest(string productId, string token, string receiptDescription, decimal iapPrice, string iapCurrency)
        {
			// Google subscription builder, sharing the body shape of the one-time builder but
			// using the subscription endpoint.
			ApiRequest webApi		= EndpointRegistry.ValidateGoogleSubscriptionReceipt;

            try
			{
                // An empty or null productId switches to receipt mode: token is parsed as a full
                // receipt, and both productId and token are overwritten with the extracted values.
                // A plain purchase token passed here with no productId will therefore fail to
                // parse and return a 400 error request.
                if (String.IsNullOrEmpty(productId))
                    FromJson(token, out productId, out token);

                Param body = new Param();
                if (!String.IsNullOrEmpty(productId))
                    body.Add("productId", productId);
                body.Add("token", token);
                body.Add("details", receiptDescription);
                body.Add("receiptType", "google");

                // Same zero-price rule as the other builders: 0 omits both price fields.
                if (iapPrice != 0)
                {
                    body.Add("iapPrice", iapPrice.ToString());
                    body.Add("iapCurrency", iapCurrency);
                }

				return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(webApi, body.GetValue(), null);
			}
			catch (Exception e)
			{
				return RequestFactory.CreateErrorRequest(webApi, 400, "BadRequestException", e.Message);
			}
		}

        public BackendReturnObject ValidateGoogleSubscriptionReceipt(string productId, string tokenJson, string receiptDescription)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateGoogleSubscriptionReceiptRequest(productId, tokenJson, receiptDescription, 0, String.Empty),true);
        }

        public void ValidateGoogleSubscriptionReceipt(string productId, string tokenJson, string receiptDescription, BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateGoogleSubscriptionReceiptRequest(productId, tokenJson, receiptDescription, 0, String.Empty), callback,true);
        }

        public BackendReturnObject ValidateGoogleSubscriptionReceipt(string productId, string tokenJson, string receiptDescription, decimal iapPrice, string iapCurrency)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateGoogleSubscriptionReceiptRequest(productId, tokenJson, receiptDescription, iapPrice, iapCurrency),true);
        }

        public void ValidateGoogleSubscriptionReceipt(string productId, string tokenJson, string receiptDescription, decimal iapPrice, string iapCurrency, BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateGoogleSubscriptionReceiptRequest(productId, tokenJson, receiptDescription, iapPrice, iapCurrency), callback,true);
        }

		/// <summary>
		/// Passes String.Empty as productId, so the builder always parses the json argument as a
		/// full receipt.
		/// </summary>
		public BackendReturnObject ValidateGoogleSubscriptionReceipt(string json, string receiptDescription)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateGoogleSubscriptionReceiptRequest(String.Empty, json, receiptDescription, 0, String.Empty),true);
        }

        public void ValidateGoogleSubscriptionReceipt(string json, string receiptDescription, BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateGoogleSubscriptionReceiptRequest(String.Empty, json, receiptDescription, 0, String.Empty), callback,true);
        }

        public BackendReturnObject ValidateGoogleSubscriptionReceipt(string json, string receiptDescription, decimal iapPrice, string iapCurrency)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateGoogleSubscriptionReceiptRequest(String.Empty, json, receiptDescription, iapPrice, iapCurrency),true);
        }

        public void ValidateGoogleSubscriptionReceipt(string json, string receiptDescription, decimal iapPrice, string iapCurrency, BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateGoogleSubscriptionReceiptRequest(String.Empty, json, receiptDescription, iapPrice, iapCurrency), callback,true);
        }
        #endregion

        #region ValidateOneStoreReceipt
        #region private
        /// <summary>
        /// OneStore builder. Unlike the other store builders, it takes the price as a string and
        /// requires both productId and purchaseToken. isGlobal is sent as a boolean in the body.
        /// </summary>
        SignedRequest CreateOneStoreReceiptRequest(bool isGlobal, string productId, string purchaseToken, string detail, string iapPrice, string iapCurrency)
        {
            ApiRequest webApi = EndpointRegistry.ValidateOneStorePurchase;

			try
            {
				// A missing id or token becomes a 400 error request carrying this message; no
				// network call is built.
				if (string.IsNullOrEmpty(productId))
					throw new Exception("productId is null or empty");

				if (string.IsNullOrEmpty(purchaseToken))
					throw new Exception("purchaseToken is null or empty");

				Param body = new Param();
                body.Add("productId", productId);
                body.Add("isGlobal", isGlobal);
                body.Add("token", purchaseToken);
                body.Add("details", detail);
	            body.Add("receiptType", "onestore");

                // An empty or null price string omits both price fields; any non-empty text is
                // sent as is, without numeric checking.
                if (!String.IsNullOrEmpty(iapPrice))
                {
					body.Add("iapPrice", iapPrice);
                    body.Add("iapCurrency", iapCurrency);
                }

                return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(webApi, body.GetValue(), null);
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(webApi, 400, "BadRequestException", e.Message);
            }
        }
        #endregion

        public BackendReturnObject ValidateOneStoreReceipt(bool isGlobal, string productId, string purchaseToken, string detail, string iapPrice, string iapCurrency)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateOneStoreReceiptRequest(isGlobal, productId, purchaseToken, detail, iapPrice, iapCurrency), true);
        }

        /// <summary>
        /// Convenience overload that passes empty price and currency strings, so the body carries
        /// no price fields.
        /// </summary>
        public BackendReturnObject ValidateOneStoreReceipt(bool isGlobal, string productId, string purchaseToken, string detail)
        {
            return ValidateOneStoreReceipt(isGlobal, productId, purchaseToken, detail, string.Empty, string.Empty);
        }

        /// <summary>
        /// tokenJson is passed straight through as the purchase token; it is not parsed as a
        /// receipt here.
        /// </summary>
        public void ValidateOneStoreReceipt(bool isGlobal, string productId, string tokenJson, string detail, string iapPrice, string iapCurrency, BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateOneStoreReceiptRequest(isGlobal, productId, tokenJson, detail, iapPrice, iapCurrency), callback,true);
        }

        public void ValidateOneStoreReceipt(bool isGlobal, string productId, string tokenJson, string detail, BackendCallback<BackendReturnObject> callback)
        {
            ValidateOneStoreReceipt(isGlobal, productId, tokenJson, detail, string.Empty, string.Empty, callback);
        }
		#endregion

		#region ValidateReceipt
		/// <summary>
		/// Generic builder driven by ReceiptParam. The endpoint depends on whether a gamer id is
		/// present. With the default type, the store comes from the platform and only token,
		/// receiptType and optional details are sent. Otherwise productId is added when set, the
		/// price only for stores other than "google" and "apple", and isGlobal only for "onestore".
		/// Example: type "onestore" with productId "p1" and price "1200" sends token, productId,
		/// iapPrice, iapCurrency, isGlobal, receiptType and any details.
		/// </summary>
		SignedRequest CreateReceiptRequest(ReceiptParam receiptParam)
		{
			ApiRequest webApi = receiptParam.GetHasGamerId() == true ? EndpointRegistry.ValidateReceiptOpenApi : EndpointRegistry.ValidateReceipt;

			try
			{
				Param body = new Param();
				body.Add("token", receiptParam.GetReceipt());

				string validationStore;

				if (receiptParam.GetUsesDefaultType() == true)
				{
					// The platform picks the store: ios maps to "apple" and android to "google".
					// Any other platform throws, which becomes a 400 error request naming the
					// platform.
					switch (Backend.AppConfig.Platform)
					{
						case PlatformKinds.PlatformKind.ios:
							validationStore = "apple";
							break;
						case PlatformKinds.PlatformKind.android:
							validationStore = "google";
							break;
						default:
							throw new Exception($"cannot determine store type from platform: {Backend.AppConfig.Platform}");
					}
				}
				else
				{
					validationStore = receiptParam.GetReceiptType();

					if (string.IsNullOrEmpty(receiptParam.GetProductId()) == false)
						body.Add("productId", receiptParam.GetProductId());

					// The store comparisons are exact and case-sensitive, so a type such as
					// "Google" would count as another store and receive the price fields.
					if(validationStore != "google" && validationStore != "apple")
                    {
						if (string.IsNullOrEmpty(receiptParam.GetIapPrice()) == false)
						{
							body.Add("iapPrice", receiptParam.GetIapPrice());
							body.Add("iapCurrency", receiptParam.GetIapCurrency());
						}
					}

					if(validationStore == "onestore")
                    {
						body.Add("isGlobal", receiptParam.GetIsGlobal());
					}
				}

				// receiptType is added after both branches, so it is always present in the body.
				body.Add("receiptType", validationStore);

				// details are included only when ReceiptParam reports it has them, and are sent as
				// whatever SerializeDetails returns.
				if (receiptParam.HasDetails() == true)
					body.Add("details", receiptParam.SerializeDetails());

				if (receiptParam.GetHasGamerId())
                {
					// With a gamer id, the request is built with app config credentials for that
					// gamer. The subscription flag becomes the product_type parameter inside
					// CreateOpenApiRequest.
					return CreateOpenApiRequest(
						webApi,
						receiptParam.GetGamerId(),
						receiptParam.GetIsSubscription(),
						body.GetValue());
				}
				else
				{
					// Without a gamer id, the authorized factory is used. product_type is set
					// afterwards, giving the same subscription marker as the other branch.
					SignedRequest request = RequestFactory.CreateAuthorizedBodyRequest<SortedList>(webApi, body.GetValue(), null);

					if (receiptParam.GetIsSubscription())
						request.SetParameter("product_type", "subscription");

					return request;
				}
			}
			catch (Exception e)
			{
				// Covers both the unknown-platform exception and any failure reading ReceiptParam.
				return RequestFactory.CreateErrorRequest(webApi, 400, "BadRequestException", e.Message);
			}
		}

		/// <summary>
		/// The synchronous and callback versions share the same builder, so validation failures
		/// arrive as a result in both.
		/// </summary>
		public BackendReturnObject ValidateReceipt(ReceiptParam receiptParam)
		{			
			return Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateReceiptRequest(receiptParam),true);
		}

		public void ValidateReceipt(ReceiptParam receiptParam, BackendCallback<BackendReturnObject> callback)
		{			
			Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateReceiptRequest(receiptParam), callback,true);
		}
		#endregion
	}
}
