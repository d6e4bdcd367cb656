namespace DebugLogging
{
    using BackEnd;
    
    using UnityEngine;

    using LitJson;
    
    /// <summary>
    /// Production Log Output
    /// </summary>
    internal static class Logger
    {
        /// <summary>
        /// Debug Log
        /// </summary>
        /// <param name="message"></param>
        public static void LogInfo(string message)
        {
            Debug.Log(message);
        }

        /// <summary>
        /// Debug Log
        /// </summary>
        /// <param name="bro"></param>
        public static void LogReturnObject(BackendReturnObject bro)
        {
            Debug.Log(bro);
        }
        
        /// <summary>
        /// 요청 결과 로그
        /// </summary>
        /// <param name="request"></param>
        /// <param name="bro"></param>
        public static void LogRequestResult(ApiRequests.ApiRequest request, BackendReturnObject bro)
        {
            // The request's Query is what gets logged as the function name.
            LogResponse(request.Query, bro, request.Url());
        }

        /// <summary>
        /// 요청 결과 로그
        /// </summary>
        /// <param name="request"></param>
        /// <param name="bro"></param>
        public static void LogRequestDetail(BackendRequests.SignedRequest request, BackendReturnObject bro)
        {
            // This only logs when IsDebugLogEnabled is set, even though LogInfo itself logs
            // unconditionally.
            if(Backend.AppConfig.Config.IsDebugLogEnabled)
            {
                var successOrNot = bro.IsSuccess() ? "Success" : "Failed";
                var extraLog = string.Empty;
                // The elapsed time runs from CreatedAt to the moment of this log call, so it
                // includes any time spent after the response arrived.
                LogInfo(string.Format("{0}{1}({2}ms) : {3}\n{4}", request.ClientId, extraLog, (System.DateTime.Now - request.CreatedAt).TotalMilliseconds, successOrNot, bro));
            }
        }

        /// <summary>
        /// Debug Log
        /// </summary>
        /// <param name="message"></param>
        public static void LogMessage(string message)
        {
            // Only the debug helpers check IsDebugLogEnabled. Warnings and errors are always
            // written.
            if(Backend.AppConfig.Config.IsDebugLogEnabled)
            {
                Debug.Log(message);
            }
        }
        
        /// <summary>
        /// Debug Log
        /// </summary>
        /// <param name="functionName"></param>
        /// <param name="bro"></param>
        /// <param name="requestUrl"></param>
        public static void LogResponse(string functionName, BackendReturnObject bro, string requestUrl = "")
        {
            // When debug logging is off, bro is never formatted.
            if(Backend.AppConfig.Config.IsDebugLogEnabled)
            {
                var successOrNot = bro.IsSuccess() ? "Success" : "Failed";

                var extraLog = string.Empty;
                LogInfo(string.Format("{0}{1} : {2}\n{3}", functionName, extraLog, successOrNot, bro));
            }
        }
        
        /// <summary>
        /// Warning Log
        /// </summary>
        /// <param name="message"></param>
        /// <summary>
        /// Logs a call's result like LogResponse; a request that already held its error was logged
        /// when it was handed to the sender, so it is not logged twice.
        /// </summary>
        public static void PollCallEvent(string functionName, BackendReturnObject bro, bool hasExceptionEntry)
        {
            if (!hasExceptionEntry)
            {
                LogResponse(functionName, bro);
            }
        }

        public static void LogWarningMessage(string message)
        {
            Debug.LogWarning(message);
        }

        /// <summary>
        /// Error Log
        /// </summary>
        /// <param name="message"></param>
        public static void LogErrorMessage(string message)
        {
            Debug.LogError(message);
        }

        /// <summary>
        /// Error Log
        /// </summary>
        /// <param name="bro"></param>
        public static void LogErrorObject(BackendReturnObject bro)
        {
            Debug.LogError(bro);
        }
    }
}
