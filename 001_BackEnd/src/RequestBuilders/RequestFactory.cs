/*
 * Builds SignedRequest objects for the backend API from an ApiRequest, the shared
 * BackEnd.Backend.AppConfig and, for logged-in calls, Authentication.TokenStore. Each builder
 * except the three error builders at the end creates the request first. It then fills in client,
 * device and timestamp parameters and, for some endpoints, a JSON payload. It finishes with a
 * signing call whose kind and signed text depend on the endpoint family. Any exception thrown
 * while filling in is caught and stored in LastResult as a 400 BadRequestException, and the
 * request is still returned, so callers must check LastResult instead of expecting an exception.
 * The error builders set no parameters and only record an error result.
 */
using System;
using System.Collections;
using HttpMethods;
using RequestUtilities;

namespace RequestBuilders
{
	
	/// <summary>
	/// Holds no state of its own: config values and the access token are read when each builder
	/// runs, so later changes to AppConfig or TokenStore do not affect requests already built.
	/// </summary>
	internal static class RequestFactory
	{
		
		/// <summary>
		/// Initialisation request: sends app id, SDK version, signature key and device id, and
		/// signs with the SignatureKey kind over an empty string instead of body-derived text.
		/// Unlike most builders it sends no client_date.
		/// </summary>
		internal static BackendRequests.SignedRequest CreateInitRequest(ApiRequests.ApiRequest apiRequest)
		{
			BackendRequests.SignedRequest request = new BackendRequests.SignedRequest(apiRequest, null);
			try
			{
				request.SetParameter("client_app_id", BackEnd.Backend.AppConfig.Config.clientAppID);
				request.SetParameter("sdk_version", BackEnd.Backend.AppConfig.SdkVersion);
				request.SetParameter("client_signature_key", BackEnd.Backend.AppConfig.Config.signatureKey);
				request.SetParameter("device_unique_id", BackEnd.Backend.AppConfig.DeviceId);
				request.SetSignatureType(RequestOption.RequestKind.SignatureKey, string.Empty);
			}
			catch (Exception ex)
			{
				// The request is returned even after this catch runs; the 400 result placed in
				// LastResult is the only sign that building failed, and the same pattern repeats
				// in every builder below.
				request.LastResult = new BackEnd.BackendReturnObject
				{
					ErrorCode = "BadRequestException",
					Message = ex.Message,
					StatusCode = 400
				};
			}
			return request;
		}
		
		/// <summary>
		/// Server-status request. A null body is replaced by an empty SortedList, so serialization
		/// and query building always receive a list; with no body the payload becomes "{}".
		/// </summary>
		internal static BackendRequests.SignedRequest CreateServerStatusRequest(ApiRequests.ApiRequest apiRequest, SortedList body, object[] array = null)
		{
			BackendRequests.SignedRequest request = new BackendRequests.SignedRequest(apiRequest, array);
			try
			{
				if (body == null)
				{
					body = new SortedList();
				}
				// The timestamp is read once and reused, so the value sent as client_date comes
				// from a single clock reading.
				string value = RequestHelper.GetUtcTimestamp();

				request.SetParameter("client_app_id", BackEnd.Backend.AppConfig.Config.clientAppID);
				request.SetParameter("sdk_version", BackEnd.Backend.AppConfig.SdkVersion);
				request.Payload = Newtonsoft.Json.JsonConvert.SerializeObject(body);
				request.SetParameter("Content-Type", "application/json");
				request.SetParameter("client_date", value);
				request.SetParameter("device_unique_id", BackEnd.Backend.AppConfig.DeviceId);
				// The same "serverstatus" flag is set by CreateServerStatusBodyRequest; the two
				// builders differ mainly in the RequestKind passed when signing.
				request.SetParameter("serverstatus", "t");
				// The signed text is the query-string form of the same body that was serialized
				// into Payload, so the payload and the signature are built from identical
				// contents.
				request.SetSignatureType(RequestOption.RequestKind.ServerStatus, RequestHelper.BuildQueryString(body));
			}
			catch (Exception ex)
			{
				request.LastResult = new BackEnd.BackendReturnObject
				{
					ErrorCode = "BadRequestException",
					Message = ex.Message,
					StatusCode = 400
				};
			}
			return request;
		}
		
