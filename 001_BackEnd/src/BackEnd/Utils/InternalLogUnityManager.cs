/*
 * Reports the outcome of a backend request to a log endpoint from Unity, sending timing, status,
 * player and request details as headers on a PUT UnityWebRequest built without a body. The
 * SignedRequest overload unpacks the request and forwards to the string overload. That overload
 * skips WebGL builds and apps with log reporting turned off, then calls SendWebLogRequest. If that
 * direct call throws, the same call is queued once through the callback dispatcher, and every
 * failure is swallowed so a logging error does not propagate to the caller.
 */
namespace BackEnd.Utils
{
    using System;
    using System.Globalization;

    using LitJson;
    
    using UnityEngine.Networking;

    using BackEnd;

    /** Unity 환경에서 BackEnd LogManager */
    public class InternalLogUnityManager : InternalLogManager
    {
        internal override void SendLogRequest(BackendRequests.SignedRequest requestClass, DateTime endTime, int statusCode, string errorMessage)
        {
            // ClientId is passed as the function name and CreatedAt as the begin time.
            this.SendLogRequest(requestClass.ClientId, requestClass.Url, requestClass.CreatedAt, endTime, statusCode, errorMessage, requestClass.Signature);
        }
        
        internal override void SendLogRequest(string functionName, string url, DateTime beginTime, DateTime endTime, int statusCode, string errorMessage, string signature)
        {
            try
            {
                if(Backend.AppConfig.Platform == PlatformKinds.PlatformKind.WebGL)
                {
                    return;
                }

                if(!Backend.AppConfig.Config.isSendLogReport)
                {
                    return;
                }

                try
                {
                    this.SendWebLogRequest(functionName, url, beginTime, endTime, statusCode, errorMessage, signature);
                }
                catch
                {
                    // The retry runs inside the dispatched action with its own empty catch, so a
                    // second failure is dropped without any further retry.
                    Backend.GetCallbackDispatcher().Dispatch(() => { try { this.SendWebLogRequest(functionName, url, beginTime, endTime, statusCode, errorMessage, signature); } catch { } });
                }
            }
            catch
            {
            }
        }
            
        /// <summary>
        /// Builds and starts the request but does not wait for it; completion is seen only through
        /// the completed callback.
        /// </summary>
        internal void SendWebLogRequest(string functionName, string url, DateTime beginTime, DateTime endTime, int statusCode, string errorMessage, string signature)
        {
            var req = new UnityWebRequest(Api.EndpointRegistry.GetLogUrl, "PUT");

            try
            {
                //총시간 계산
                var responseTime = (long)(endTime - beginTime).TotalMilliseconds;

                // 시간
                var beginTimeStr = beginTime.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture);
                // Both timestamps use the invariant culture with milliseconds and the UTC offset,
                // so their text does not vary with device locale.
                var endTimeStr = endTime.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture);
                
                req.SetRequestHeader("sdk_log_version", BackEnd.Backend.AppConfig.SdkVersion);
                req.SetRequestHeader("sdk_log_client_app_id", BackEnd.Backend.AppConfig.Config.clientAppID);
                // Free-text values such as nickname, reason, function name and URL are URL-encoded
                // before going into headers, while the version, app id, status and timestamps are
                // set as they are.
                req.SetRequestHeader("sdk_log_nickName", RequestUtilities.RequestHelper.UrlEncode(BackEnd.Backend.PlayerNickName));
                // When the player's InDate is null or empty, a fixed timestamp string is sent so
                // the header is always present.
                if(string.IsNullOrEmpty(BackEnd.Backend.PlayerInDate))
                {
                    req.SetRequestHeader("sdk_log_userIndate", "0001-01-01T01:01:01.001Z");
                }
                else
                {
                    req.SetRequestHeader("sdk_log_userIndate", BackEnd.Backend.PlayerInDate);
                }
                
                req.SetRequestHeader("sdk_log_status_code", statusCode.ToString());
                req.SetRequestHeader("sdk_log_reason", RequestUtilities.RequestHelper.UrlEncode(errorMessage));
                req.SetRequestHeader("sdk_log_request_begin_timestamp", beginTimeStr);
                req.SetRequestHeader("sdk_log_request_end_timestamp", endTimeStr);
                req.SetRequestHeader("sdk_log_response_time", responseTime.ToString());
                req.SetRequestHeader("sdk_log_func_name", RequestUtilities.RequestHelper.UrlEncode(functionName));
                req.SetRequestHeader("sdk_log_request_url", RequestUtilities.RequestHelper.UrlEncode(url));

                // The signature header is added only when one was supplied.
                if(!string.IsNullOrEmpty(signature))
                {
                    req.SetRequestHeader("sdk_log_signature", signature);
                }
                
                req.SetRequestHeader("Content-Type", "application/json");
                req.SetRequestHeader("Accept", "application/json");
                req.SetRequestHeader("Authorization", "Bearer token");
                
                // UnityWebRequest.timeout is in seconds, so the log call is abandoned after one
                // second.
                req.timeout = 1;

                // The completed handler disposes the request when it finishes, whether it
                // succeeded or failed; this method has already returned by then.
                req.SendWebRequest().completed += asyncOperation =>
                {
                    req.Dispose();
                };
            }
            catch
            {
                // Disposes the request when setup fails and rethrows, so SendLogRequest can fall
                // back to the dispatcher.
                req.Dispose();
                throw;
            }
        }
    }
}
