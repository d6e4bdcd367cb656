/*
 * Sends signed backend requests through UnityWebRequest and turns each response into either a
 * BackendReturnObject-derived result or a raw ApiResponse. SendRequest, and the coroutine started
 * by SendRequestAsync, build the request with CreateUnityWebRequest and read the reply through
 * ParseResponse and ParseResponseBody. They then ask the shared ErrorHandler whether to retry, and
 * may re-sign the player and refresh the request signature when the access token is rejected. The
 * "WithoutBro" variants make one attempt with no token refresh and return status, headers and body
 * as an ApiResponse. SendTask runs work on a thread-pool task and resumes on a coroutine, except
 * on WebGL, where both actions run inline.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace BackendWebClient
{
    /// <summary>
    /// The async paths are driven by StartCoroutine on this instance, so their callbacks run later
    /// from the coroutine scheduler, while the synchronous paths finish inside the call.
    /// </summary>
    internal class WebRequestDispatcher : RequestBridge.BackendRequestBehaviour
    {
        /// <summary>
        /// True while one async coroutine waits for ReSignInInternalAsync, so other coroutines that
        /// hit a bad-token error during that time wait on it instead of starting their own re-sign.
        /// Only the coroutine path reads or writes it; SendRequest re-signs without checking it.
        /// </summary>
        bool isRefreshingToken;

        /// <summary>
        /// Fills bro according to the HTTP status range. For example, 503 copies the status and the
        /// UnityWebRequest result and error and ignores the body. A 404 whose body is
        /// {"errorCode":"x","message":"y"} copies those fields, keeping the HTTP status unless the
        /// body has its own statusCode. A 200 sets Message "Success" and stores the raw body.
        /// </summary>
        private void ParseResponseBody<T>(UnityWebRequest request, ref T bro) where T : BackEnd.BackendReturnObject, new()
        {
            // Declared outside the try so the catch can echo whatever body was received.
            string json = string.Empty;
            try
            {
                var statusCode = (int)request.responseCode;
                if (request.downloadHandler != null)
                {
                    json = request.downloadHandler.text;
                }

                // Bodies of 5xx replies are never parsed, so any error details the server put in
                // them are not copied.
                if (statusCode >= 500)
                {
                    bro.StatusCode = statusCode;
                    bro.ErrorCode = request.result.ToString();
                    bro.Message = request.error;
                }
                else if (statusCode >= 300)
                {
                    // JObject.Parse throws on an empty or non-object body, which sends control to
                    // the catch below.
                    var jsonData = Newtonsoft.Json.Linq.JObject.Parse(json);

                    // This replaces the HTTP status that ParseResponse already stored, and
                    // int.Parse throws into the catch if the value is not a number.
                    if (jsonData["statusCode"] != null)
                        bro.StatusCode = int.Parse(jsonData["statusCode"].ToString());

                    if (jsonData["errorCode"] != null)
                        bro.ErrorCode = jsonData["errorCode"]?.ToString();

                    if (jsonData["message"] != null)
                        bro.Message = jsonData["message"]?.ToString();


                    if (jsonData["code"] != null)
                        bro.Code = jsonData["code"]?.ToString();

                    // errorData is kept both as its JSON text and as a LitJson tree, so callers
                    // can use either form.
                    if (jsonData["errorData"] != null)
                    {
                        bro.ErrorDataString = jsonData["errorData"]?.ToString();
                        bro.ErrorData = LitJson.JsonMapper.ToObject(jsonData["errorData"]?.ToString());
                    }


                    if (jsonData["errorMessage"] != null)
                        bro.ErrorMessage = jsonData["errorMessage"]?.ToString();
                }
                else
                {
                    // Any code below 300 counts as success here; the body is passed on undecoded
                    // for the caller to map.
                    bro.Message = "Success";
                    bro.ReturnValue = json;
                }
            }
            catch (Exception ex)
            {
                // Example: an unparsable body "oops" yields Message "oops" followed by a newline
                // and the exception text; an empty body uses the result name instead.
                bro.StatusCode = 400;
                bro.ErrorCode = "ResultParseError";
                bro.Message = json.Equals(string.Empty) ? request.result.ToString() : json;
                bro.Message += "\n" + ex.Message;
            }
        }

        // 403 에러핸들러리 검사 및 서버응답 파싱
        private T ParseResponse<T>(UnityWebRequest request) where T : BackEnd.BackendReturnObject, new()
        {

            // While local rate limiting is on, the web request is not read at all and a local 403
            // is returned. Once TooManyRequestUntil has passed, the flag is cleared, but this call
            // still returns the 403 and only later calls get through.
            if (BackEnd.Backend.ErrorHandler.IsTooManyRequest)
            {
                if (BackEnd.Backend.ErrorHandler.TooManyRequestUntil < DateTime.UtcNow)
                {
                    BackEnd.Backend.ErrorHandler.IsTooManyRequest = false;
                }


                T backendReturnObject = new T();
                backendReturnObject.StatusCode = 403;
                backendReturnObject.ErrorCode = "Forbidden";
                backendReturnObject.Message = "403 Forbidden by Local";

                return backendReturnObject;
            }

            T bro = new T();

            try
            {
                var statusCode = (int)request.responseCode;
                // The HTTP code is stored first, so the non-parsing branches and the catch keep
                // it.
                bro.StatusCode = statusCode;

                // Only Success and ProtocolError carry a server reply worth parsing; the other
                // results fill just ErrorCode and Message, using fallback text when
                // UnityWebRequest.error is null.
                switch (request.result)
                {
                    case UnityWebRequest.Result.Success:
                        {
                            ParseResponseBody(request, ref bro);
                            break;
                        }
                    case UnityWebRequest.Result.ProtocolError:
                        {
                            ParseResponseBody(request, ref bro);
                            break;
                        }
                    case UnityWebRequest.Result.DataProcessingError:
                        {
                            bro.ErrorCode = "DataProcessingError";
                            bro.Message = request.error == null ? "DataProcessingError Error" : request.error;
                            break;
                        }
                    case UnityWebRequest.Result.ConnectionError:
                        {
                            bro.ErrorCode = "ConnectionError";
                            bro.Message = request.error == null ? "Connection Error" : request.error;
                            break;
                        }
                    default:
                        {
                            bro.ErrorCode = "UnknonwError";
                            bro.Message = request.error == null ? "Unknown Error" : request.error;
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                // Keeps whatever was already set and appends to it. For example, ErrorCode
                // "ConnectionError" becomes "ConnectionError(ClientException)", and a status of
                // zero or less becomes 400.
                if (bro.StatusCode <= 0)
                {
                    bro.StatusCode = 400;
                }

                if (string.IsNullOrEmpty(bro.ErrorCode))
                {
                    bro.ErrorCode = "ClientException";
                }
                else
                {
                    bro.ErrorCode += "(ClientException)";
                }

                if (string.IsNullOrEmpty(bro.Message))
                {
                    bro.Message = e.Message;
                }
                else
                {
                    bro.Message += "(ClientException : " + e.Message + ")";
                }
            }

            return bro;
        }

        /// <summary>
        /// Blocks the caller until the request and all of its retries and token refreshes are done,
        /// then returns the final result.
        /// </summary>
        internal override T SendRequest<T>(BackendRequests.SignedRequest request, bool isDebugLog = true)
        {
            BackEnd.Backend.RequestCount++;

            // A non-null LastResult stops the network call: its status, code and message are
            // copied into a fresh T, which is logged and returned.
            if (request.LastResult != null)
            {
                DebugLogging.Logger.LogResponse(request.ClientId, request.LastResult, request.Url);
                T errorStatusApi = new T()
                {
                    StatusCode = request.LastResult.StatusCode,
                    ErrorCode = request.LastResult.ErrorCode,
                    Message = request.LastResult.Message,
                };

                BackEnd.Backend.GetRequestLogger().SendLogRequest(request, DateTime.Now, errorStatusApi.StatusCode, errorStatusApi.Message);
                // This shortcut counts as failed, not completed, and skips
                // ErrorHandler.HandleError.
                BackEnd.Backend.FailedRequestCount++;
                return errorStatusApi;
            }

            T bro = default;

            int retryCount = 0;
            // Each token refresh and each retryable failure adds one to retryCount, so a refresh
            // plus retries all share the single RetryCount budget; the first attempt always runs,
            // even if RetryCount is zero or less.
            while (retryCount == 0 || retryCount < BackEnd.Backend.ErrorHandler.RetryCount)
            {
                try
                {
                    // A fresh UnityWebRequest is built on every pass because one can be sent only
                    // once; the using block disposes it even when the loop continues.
                    using (UnityWebRequest www = CreateUnityWebRequest(request))
                    {
                        www.SendWebRequest();

                        // Spins on isDone, so the calling thread is held until the request
                        // finishes or reaches the timeout set in CreateUnityWebRequest.
                        while (!www.isDone) { }

                        bro = ParseResponse<T>(www);
                        // Example with RetryCount 3: retryCount goes 0, 1, 2, 3 over three
                        // retryable failures, then the loop ends. The last failed result then goes
                        // on to HandleError as the answer. With RetryCount 1 there is exactly one
                        // attempt.
                        if (BackEnd.Backend.ErrorHandler.ShouldRetry(bro))
                        {
                            retryCount++;
                            continue;
                        }

                        // Re-signing happens only when autoRefreshToken is on, the reply is a
                        // bad-access-token error and ErrorHandler is not already blocked.
                        if (BackEnd.Backend.AppConfig.Config.autoRefreshToken)
                        {
                            if (bro.IsBadAccessTokenError())
                            {
                                if (!BackEnd.Backend.ErrorHandler.IsBlocked)
                                {
                                    // The re-sign runs synchronously. On success, RefreshSignature
                                    // rebuilds the request so the next attempt carries the new
                                    // token.
                                    var result = BackEnd.Backend.NewFunctions.Player.ReSignInInternal(request.UsesAccessToken);
                                    if (result.IsSuccess())
                                    {
                                        BackEnd.Backend.ErrorHandler.IsBlocked = false;
                                        request.RefreshSignature();
                                        retryCount++;
                                        continue;
                                    }
                                    else
                                    {
                                        if (result.Message.Contains("refreshToken") || result.IsDeviceBlockError())// 차단된 디바이스이면 refreshToken이 만료되어서 나오는 오류도 여기서 같이 처리되도록 변경
                                        {
                                            // IsBlocked makes later bad-token replies skip
                                            // re-signing until a successful re-sign clears it.
                                            BackEnd.Backend.ErrorHandler.IsBlocked = true;
                                            BackEnd.Backend.ErrorHandler.OnOtherDeviceLoginDetectedError?.Invoke();
                                        }
                                        // A retryable re-sign failure resends the original request
                                        // with its old signature, since RefreshSignature is not
                                        // called on this branch.
                                        if (BackEnd.Backend.ErrorHandler.ShouldRetry(result))
                                        {
                                            retryCount++;
                                            continue;
                                        }
                                    }
                                }

                            }
                        }

                        // Any other outcome, including a non-retryable re-sign failure, ends the
                        // loop with bro still holding the last server reply.
                        break;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions here skip HandleError, the debug log and the request logger, and
                    // are counted only as failures.
                    BackEnd.Backend.FailedRequestCount++;

                    var clientExceptionApi = new T()
                    {
                        StatusCode = 400,
                        ErrorCode = "ClientException",
                        Message = e.Message
                    };
                    return clientExceptionApi;
                }
            }

            // Reached after a non-retried reply or when the retry budget runs out; in both cases
            // HandleError sees the last reply.
            BackEnd.Backend.ErrorHandler.HandleError(bro);

            if (isDebugLog)
            {
                DebugLogging.Logger.LogResponse(request.ClientId, bro, request.Url);
            }

            BackEnd.Backend.GetRequestLogger().SendLogRequest(request, DateTime.Now, bro.StatusCode, bro.Message);

            BackEnd.Backend.CompletedRequestCount++;

            return bro;
        }

        /// <summary>
        /// Uses the same LastResult shortcut as SendRequest but hands the result to callback before
        /// returning. Otherwise the coroutine delivers the result later, and exceptions thrown
        /// before it starts become a 400 ClientException.
        /// </summary>
        internal override void SendRequestAsync<T>(BackendRequests.SignedRequest request, BackEnd.Backend.BackendCallback<T> callback, bool isDebugLog = true)
        {
            try
            {
                BackEnd.Backend.RequestCount++;

                if (request.LastResult != null)
                {
                    DebugLogging.Logger.LogResponse(request.ClientId, request.LastResult, request.Url);
                    T errorStatusApi = new T()
                    {
                        StatusCode = request.LastResult.StatusCode,
                        ErrorCode = request.LastResult.ErrorCode,
                        Message = request.LastResult.Message,
                    };

                    BackEnd.Backend.GetRequestLogger().SendLogRequest(request, DateTime.Now, errorStatusApi.StatusCode, errorStatusApi.Message);
                    BackEnd.Backend.FailedRequestCount++;
                    callback(errorStatusApi);
                    return;
                }

                StartCoroutine(SendRequestAsyncCalled(request, callback, isDebugLog));
            }
            catch (Exception e)
            {

                T clientExceptionApi = new T()
                {
                    StatusCode = 400,
                    ErrorCode = "ClientException",
                    Message = e.Message
                };
                BackEnd.Backend.GetRequestLogger().SendLogRequest(request, DateTime.Now, 400, e.Message);
                BackEnd.Backend.FailedRequestCount++;
                callback(clientExceptionApi);
            }
        }

        /// <summary>
        /// Makes at most three passes, a fixed count independent of ErrorHandler.RetryCount, and
        /// each token refresh uses up a pass. If the third pass is still retryable, its reply
        /// becomes the final result.
        /// </summary>
        private System.Collections.IEnumerator SendRequestAsyncCalled<T>(BackendRequests.SignedRequest message, BackEnd.Backend.BackendCallback<T> callback, bool isDebugLog) where T : BackEnd.BackendReturnObject, new()
        {
            T bro = default;

            for (int i = 0; i < 3; i++)
            {
                using (UnityWebRequest www = CreateUnityWebRequest(message))
                {
                    UnityWebRequestAsyncOperation operation;
                    try
                    {
                        // Only SendWebRequest sits in the try, because C# does not allow yield
                        // return inside a try block that has a catch. A send failure here still
                        // goes through HandleError, logging and the callback.
                        operation = www.SendWebRequest();
                    }
                    catch (Exception e)
                    {
                        bro = new T()
                        {
                            StatusCode = 400,
                            ErrorCode = "ClientException",
                            Message = e.Message
                        };
                        break;
                    }

                    // Resumes once the request completes, without holding the main thread as the
                    // synchronous path does.
                    yield return operation;

                    bro = ParseResponse<T>(www);
                    if (BackEnd.Backend.ErrorHandler.ShouldRetry(bro))
                    {
                        // continue leaves the using block, disposing www before the next pass
                        // builds a new one.
                        continue;
                    }
                }

                if (BackEnd.Backend.AppConfig.Config.autoRefreshToken && bro.IsBadAccessTokenError() && !BackEnd.Backend.ErrorHandler.IsBlocked)
                {

                    BackEnd.BackendReturnObject refreshBro = null;
                    // Another coroutine is already re-signing, so this one waits for it to finish
                    // or for 5 seconds of Time.time. Time.time follows Time.timeScale, so that
                    // limit stretches or stops with it. The request is then re-signed and retried
                    // whatever the other refresh's outcome.
                    if (isRefreshingToken)
                    {
                        var startTime = Time.time;

                        yield return new WaitUntil(() => !isRefreshingToken || Time.time >= startTime + 5f);
                        message.RefreshSignature();
                        continue;
                    }

                    // The flag is only reset after the refresh callback arrives; if
                    // ReSignInInternalAsync never calls back, this coroutine stays suspended and other
                    // callers fall back to their 5 second wait.
                    isRefreshingToken = true;


                    // Cleared so the WaitUntil below waits for this refresh's own callback.
                    refreshBro = null;

                    BackEnd.Backend.NewFunctions.Player.ReSignInInternalAsync(message.UsesAccessToken, (reLoginCallback) => { refreshBro = reLoginCallback; });

                    // WaitUntil checks once per frame until the lambda above stores the re-sign
                    // result.
                    yield return new WaitUntil(() => refreshBro != null);

                    // Cleared before looking at the result, so waiting coroutines resume on
                    // success and failure alike.
                    isRefreshingToken = false;
                    if (refreshBro.IsSuccess())
                    {
                        BackEnd.Backend.ErrorHandler.IsBlocked = false;
                        message.RefreshSignature();
                        continue;
                    }
                    else
                    {
                        if (refreshBro.Message.Contains("refreshToken") || refreshBro.IsDeviceBlockError())// 차단된 디바이스이면 refreshToken이 만료되어서 나오는 오류도 여기서 같이 처리되도록 변경
                        {
                            BackEnd.Backend.ErrorHandler.IsBlocked = true;
                            BackEnd.Backend.ErrorHandler.OnOtherDeviceLoginDetectedError?.Invoke();
                        }

                        if (BackEnd.Backend.ErrorHandler.ShouldRetry(refreshBro))
                        {
                            continue;
                        }
                    }

                    // A non-retryable re-sign failure ends with bro still holding the bad-token
                    // reply.
                    break;
                }
                else
                {

                    // No token problem, or re-signing is blocked or disabled, so this reply is
                    // final.
                    break;
                }
            }

            BackEnd.Backend.ErrorHandler.HandleError(bro);

            // DebugLog 메시지 띄우기
            if (isDebugLog)
            {
                // Unlike SendRequest, this passes an empty string instead of request.Url to the
                // debug log.
                DebugLogging.Logger.LogResponse(message.ClientId, bro, "");
            }

            BackEnd.Backend.GetRequestLogger().SendLogRequest(message, DateTime.Now, bro.StatusCode, bro.Message);
            BackEnd.Backend.CompletedRequestCount++;

            // The callback runs last, after HandleError, logging and the completed counter.
            callback(bro);
        }

        /// <summary>
        /// One attempt with no LastResult check, retry, token refresh, ErrorHandler or request
        /// counters. Only the request logger records it.
        /// </summary>
        internal override ApiResponses.ApiResponse SendRequestWithoutBro(BackendRequests.SignedRequest request, bool isHeaderContains)
        {
            try
            {
                ApiResponses.ApiResponse bro = default(ApiResponses.ApiResponse);

                using (UnityWebRequest www = CreateUnityWebRequest(request))
                {
                    www.SendWebRequest();

                    // Spins like SendRequest, holding the calling thread until the request is
                    // done.
                    while (!www.isDone) { }
                    bro = ParseApiResponse(www, isHeaderContains);
                    BackEnd.Backend.GetRequestLogger().SendLogRequest(request, DateTime.Now, bro.StatusCode, bro.Message);
                }
                return bro;
            }
            catch (Exception e)
            {
                BackEnd.Backend.GetRequestLogger().SendLogRequest(request, DateTime.Now, 400, e.Message);
                // Exceptions give a 400 with the exception text and no headers or body.
                return new ApiResponses.ApiResponse() { StatusCode = 400, Message = e.Message };
            }
        }

        internal override void SendRequestWithoutBroAsync(BackendRequests.SignedRequest request, bool isHeaderContains, BackEnd.Backend.ResponseCallback callback)
        {
            try
            {
                // Only a failure to start the coroutine is caught here; later errors are handled
                // inside ParseApiResponse.
                StartCoroutine(SendRequestWithoutBroAsyncCalled(request, isHeaderContains, callback));
            }
            catch (Exception e)
            {
                callback(new ApiResponses.ApiResponse() { StatusCode = 400, Message = e.Message });
                BackEnd.Backend.GetRequestLogger().SendLogRequest(request, DateTime.Now, 400, e.Message);
            }
        }

        private System.Collections.IEnumerator SendRequestWithoutBroAsyncCalled(BackendRequests.SignedRequest message, bool isHeaderContains, BackEnd.Backend.ResponseCallback callback)
        {
            ApiResponses.ApiResponse bro;
            using (UnityWebRequest www = CreateUnityWebRequest(message))
            {
                yield return www.SendWebRequest();

                bro = ParseApiResponse(www, isHeaderContains);
            }

            BackEnd.Backend.GetRequestLogger().SendLogRequest(message, DateTime.Now, bro.StatusCode, bro.Message);

            callback(bro);
        }

        /// <summary>
        /// Any non-Success result returns early with Message set to the result name, " : " and the
        /// error text, and with no headers or body. This applies even to ProtocolError, where the
        /// server did send a body.
        /// </summary>
        private ApiResponses.ApiResponse ParseApiResponse(UnityWebRequest request, bool isHeaderContains)
        {
            ApiResponses.ApiResponse bro = new ApiResponses.ApiResponse();
            try
            {
                var statusCode = (int)request.responseCode;

                string json = string.Empty;
                bro.StatusCode = statusCode;

                if (request.downloadHandler != null)
                {
                    json = request.downloadHandler.text;
                }

                if (request.result != UnityWebRequest.Result.Success)
                {
                    bro.Message = request.result.ToString() + " : " + request.error;
                    return bro;
                }

                if (isHeaderContains && request.GetResponseHeaders() != null)
                {
                    // Header names are lowercased as keys. Two names differing only in case would
                    // make Add throw; the catch then sets Message while keeping the headers added
                    // so far.
                    bro.Headers = new Dictionary<string, string>();
                    foreach (var key in request.GetResponseHeaders().Keys)
                    {
                        bro.Headers.Add(key.ToLower(), request.GetResponseHeader(key));
                    }
                }

                // An empty body leaves JsonValue at its default.
                if (!string.IsNullOrEmpty(json))
                {
                    bro.JsonValue = json;
                }
            }
            catch (Exception e)
            {
                if (bro.StatusCode <= 0)
                {
                    bro.StatusCode = 400;
                }
                bro.Message = e.Message;
            }

            return bro;
        }

        internal static UnityWebRequest CreateUnityWebRequest(BackendRequests.SignedRequest request)
        {
            // The second constructor argument is the HTTP method, taken here from
            // request.SecretKey.ToString().
            UnityWebRequest www = new UnityWebRequest(request.Url, request.SecretKey.ToString());

            try
            {
                www.timeout = (int)BackEnd.Backend.AppConfig.Config.timeOutSec; // 타임아웃을 설정해줍니다.
            }
            catch
            {
                // 100 seconds is the fallback if reading timeOutSec throws;
                // UnityWebRequest.timeout is in seconds.
                www.timeout = 100; // 타임아웃을 설정해줍니다.
            }

            // A buffered download handler is always attached, so the parsers can read
            // downloadHandler.text.
            www.downloadHandler = new DownloadHandlerBuffer();

            // KeyBytes takes precedence; otherwise Payload is sent as UTF-8, and a null Payload
            // makes GetBytes throw.
            if (request.KeyBytes != null)
            {
                www.uploadHandler = new UploadHandlerRaw(request.KeyBytes);
            }
            else
            {
                www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(request.Payload));
            }

            // Content-Type is applied to the upload handler as well as being sent by the header
            // loop below.
            if (request.Parameters.TryGetValue("Content-Type", out string contentType))
            {
                www.uploadHandler.contentType = contentType;
            }

            foreach (var header in request.Parameters)
            {
                www.SetRequestHeader(header.Key, header.Value);
            }
            // Example: categories "a" and "b" give the header value "a, b".
            www.SetRequestHeader("target", string.Join(", ", BackEnd.Backend.AppConfig.Categories));
            return www;
        }

        /// <summary>
        /// On WebGL, both actions run at once on the caller's thread. Elsewhere, asyncAction runs
        /// through Task.Run and afterAction runs later on a coroutine.
        /// </summary>
        internal override void SendTask(Action asyncAction, Action afterAction)
        {

            if (BackEnd.Backend.AppConfig.Platform == PlatformKinds.PlatformKind.WebGL)
            {
                asyncAction();
                afterAction();
                return;
            }

            StartCoroutine(SendTaskAsync(asyncAction, afterAction));
        }

        private System.Collections.IEnumerator SendTaskAsync(Action asyncAction, Action afterAction)
        {
            // An exception in asyncAction stays inside the task. IsCompleted is also true for a
            // faulted task, so afterAction still runs.
            var task = Task.Run(asyncAction);
            yield return new WaitUntil(() => task.IsCompleted);
            // Waits one more frame before running afterAction.
            yield return null;
            afterAction();
        }
    }
}