		/// <summary>
		/// Sets the same parameters as CreateServerStatusRequest but signs with the
		/// ServerStatusBody kind and takes no array data. It does not replace a null body with an
		/// empty list.
		/// </summary>
		internal static BackendRequests.SignedRequest CreateServerStatusBodyRequest(ApiRequests.ApiRequest apiRequest, SortedList body)
		{
			BackendRequests.SignedRequest request = new BackendRequests.SignedRequest(apiRequest, null);
			try
			{
				string value = RequestHelper.GetUtcTimestamp();
				request.SetParameter("client_app_id", BackEnd.Backend.AppConfig.Config.clientAppID);
				request.SetParameter("sdk_version", BackEnd.Backend.AppConfig.SdkVersion);
				request.SetParameter("client_date", value);
				request.SetParameter("device_unique_id", BackEnd.Backend.AppConfig.DeviceId);
				request.SetParameter("serverstatus", "t");
				request.Payload = Newtonsoft.Json.JsonConvert.SerializeObject(body);
				request.SetParameter("Content-Type", "application/json");
				request.SetSignatureType(RequestOption.RequestKind.ServerStatusBody, RequestHelper.BuildQueryString(body));
			}
			catch (Exception ex)
			{
				request.LastResult = new BackEnd.BackendReturnObject
				{
					ErrorCode = "BadRequestException",
					Message = ex.Message,
					StatusCode = 400
				};
			}
			return request;
		}
		
		/// <summary>
		/// Public-kind request that always attaches the body as a JSON payload, whatever the HTTP
		/// method, and includes sdk_version, which CreatePublicRequest does not send.
		/// </summary>
		internal static BackendRequests.SignedRequest CreateJsonRequest(ApiRequests.ApiRequest apiRequest, SortedList body)
		{
			BackendRequests.SignedRequest request = new BackendRequests.SignedRequest(apiRequest, null);
			try
			{
				string value = RequestHelper.GetUtcTimestamp();
				request.SetParameter("client_app_id", BackEnd.Backend.AppConfig.Config.clientAppID);
				request.SetParameter("sdk_version", BackEnd.Backend.AppConfig.SdkVersion);
				request.SetParameter("client_date", value);
				request.SetParameter("os_version", BackEnd.Backend.AppConfig.OsVersion);
				request.SetParameter("device", BackEnd.Backend.AppConfig.DeviceModel);
				request.SetParameter("device_unique_id", BackEnd.Backend.AppConfig.DeviceId);
				request.Payload = Newtonsoft.Json.JsonConvert.SerializeObject(body);
				request.SetParameter("Content-Type", "application/json");
				request.SetSignatureType(RequestOption.RequestKind.Public, RequestHelper.BuildQueryString(body));
			}
			catch (Exception ex)
			{
				request.LastResult = new BackEnd.BackendReturnObject
				{
					ErrorCode = "BadRequestException",
					Message = ex.Message,
					StatusCode = 400
				};
			}
			return request;
		}
		
