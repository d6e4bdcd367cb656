/*
 * Sends the same per-request log headers as the Unity manager, but through one static HttpClient
 * shared by every instance. The constructor configures process-wide networking on first use: it
 * installs a certificate callback, sets ServicePointManager options, raises the thread pool
 * minimums and creates the client. SendLogRequest is fire-and-forget. It returns early for WebGL,
 * for disabled reporting or for an empty function name, then builds a PUT message that carries
 * only headers and waits up to one second for the response. Every error, including a timeout, is
 * caught and discarded.
 */
namespace BackendLogging
{
    using System;
    using System.Globalization;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Net.Security;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Threading.Tasks;

    using BackEnd;
    using BackEnd.Utils;

    /** BackEndLogSenderOnlyServer */
    internal class BackendLogSender : InternalLogManager
    {
        /** Method to intialize */
        public BackendLogSender()
            : base()
        {
            try
            {
                // With no app config, or on WebGL, nothing is set up and httpClient keeps its
                // current value, which may be null.
                if(Backend.AppConfig == null || Backend.AppConfig.Platform == PlatformKinds.PlatformKind.WebGL)
                {
                    return;
                }

                // httpClient is static, so the global settings below are applied only by the
                // constructor call that first finds it null.
                if(httpClient == null)
                {
                    // This callback is process-wide and accepts a certificate only when the
                    // handshake reported no SSL policy errors.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
                    System.Net.ServicePointManager.UseNagleAlgorithm = false;
                    System.Net.ServicePointManager.Expect100Continue = false;
                    System.Net.ServicePointManager.SetTcpKeepAlive(false, 0, 0);
                    // Allows at most eight concurrent connections per endpoint for every
                    // ServicePoint created afterwards.
                    System.Net.ServicePointManager.DefaultConnectionLimit = 8;
                    var workerThreads = 0;
                    var completionPortThreads = 0;
                    ThreadPool.GetMinThreads(out workerThreads, out completionPortThreads);
                        
                    // The thread pool minimums are raised to at least 16 each and never lowered;
                    // for example, current minimums of 4 and 32 become 16 and 32.
                    if(workerThreads < 16)
                    {
                        workerThreads = 16;
                    }

                    if(completionPortThreads < 16)
                    {
                        completionPortThreads = 16;
                    }

                    ThreadPool.SetMinThreads(workerThreads, completionPortThreads);

                    httpClient = new HttpClient();
                    httpClient.DefaultRequestHeaders.ExpectContinue = false;
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // Sets the allowed TLS versions to the three listed flags for all later
                    // connections in the process.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                }
            }
            catch(Exception e)
            {
                // A setup failure is only logged as a warning, so the sender is still constructed,
                // possibly without a client.
                DebugLogging.Logger.LogWarningMessage(string.Concat("Backend LogManager Exception : ",e.Message));
            }
        }

        private static HttpClient httpClient;

        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
            
        internal override void SendLogRequest(BackendRequests.SignedRequest requestClass, DateTime endTime, int statusCode, string errorMessage)
        {
            this.SendLogRequest(requestClass.ClientId, requestClass.Url, requestClass.CreatedAt, endTime, statusCode, errorMessage, requestClass.Signature);
        }
        
        /// <summary>
        /// Because this is async void, the caller cannot await it or observe its errors; it returns
        /// at the first await, and the rest runs on a pool thread.
        /// </summary>
        internal override async void SendLogRequest(string functionName, string url, DateTime beginTime, DateTime endTime, int statusCode, string errorMessage, string signature)
        {
            if(Backend.AppConfig.Platform == PlatformKinds.PlatformKind.WebGL)
            {
                return;
            }

            if(!Backend.AppConfig.Config.isSendLogReport)
            {
                return;
            }
        
            // Unlike the Unity manager, this sender drops the log entirely when the function name
            // is empty.
            if(string.IsNullOrEmpty(functionName))
            {
                return;
            }

            try
            {
                // Elapsed time is truncated to whole milliseconds, so 1250.9 ms is sent as 1250.
                var responseTime = (long)(endTime - beginTime).TotalMilliseconds;
                var beginTimeStr = beginTime.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture);
                var endTimeStr = endTime.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture);
            
                var request = new HttpRequestMessage(HttpMethod.Put, Api.EndpointRegistry.GetLogUrl);
                request.Headers.Add("sdk_log_version", Backend.AppConfig.SdkVersion);
                request.Headers.Add("sdk_log_client_app_id", Backend.AppConfig.Config.clientAppID);
                request.Headers.Add("sdk_log_nickName", RequestUtilities.RequestHelper.UrlEncode(Backend.PlayerNickName));
                if(string.IsNullOrEmpty(Backend.PlayerInDate))
                {
                    request.Headers.Add("sdk_log_userIndate", "0001-01-01T01:01:01.001Z");
                }
                else
                {
                    request.Headers.Add("sdk_log_userIndate", Backend.PlayerInDate);
                }
                request.Headers.Add("sdk_log_status_code", statusCode.ToString());
                // A null or empty error message is sent as an empty header value instead of being
                // encoded.
                request.Headers.Add("sdk_log_reason", string.IsNullOrEmpty(errorMessage) ? "" : RequestUtilities.RequestHelper.UrlEncode(errorMessage));
                request.Headers.Add("sdk_log_request_begin_timestamp", beginTimeStr);
                request.Headers.Add("sdk_log_request_end_timestamp", endTimeStr);
                request.Headers.Add("sdk_log_response_time", responseTime.ToString());
                request.Headers.Add("sdk_log_func_name", RequestUtilities.RequestHelper.UrlEncode(functionName));
                request.Headers.Add("sdk_log_request_url", RequestUtilities.RequestHelper.UrlEncode(url));
                
                if(!string.IsNullOrEmpty(signature))
                {
                    request.Headers.Add("sdk_log_signature", signature);
                }

                // The token cancels the send after one second, and the resulting cancellation
                // exception is caught below.
                var cts = new CancellationTokenSource();
                cts.CancelAfter(TimeSpan.FromSeconds(1));
                
                // The response is disposed right away without reading its status or body.
                using(var response = await BackendLogSender.httpClient.SendAsync(request, cts.Token).ConfigureAwait(false))
                {
                    
                }                    
            }
            catch(Exception)
            {
                
            }
        }
    }
}
