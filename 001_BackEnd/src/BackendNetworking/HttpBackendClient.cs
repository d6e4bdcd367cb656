/*
 * Sends signed backend requests over one shared HttpClient and turns each HTTP response into a
 * result object. The blocking and async entry points first make sure the static client exists and
 * short-circuit when the request already carries a LastResult. Otherwise they loop up to
 * ErrorHandler.RetryCount times around SendMessageAsync, retrying when ShouldRetry says so and
 * signing in again when the access token is rejected and auto refresh is on. The final result goes
 * to the error handler and the request logger, and async callers receive it through the callback
 * dispatcher. The "without Bro" pair skips retries and returns a raw ApiResponse;
 * MakeRequestMessage builds the outgoing HttpRequestMessage for every path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ApiResponses;
using BackEnd;
using BackendRequests;
using LitJson;
using Newtonsoft.Json.Linq;
using RequestBridge;
using HttpMethods;
using UnityEngine;

namespace BackendNetworking
{
    internal class HttpBackendClient : BackendRequestBehaviour
    {
        /// <summary>
        /// Shared by every instance of this class; created lazily by InitializeHttpClient on the
        /// first send and reused afterwards.
        /// </summary>
        static HttpClient httpClient;

        /// <summary>
        /// Marks that SendRequestAsync is refreshing the token; volatile so the waiting loop on
        /// other threads sees the value written when it is cleared.
        /// </summary>
        volatile bool isAble = false;
        /// <summary>
        /// Guards the read-then-set of isAble so that only one concurrent request claims the
        /// refresh.
        /// </summary>
        readonly object refreshLock = new object();
        /// <summary>
        /// Installed as the process-wide certificate callback; a server certificate is accepted
        /// only when the platform reports no SSL policy errors at all.
        /// </summary>
        private static bool ValidationCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors error)
        {
            return error == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Configures ServicePointManager and the thread pool, then creates the client; it returns
        /// at once when client is already set, so only the first call takes effect. Exceptions are
        /// logged and not thrown, so a failure before the client is constructed leaves it null.
        /// </summary>
        internal static void InitializeHttpClient(ref HttpClient client)
        {
            try
            {
                if (client != null)
                {
                    return;
                }

                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidationCertificate);

                ServicePointManager.UseNagleAlgorithm = false;
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.SetTcpKeepAlive(false, 0, 0);
                ServicePointManager.DefaultConnectionLimit = 8;
                // Raises the minimum worker and I/O thread counts to at least 16 each and keeps
                // higher values, e.g. 4 and 4 become 16 and 16, while 32 stays 32; the send paths
                // below block pool threads on .Result.
                ThreadPool.GetMinThreads(out int minWorkerThreads, out int minCompletionPortThread);
                if (minWorkerThreads < 16)
                {
                    minWorkerThreads = 16;
                }
                if (minCompletionPortThread < 16)
                {
                    minCompletionPortThread = 16;
                }
                ThreadPool.SetMinThreads(minWorkerThreads, minCompletionPortThread);
                // Assignment replaces the protocol set rather than adding to it, so only TLS 1.2
                // is offered.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                client = new HttpClient();
                // When this timeout elapses SendAsync throws TaskCanceledException, which
                // SendMessageAsync maps to status 408.
                client.Timeout = TimeSpan.FromSeconds(BackEnd.Backend.AppConfig.Config.timeOutSec);
                client.DefaultRequestHeaders.ExpectContinue = false;
                client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            }
            catch (Exception e)
            {
                DebugLogging.Logger.LogMessage("SDKLog Initialize " + e);
            }
        }

        /// <summary>
        /// Returns immediately; the send and retry loop runs on a pool thread and the result
        /// reaches the caller only through the callback dispatcher.
        /// </summary>
        internal override void SendRequestAsync<T>(SignedRequest message, BackEnd.Backend.BackendCallback<T> callback, bool isDebugLog = true)
        {
            InitializeHttpClient(ref httpClient);
            BackEnd.Backend.RequestCount++;

            // A request that already carries LastResult is not sent; its stored status, error code
            // and message are copied into a new T and reported as a reload error.
            if (message.LastResult != null)
            {
                DebugLogging.Logger.LogResponse(message.ClientId, message.LastResult, message.Url);
                
                var dataReloadingError = new T
                {
                    StatusCode = message.LastResult.StatusCode,
                    ErrorCode = message.LastResult.ErrorCode,
                    Message = message.LastResult.Message
                };
                
                BackEnd.Backend.GetRequestLogger().SendLogRequest(message, DateTime.Now,
                    dataReloadingError.StatusCode, dataReloadingError.Message);

                // ReloadErrorCount is incremented inside the dispatched action, so the counter
                // changes on the dispatcher's thread together with the callback.
                BackEnd.Backend.GetCallbackDispatcher().Dispatch(() =>
                {
                    BackEnd.Backend.ReloadErrorCount++;
                    callback(dataReloadingError);
                });
                    
                return;
            }

            Task.Run(() =>
            {
                // If RetryCount is zero or less the loop body never runs and this stays
                // default(T).
                T returnBRO = default(T);

                // Each pass sends once; continue spends one attempt and break ends with the
                // current result. E.g. RetryCount 3 with two retryable failures and then a success
                // sends three times and returns the success.
                for (int retry_count = 0; retry_count < BackEnd.Backend.ErrorHandler.RetryCount; retry_count++)
                {
                    // .Result blocks this pool thread until the exchange finishes;
                    // SendMessageAsync does not throw, so there is always a result to inspect.
                    returnBRO = SendMessageAsync<T>(message, isDebugLog).Result;

                    if (BackEnd.Backend.ErrorHandler.ShouldRetry(returnBRO))
                    {
                        continue;
                    }

                    // Refresh happens only when auto refresh is enabled, the server rejected the
                    // access token, and an earlier failed refresh has not already set IsBlocked.
                    if (BackEnd.Backend.AppConfig.Config.autoRefreshToken && returnBRO.IsBadAccessTokenError() && !BackEnd.Backend.ErrorHandler.IsBlocked)
                    {
                        // Another request on this client is already refreshing the token. Wait
                        // until that refresh clears the flag, then re-sign this request with the
                        // new token and send it again, rather than starting a second refresh.
                        // Set before the refresh call and cleared right after it, so concurrent
                        // requests that hit an expired token wait at the loop below instead of
                        // refreshing too.
                        bool refreshInProgress;
                        // The first request to enter sees isAble false and becomes the refresher;
                        // any request arriving while it is set sees true and waits.
                        lock (refreshLock)
                        {
                            refreshInProgress = isAble;
                            isAble = true;
                        }

                        if (refreshInProgress)
                        {
                            while (isAble)
                            {
                            }

                            // A waiting request re-signs with the token the refresher obtained and
                            // spends one attempt of its own loop resending.
                            message.RefreshSignature();
                            continue;
                        }

                        // Blocking re-sign-in, passing whether this request uses the access token;
                        // it runs outside the lock, so waiters are held by the flag, not the lock.
                        BackendReturnObject bro = BackEnd.Backend.NewFunctions.Player.ReSignInInternal(message.UsesAccessToken);
                        
                        // Cleared whether the re-sign-in succeeded or failed, which releases every
                        // waiting request.
                        isAble = false;
                        if (bro.IsSuccess())
                        {
                            // A successful refresh lifts any earlier block; the request is
                            // re-signed and sent again as the next attempt.
                            BackEnd.Backend.ErrorHandler.IsBlocked = false;
                            message.RefreshSignature();

                            continue;
                        }
                        else
                        {
                            // A failure whose message mentions refreshToken, or a device block,
                            // sets IsBlocked so later requests stop refreshing, and raises the
                            // other-device-login event.
                            if(bro.Message.Contains("refreshToken") || bro.IsDeviceBlockError())
                            {
                                BackEnd.Backend.ErrorHandler.IsBlocked = true;
                                BackEnd.Backend.ErrorHandler.OnOtherDeviceLoginDetectedError?.Invoke();
                            }
                            // A retryable re-sign-in failure spends another attempt; a
                            // non-retryable one falls through to break and returns the original
                            // bad-token result.
                            if (BackEnd.Backend.ErrorHandler.ShouldRetry(bro))
                            {
                                continue;
                            }
                        }
                        
                    }

                    break;
                }

                // Only the result left after the loop reaches the error handler and the request
                // log; intermediate attempts are not logged here.
                BackEnd.Backend.ErrorHandler.HandleError(returnBRO);

                BackEnd.Backend.GetRequestLogger().SendLogRequest(message, DateTime.Now, returnBRO.StatusCode, returnBRO.Message);

                BackEnd.Backend.GetCallbackDispatcher().Dispatch(() =>
                {
                    BackEnd.Backend.CompletedRequestCount++;
                    callback(returnBRO);
                });
            });
        }


        /// <summary>
        /// Blocking counterpart of SendRequestAsync with the same short-circuit and retry loop;
        /// unlike the async path it does not use isAble, and a successful refresh does not reset
        /// IsBlocked.
        /// </summary>
        internal override T SendRequest<T>(SignedRequest message, bool isDebugLog = true)
        {
            InitializeHttpClient(ref httpClient);
            BackEnd.Backend.RequestCount++;
            
            if (message.LastResult != null)
            {
                DebugLogging.Logger.LogResponse(message.ClientId, message.LastResult, message.Url);
                var dataReloadingError = new T
                {
                    StatusCode = message.LastResult.StatusCode,
                    ErrorCode = message.LastResult.ErrorCode,
                    Message = message.LastResult.Message
                };
                
                BackEnd.Backend.GetRequestLogger().SendLogRequest(message, DateTime.Now,
                    dataReloadingError.StatusCode, dataReloadingError.Message);

                // Counters are updated on the calling thread here, since no dispatcher is
                // involved.
                BackEnd.Backend.ReloadErrorCount++;
                return dataReloadingError;
            }

            T newBRO = default(T);
            for (int retry_count = 0; retry_count < BackEnd.Backend.ErrorHandler.RetryCount; retry_count++)
            {
                newBRO = SendMessageAsync<T>(message, isDebugLog).Result;

                if (BackEnd.Backend.ErrorHandler.ShouldRetry(newBRO))
                {
                    continue;
                }

                if (BackEnd.Backend.AppConfig.Config.autoRefreshToken && newBRO.IsBadAccessTokenError() && !BackEnd.Backend.ErrorHandler.IsBlocked)
                {   
                    BackendReturnObject bro = BackEnd.Backend.NewFunctions.Player.ReSignInInternal(message.UsesAccessToken);
                    
                    if (bro.IsSuccess())
                    {   
                        message.RefreshSignature();
                        continue;
                    }
                    else
                    {
                        if (bro.Message.Contains("refreshToken") || bro.IsDeviceBlockError())
                        {
                            BackEnd.Backend.ErrorHandler.IsBlocked = true;
                            BackEnd.Backend.ErrorHandler.OnOtherDeviceLoginDetectedError?.Invoke();
                        }
                        if (BackEnd.Backend.ErrorHandler.ShouldRetry(bro))
                        {
                            continue;
                        }
                    }
                }

                break;
            }

            BackEnd.Backend.ErrorHandler.HandleError(newBRO);

            BackEnd.Backend.GetRequestLogger().SendLogRequest(message, DateTime.Now, newBRO.StatusCode, newBRO.Message);
            BackEnd.Backend.CompletedRequestCount++;
            return newBRO;
        }   


        /// <summary>
        /// Performs a single HTTP exchange and never lets an exception escape; every outcome,
        /// including transport failures, becomes a T carrying a status, error code and message.
        /// </summary>
        private async Task<T> SendMessageAsync<T>(SignedRequest message, bool isDebugLog) where T : BackendReturnObject, new()
        {
            var returnBRO = new T();
            try
            {
                var httpRequestMessage = MakeRequestMessage(message);

                using (HttpResponseMessage response = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false))
                {
                    int statusCode = (int) response.StatusCode;
                    string result = string.Empty;
                    // The body is read for success and failure alike so that an error response's
                    // JSON can be parsed below.
                    if (response.Content != null)
                    {
                        using (Stream stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            result = reader.ReadToEnd();
                        }
                    }

                    // For a 2xx status the raw body string becomes ReturnValue and Message is
                    // fixed to "Success".
                    if (response.IsSuccessStatusCode)
                    {
                        returnBRO.StatusCode = statusCode;
                        returnBRO.Message = "Success";
                        returnBRO.ReturnValue = result;
                    }
                    else // failure
                    {
                        try
                        {
                            // With an empty error body, ReasonPhrase fills both ErrorCode and
                            // Message, falling back to the UnknonwError name when there is none.
                            if (string.IsNullOrEmpty(result))
                            {
                                returnBRO.StatusCode = statusCode;
                                var error = string.IsNullOrEmpty(response.ReasonPhrase) ? nameof(BackendErrorCode.UnknonwError) : response.ReasonPhrase;
                                returnBRO.ErrorCode = error;
                                returnBRO.Message = error;
                            }
                            else
                            {
                                // A non-empty error body is parsed as a JSON object and each known
                                // field overrides only when present:
                                // {"statusCode":"401","message":"x"} on an HTTP 400 gives
                                // StatusCode 401 and Message "x", with ErrorCode left unset.
                                var getValue = JObject.Parse(result);
                                returnBRO.StatusCode = statusCode;
                                if (getValue["statusCode"] != null)
                                {
                                    returnBRO.StatusCode = int.Parse(getValue["statusCode"].ToString());
                                }

                                if (getValue["errorCode"] != null)
                                {
                                    returnBRO.ErrorCode = getValue["errorCode"]?.ToString();
                                }

                                if (getValue["message"] != null)
                                {
                                    returnBRO.Message = getValue["message"]?.ToString();
                                }
                                
                                if (getValue["code"] != null)
                                {
                                    returnBRO.Code = getValue["code"]?.ToString();
                                }
                                
                                if (getValue["errorData"] != null)
                                {
                                    returnBRO.ErrorDataString = getValue["errorData"]?.ToString();
                                    // errorData is kept both as its raw JSON text and as a LitJson
                                    // object.
                                    returnBRO.ErrorData = JsonMapper.ToObject(getValue["errorData"]
                                        ?.ToString());
                                }

                                if (getValue["errorMessage"] != null)
                                {
                                    returnBRO.ErrorMessage = getValue["errorMessage"]?.ToString();
                                }
                            }
                        }
                        catch (Exception e)
                        {   
                            // Reached when the body is not a JSON object or statusCode is not an
                            // integer: the result is reset to 400 ResultParseError, with the body
                            // (or ReasonPhrase when empty) plus the exception message as Message.
                            returnBRO.Clear();
                            returnBRO.StatusCode = 400;
                            returnBRO.ErrorCode = nameof(BackendErrorCode.ResultParseError);
                            returnBRO.Message = result.Equals(string.Empty) ? response.ReasonPhrase : result;
                            returnBRO.Message += "\n" + e.Message;
                        }
                    }
                }
            }
            catch (TaskCanceledException e)
            {
                // HttpClient reports its own timeout as TaskCanceledException; mapping it to 408
                // lets callers tell timeouts from other transport failures.
                returnBRO.Clear();
                returnBRO.StatusCode = 408;
                returnBRO.Message = "timeout error (1). " + e.Message;
                returnBRO.ErrorCode = nameof(TaskCanceledException);
            }
            catch (HttpRequestException e)
            {
                returnBRO.Clear();
                returnBRO.StatusCode = 400;
                returnBRO.ErrorCode = nameof(HttpRequestException);
                returnBRO.Message = e.Message;
            }
            catch (AggregateException e)
            {
                // Classifies by inner exception the same way as the direct catches above; an
                // unknown inner type puts its type name in ErrorCode.
                returnBRO.Clear();

                if (e.InnerException == null)
                {
                    returnBRO.StatusCode = 400;
                    returnBRO.ErrorCode = nameof(BackendErrorCode.UnknonwError);
                    returnBRO.Message = e.Message;
                }
                else if (e.InnerException is TaskCanceledException)
                {
                    returnBRO.StatusCode = 408;
                    returnBRO.ErrorCode = nameof(TaskCanceledException);
                    returnBRO.Message = e.Message;
                }
                else if (e.InnerException is HttpRequestException)
                {
                    returnBRO.StatusCode = 400;
                    returnBRO.ErrorCode = nameof(HttpRequestException);
                    returnBRO.Message = e.Message;
                }
                else
                {
                    returnBRO.StatusCode = 400;
                    returnBRO.ErrorCode = e.InnerException.GetType().ToString();
                    returnBRO.Message = e.Message;
                }
            }
            catch (Exception e)
            {
                returnBRO.Clear();
                returnBRO.StatusCode = 400;
                returnBRO.Message = e.Message;
                returnBRO.ErrorCode = nameof(BackendErrorCode.ClientException);
            }
            finally
            {
                // Runs for every outcome, after the result fields are set, so the logged response
                // matches what the caller receives.
                if (isDebugLog)
                {
                    DebugLogging.Logger.LogResponse(message.ClientId, returnBRO, message.Url);
                }
            }

            return returnBRO;
        }


        /// <summary>
        /// Sends once with no retry, token refresh or error handler; the continuation reads
        /// task.Result, logs it, then dispatches the callback.
        /// </summary>
        internal override void SendRequestWithoutBroAsync(SignedRequest message, bool isHeaderContains, BackEnd.Backend.ResponseCallback callback)
        {
            InitializeHttpClient(ref httpClient);

            SendMessageWithoutBroAsync(message, isHeaderContains).ContinueWith((task) =>
            {
                var resultData = task.Result;
                BackEnd.Backend.GetRequestLogger().SendLogRequest(message, DateTime.Now, resultData.StatusCode, resultData.Message);
                BackEnd.Backend.GetCallbackDispatcher().Dispatch(() => { callback(resultData); });
            });
        }


        /// <summary>
        /// Blocking form: waits on the send and logs before returning the raw response.
        /// </summary>
        internal override ApiResponse SendRequestWithoutBro(SignedRequest message, bool isHeaderContains)
        {
            InitializeHttpClient(ref httpClient);

            var returnData = SendMessageWithoutBroAsync(message, isHeaderContains).Result;
            BackEnd.Backend.GetRequestLogger().SendLogRequest(message, DateTime.Now, returnData.StatusCode, returnData.Message);
            return returnData;
        }


        /// <summary>
        /// The status code and body text are always filled and headers only on request; any
        /// exception gives status 400 with the exception message and leaves JsonValue unset.
        /// </summary>
        private async Task<ApiResponse> SendMessageWithoutBroAsync(SignedRequest message, bool isHeaderContains)
        {
            ApiResponse returnBRO = new ApiResponse();

            try
            {
                var httpRequestMessage = MakeRequestMessage(message);

                using (HttpResponseMessage response = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false))
                {
                    int statusCode = (int) response.StatusCode;
                    string result = string.Empty;
                    if (response.Content != null)
                    {
                        using (Stream stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            result = reader.ReadToEnd();
                        }
                    }

                    if (isHeaderContains && response.Headers != null)
                    {
                        returnBRO.Headers = new Dictionary<string, string>();
                        foreach (var item in response.Headers)
                        {
                            // Header names are lowercased and only the first value of each header
                            // is kept.
                            returnBRO.Headers.Add(item.Key.ToLower(), item.Value.FirstOrDefault());
                        }
                    }

                    returnBRO.StatusCode = statusCode;
                    returnBRO.JsonValue = result;
                }
            }
            catch (Exception e)
            {
                returnBRO.StatusCode = 400;
                returnBRO.Message = e.Message;
            }

            return returnBRO;
        }

        /// <summary>
        /// On WebGL both actions run inline on the calling thread, since that platform gives no
        /// background threads to Task.Run; elsewhere task runs on a pool thread and after is
        /// dispatched when it finishes.
        /// </summary>
        internal override void SendTask(Action task, Action after)
        {
            if (BackEnd.Backend.AppConfig.Platform == PlatformKinds.PlatformKind.WebGL)
            {
                task();
                after();
                return;
            }
            
            Task.Run(() =>
            {
                task();
                BackEnd.Backend.GetCallbackDispatcher().Dispatch(after);
            });            
        }

        /// <summary>
        /// Maps the request's SecretKey, an HttpMethod2 value, to the matching HttpMethod; any
        /// other value throws ArgumentOutOfRangeException, which the catch-all blocks in the send
        /// methods turn into status 400.
        /// </summary>
        private HttpRequestMessage MakeRequestMessage(SignedRequest message)
        {
            HttpMethod httpMethod = null;
            switch (message.SecretKey)
            {
                case HttpMethod2.GET:
                    httpMethod = HttpMethod.Get;
                    break;
                case HttpMethod2.POST:
                    httpMethod = HttpMethod.Post;
                    break;
                case HttpMethod2.PUT:
                    httpMethod = HttpMethod.Put;
                    break;
                case HttpMethod2.DELETE:
                    httpMethod = HttpMethod.Delete;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            var requestMessage = new HttpRequestMessage(httpMethod, message.Url);
            // A Content-Type entry becomes the body as UTF-8 StringContent of Payload with that
            // media type, because Content-Type belongs to the content and not the request headers;
            // without one, no body is sent.
            foreach (var header in message.Parameters)
            {
                if (header.Key.Equals("Content-Type"))
                {
                    requestMessage.Content = new StringContent(message.Payload, Encoding.UTF8, header.Value);
                }
                else
                {
                    requestMessage.Headers.Add(header.Key, header.Value);
                }
            }

            return requestMessage;
        }
    }
}