		/// <summary>
		/// Public request without an access token. A null body becomes an empty SortedList, and no
		/// sdk_version parameter is set.
		/// </summary>
		internal static BackendRequests.SignedRequest CreatePublicRequest(ApiRequests.ApiRequest apiRequest, SortedList body, object[] array = null)
		{
			BackendRequests.SignedRequest request = new BackendRequests.SignedRequest(apiRequest, array);
			try
			{
				if (body == null)
				{
					body = new SortedList();
				}
				
				request.SetParameter("client_app_id", BackEnd.Backend.AppConfig.Config.clientAppID);
				request.SetParameter("client_date", RequestHelper.GetUtcTimestamp());
				request.SetParameter("os_version", BackEnd.Backend.AppConfig.OsVersion);
				request.SetParameter("device", BackEnd.Backend.AppConfig.DeviceModel);
				request.SetParameter("device_unique_id", BackEnd.Backend.AppConfig.DeviceId);
				// Only POST carries the payload and Content-Type. For example, a GET with body
				// {a:1} sends no payload, yet the signing call below still uses the query string
				// built from {a:1}.
				if (apiRequest.Method == HttpMethod2.POST)
				{
					request.Payload = Newtonsoft.Json.JsonConvert.SerializeObject(body);
					request.SetParameter("Content-Type", "application/json");
				}
				request.SetSignatureType(RequestOption.RequestKind.Public, RequestHelper.BuildQueryString(body));
			}
			catch (Exception ex)
			{
				request.LastResult = new BackEnd.BackendReturnObject
				{
					ErrorCode = "BadRequestException",
					Message = ex.Message,
					StatusCode = 400
				};
			}
			return request;
		}
		
		/// <summary>
		/// Federation login. The body must contain the keys federationToken, federationType and os.
		/// A missing key makes the SortedList indexer return null, so ToString throws, and the
		/// catch turns this into a 400 BadRequestException; a null body ends the same way.
		/// </summary>
		internal static BackendRequests.SignedRequest CreateFederationRequest(ApiRequests.ApiRequest apiRequest, SortedList body)
		{
			BackendRequests.SignedRequest request = new BackendRequests.SignedRequest(apiRequest, null);
			try
			{
				request.SetParameter("federationToken", body["federationToken"].ToString());
				request.SetParameter("type", body["federationType"].ToString());
				request.SetParameter("os", body["os"].ToString());
				request.SetParameter("client_app_id", BackEnd.Backend.AppConfig.Config.clientAppID);
				request.SetParameter("client_date", RequestHelper.GetUtcTimestamp());
				request.SetParameter("app_id", BackEnd.Backend.AppConfig.PackageName);
				request.SetParameter("os_version", BackEnd.Backend.AppConfig.OsVersion);
				request.SetParameter("device", BackEnd.Backend.AppConfig.DeviceModel);
				request.SetParameter("device_unique_id", BackEnd.Backend.AppConfig.DeviceId);
				// The google_hash parameter is added only on Android; every other platform omits
				// it.
				if (BackEnd.Backend.AppConfig.Platform.Equals(PlatformKinds.PlatformKind.android))
				{
					request.SetParameter("google_hash", BackEnd.Backend.AppConfig.HashString);
				}
				// The federation token is sent a second time, under the access_token name.
				request.SetParameter("access_token", body["federationToken"].ToString());
				// Signs over an empty SortedList, so none of the body values enter the signing
				// text; they travel only as parameters.
				request.SetSignatureType(RequestOption.RequestKind.Public, RequestHelper.BuildQueryString(new SortedList()));
			}
			catch (Exception ex)
			{
				request.LastResult = new BackEnd.BackendReturnObject
				{
					ErrorCode = "BadRequestException",
					Message = ex.Message,
					StatusCode = 400
				};
			}
			return request;
		}
		
		/// <summary>
		/// Token login reuses the access token already held in TokenStore. It takes no body, and os
		/// is the platform enum's name from ToString.
		/// </summary>
		internal static BackendRequests.SignedRequest CreateTokenLoginRequest(ApiRequests.ApiRequest apiRequest)
		{
			BackendRequests.SignedRequest request = new BackendRequests.SignedRequest(apiRequest, null);
			try
			{
				request.SetParameter("client_app_id", BackEnd.Backend.AppConfig.Config.clientAppID);
				request.SetParameter("sdk_version", BackEnd.Backend.AppConfig.SdkVersion);
				request.SetParameter("client_date", RequestHelper.GetUtcTimestamp());
				request.SetParameter("app_id", BackEnd.Backend.AppConfig.PackageName);
				request.SetParameter("access_token", Authentication.TokenStore.accessToken);
				request.SetParameter("os", BackEnd.Backend.AppConfig.Platform.ToString());
				request.SetParameter("os_version", BackEnd.Backend.AppConfig.OsVersion);
				request.SetParameter("device", BackEnd.Backend.AppConfig.DeviceModel);
				request.SetParameter("device_unique_id", BackEnd.Backend.AppConfig.DeviceId);
				if (BackEnd.Backend.AppConfig.Platform.Equals(PlatformKinds.PlatformKind.android))
				{
					request.SetParameter("google_hash", BackEnd.Backend.AppConfig.HashString);
				}
				request.SetSignatureType(RequestOption.RequestKind.Public, RequestHelper.BuildQueryString(new SortedList()));
			}
			catch (Exception ex)
			{
				request.LastResult = new BackEnd.BackendReturnObject
				{
					ErrorCode = "BadRequestException",
					Message = ex.Message,
					StatusCode = 400
				};
			}
			return request;
		}
		
		/// <summary>
		/// Fills the placeholders of the endpoint's URL template with jSON_DATA. The array is
		/// required despite its null default: a null array throws at the Length check below and
		/// ends as a 400 result.
		/// </summary>
		internal static BackendRequests.SignedRequest CreateFormattedUrlRequest(ApiRequests.ApiRequest apiRequest, object[] jSON_DATA = null)
		{
			BackendRequests.SignedRequest request = new BackendRequests.SignedRequest(apiRequest, jSON_DATA);
			try
			{
				// String elements are replaced inside the caller's own array by their URL-encoded
				// form. Non-string elements are left for string.Format to turn into text with
				// ToString.
				for (int i = 0; i < jSON_DATA.Length; i++)
				{
					if (jSON_DATA[i] is string)
					{
						jSON_DATA[i] = RequestHelper.UrlEncode(jSON_DATA[i].ToString());
					}
				}
				// Example: with a template "items/{0}/{1}" and data ["x", 5], the formatted text
				// is "items/x/5". Too few elements for the placeholders makes string.Format throw,
				// which the catch reports as a 400.
				string text = string.Format(apiRequest.Url(), jSON_DATA);
				request.SetParameter("client_app_id", BackEnd.Backend.AppConfig.Config.clientAppID);
				request.SetParameter("sdk_version", BackEnd.Backend.AppConfig.SdkVersion);
				request.SetParameter("access_token", Authentication.TokenStore.accessToken);
				request.SetParameter("client_date", RequestHelper.GetUtcTimestamp());
				request.SetParameter("os_version", BackEnd.Backend.AppConfig.OsVersion);
				request.SetParameter("device", BackEnd.Backend.AppConfig.DeviceModel);
				request.SetParameter("device_unique_id", BackEnd.Backend.AppConfig.DeviceId);
				// Signs with SignWithBody, passing the formatted URL and a serialized empty
				// SortedList rather than a RequestKind.
				request.SignWithBody(text, RequestHelper.SerializeParam(new SortedList()));
			}
			catch (Exception ex)
			{
				request.LastResult = new BackEnd.BackendReturnObject
				{
					ErrorCode = "BadRequestException",
					Message = ex.Message,
					StatusCode = 400
				};
			}
			return request;
		}
		
		/// <summary>
		/// Authorized request without a body. The token comes from TokenStore, and the signed text
		/// is SerializeParam of an empty SortedList.
		/// </summary>
		internal static BackendRequests.SignedRequest CreateAuthorizedRequest(ApiRequests.ApiRequest apiRequest, object[] jSON_DATA = null)
		{
			BackendRequests.SignedRequest request = new BackendRequests.SignedRequest(apiRequest, jSON_DATA);
			try
			{
				request.SetParameter("client_app_id", BackEnd.Backend.AppConfig.Config.clientAppID);
				request.SetParameter("sdk_version", BackEnd.Backend.AppConfig.SdkVersion);
				request.SetParameter("access_token", Authentication.TokenStore.accessToken);
				request.SetParameter("client_date", RequestHelper.GetUtcTimestamp());
				request.SetParameter("os_version", BackEnd.Backend.AppConfig.OsVersion);
				request.SetParameter("device", BackEnd.Backend.AppConfig.DeviceModel);
				request.SetParameter("device_unique_id", BackEnd.Backend.AppConfig.DeviceId);
				request.SetSignatureType(RequestOption.RequestKind.Authorized, RequestHelper.SerializeParam(new SortedList()));
			}
			catch (Exception ex)
			{
				request.LastResult = new BackEnd.BackendReturnObject
				{
					ErrorCode = "BadRequestException",
					Message = ex.Message,
					StatusCode = 400
				};
			}
			return request;
		}
		
		/// <summary>
		/// Authorized request with a body of any type, serialized by RequestHelper.SerializeParam
		/// rather than by JsonConvert directly as in the SortedList builders.
		/// </summary>
		internal static BackendRequests.SignedRequest CreateAuthorizedBodyRequest<T>(ApiRequests.ApiRequest apiRequest, T body, object[] jSON_DATA = null)
		{
			BackendRequests.SignedRequest request = new BackendRequests.SignedRequest(apiRequest, jSON_DATA);
			try
			{
				request.SetParameter("client_app_id", BackEnd.Backend.AppConfig.Config.clientAppID);
				request.SetParameter("sdk_version", BackEnd.Backend.AppConfig.SdkVersion);
				request.SetParameter("access_token", Authentication.TokenStore.accessToken);
				request.SetParameter("client_date", RequestHelper.GetUtcTimestamp());
				request.SetParameter("os_version", BackEnd.Backend.AppConfig.OsVersion);
				request.SetParameter("device", BackEnd.Backend.AppConfig.DeviceModel);
				request.SetParameter("device_unique_id", BackEnd.Backend.AppConfig.DeviceId);
				string text = RequestHelper.SerializeParam(body);
				// Every method except GET carries the serialized body as the payload. A GET sends
				// no payload but still signs the same text below, so the body affects the
				// signature either way.
				if (apiRequest.Method != HttpMethod2.GET)
				{
					request.Payload = text;
					request.SetParameter("Content-Type", "application/json");
				}
				request.SetSignatureType(RequestOption.RequestKind.Authorized, text);
			}
			catch (Exception ex)
			{
				request.LastResult = new BackEnd.BackendReturnObject
				{
					ErrorCode = "BadRequestException",
					Message = ex.Message,
					StatusCode = 400
				};
			}
			return request;
		}
		
		/// <summary>
		/// Challenge request. AttachAccessToken is used instead of an explicit access_token
		/// parameter, the JSON payload is attached for every method, and SignWithChallenge receives
		/// both the payload and the body's query string.
		/// </summary>
		internal static BackendRequests.SignedRequest CreateChallengeRequest(ApiRequests.ApiRequest apiRequest, SortedList body, object[] array = null)
		{
			BackendRequests.SignedRequest request = new BackendRequests.SignedRequest(apiRequest, array);
			try
			{
				if (body == null)
				{
					body = new SortedList();
				}
				string timestamp = RequestHelper.GetUtcTimestamp();
				request.SetParameter("client_app_id", BackEnd.Backend.AppConfig.Config.clientAppID);
				request.SetParameter("sdk_version", BackEnd.Backend.AppConfig.SdkVersion);
				request.AttachAccessToken();
				request.SetParameter("client_date", timestamp);
				request.SetParameter("os_version", BackEnd.Backend.AppConfig.OsVersion);
				request.SetParameter("device", BackEnd.Backend.AppConfig.DeviceModel);
				request.SetParameter("device_unique_id", BackEnd.Backend.AppConfig.DeviceId);
				// Serialized once into text so that the payload and the first argument of
				// SignWithChallenge are the same string.
				string text = Newtonsoft.Json.JsonConvert.SerializeObject(body);
				request.Payload = text;
				request.SetParameter("Content-Type", "application/json");
				request.SignWithChallenge(text, RequestHelper.BuildQueryString(body));
			}
			catch (Exception ex)
			{
				request.LastResult = new BackEnd.BackendReturnObject
				{
					ErrorCode = "BadRequestException",
					Message = ex.Message,
					StatusCode = 400
				};
			}
			return request;
		}
		
		/// <summary>
		/// Same as CreateAuthorizedBodyRequest except that it uses AttachAccessToken and signs with
		/// the AttachedToken kind.
		/// </summary>
		internal static BackendRequests.SignedRequest CreateAttachedTokenBodyRequest<T>(ApiRequests.ApiRequest apiRequest, T body, object[] jSON_DATA = null)
		{
			// Taken before the try block, so an exception from GetUtcTimestamp here reaches the
			// caller instead of being stored in LastResult.
			string value = RequestHelper.GetUtcTimestamp();
			BackendRequests.SignedRequest request = new BackendRequests.SignedRequest(apiRequest, jSON_DATA);
			try
			{
				request.SetParameter("client_app_id", BackEnd.Backend.AppConfig.Config.clientAppID);
				request.SetParameter("sdk_version", BackEnd.Backend.AppConfig.SdkVersion);
				request.AttachAccessToken();
				request.SetParameter("client_date", value);
				request.SetParameter("os_version", BackEnd.Backend.AppConfig.OsVersion);
				request.SetParameter("device", BackEnd.Backend.AppConfig.DeviceModel);
				request.SetParameter("device_unique_id", BackEnd.Backend.AppConfig.DeviceId);
				string text = RequestHelper.SerializeParam(body);
				if (apiRequest.Method != HttpMethod2.GET)
				{
					request.Payload = text;
					request.SetParameter("Content-Type", "application/json");
				}
				request.SetSignatureType(RequestOption.RequestKind.AttachedToken, text);
			}
			catch (Exception ex)
			{
				request.LastResult = new BackEnd.BackendReturnObject
				{
					ErrorCode = "BadRequestException",
					Message = ex.Message,
					StatusCode = 400
				};
			}
			return request;
		}
		
		/// <summary>
		/// Bodyless counterpart of CreateAttachedTokenBodyRequest; it signs over SerializeParam of
		/// an empty SortedList.
		/// </summary>
		internal static BackendRequests.SignedRequest CreateAttachedTokenRequest(ApiRequests.ApiRequest apiRequest, object[] jSON_DATA = null)
		{
			BackendRequests.SignedRequest request = new BackendRequests.SignedRequest(apiRequest, jSON_DATA);
			try
			{
				request.SetParameter("client_app_id", BackEnd.Backend.AppConfig.Config.clientAppID);
				request.SetParameter("sdk_version", BackEnd.Backend.AppConfig.SdkVersion);
				request.AttachAccessToken();
				request.SetParameter("client_date", RequestHelper.GetUtcTimestamp());
				request.SetParameter("os_version", BackEnd.Backend.AppConfig.OsVersion);
				request.SetParameter("device", BackEnd.Backend.AppConfig.DeviceModel);
				request.SetParameter("device_unique_id", BackEnd.Backend.AppConfig.DeviceId);
				request.SetSignatureType(RequestOption.RequestKind.AttachedToken, RequestHelper.SerializeParam(new SortedList()));
			}
			catch (Exception ex)
			{
				request.LastResult = new BackEnd.BackendReturnObject
				{
					ErrorCode = "BadRequestException",
					Message = ex.Message,
					StatusCode = 400
				};
			}
			return request;
		}
		
		/// <summary>
		/// Request for a backend function call. It requires a configured functionAuthKey, sends it
		/// as backendFunctionToken, and always attaches the serialized body as the payload.
		/// </summary>
		internal static BackendRequests.SignedRequest CreateFunctionRequest<T>(ApiRequests.ApiRequest apiRequest, T body)
		{
			BackendRequests.SignedRequest request = new BackendRequests.SignedRequest(apiRequest, null);
			try
			{
				// The thrown exception is caught by this method's own catch, so a missing key is
				// reported as a 400 BadRequestException with the message "functionSignatureKey is
				// null or empty". No parameters have been set at that point.
				if (string.IsNullOrEmpty(BackEnd.Backend.AppConfig.Config.functionAuthKey))
				{
					throw new Exception("functionSignatureKey is null or empty");
				}
				request.SetParameter("client_app_id", BackEnd.Backend.AppConfig.Config.clientAppID);
				request.SetParameter("sdk_version", BackEnd.Backend.AppConfig.SdkVersion);
				request.SetParameter("access_token", Authentication.TokenStore.accessToken);
				request.SetParameter("client_date", RequestHelper.GetUtcTimestamp());
				request.SetParameter("os_version", BackEnd.Backend.AppConfig.OsVersion);
				request.SetParameter("device", BackEnd.Backend.AppConfig.DeviceModel);
				// When the package name is null or empty, app_id is set to the literal
				// "not_support", so the parameter is always present.
				if (string.IsNullOrEmpty(BackEnd.Backend.AppConfig.PackageName))
				{
					request.SetParameter("app_id", "not_support");
				}
				else
				{
					request.SetParameter("app_id", BackEnd.Backend.AppConfig.PackageName);
				}
				request.SetParameter("backendFunctionToken", BackEnd.Backend.AppConfig.Config.functionAuthKey);
				request.SetParameter("device_unique_id", BackEnd.Backend.AppConfig.DeviceId);
				string text = RequestHelper.SerializeParam(body);
				request.Payload = text;
				request.SetParameter("Content-Type", "application/json");
				// Signs with the Authorized kind, like CreateAuthorizedBodyRequest, but here the
				// payload is attached even for GET.
				request.SetSignatureType(RequestOption.RequestKind.Authorized, text);
			}
			catch (Exception ex)
			{
				request.LastResult = new BackEnd.BackendReturnObject
				{
					ErrorCode = "BadRequestException",
					Message = ex.Message,
					StatusCode = 400
				};
			}
			return request;
		}
		
		/// <summary>
		/// The error builders set no parameters and do no signing; the request carries its error
		/// result from the start through SetErrorResult.
		/// </summary>
		internal static BackendRequests.SignedRequest CreateErrorRequest(ApiRequests.ApiRequest apiRequest, int statusCode, string errorCode, string message)
		{
			BackendRequests.SignedRequest request = new BackendRequests.SignedRequest(apiRequest, null);
			request.SetErrorResult(statusCode, errorCode, message);
			return request;
		}
		
		internal static BackendRequests.SignedRequest CreateValidationErrorRequest(ApiRequests.ApiRequest apiRequest, string value2)
		{
			BackendRequests.SignedRequest request = new BackendRequests.SignedRequest(apiRequest, null);
			// Example: a value2 of "userId" gives status 400, code "ValidationException" and the
			// message "userId is null or string.Empty".
			request.SetErrorResult(400, "ValidationException", value2 + " is null or string.Empty");
			return request;
		}
		
		internal static BackendRequests.SignedRequest CreateExceptionRequest(ApiRequests.ApiRequest apiRequest, Exception e)
		{
			BackendRequests.SignedRequest request = new BackendRequests.SignedRequest(apiRequest, null);
			// The ?? "" keeps the message non-null. The code "Exception" tells these results apart
			// from the "BadRequestException" results produced by the builders' catch blocks.
			request.SetErrorResult(400, "Exception", e.Message ?? "");
			return request;
		}
	}
}
