using System;
using ApiResponses;
using BackEnd.Bootstrap;
using BackEnd.Utils;
using BackendCallbacks;
using RequestBridge;
using UnityEngine;

namespace BackEnd
{
    /// <summary>
    /// The SDK's entry point: Initialize sets it up from a BackendCustomSetting and asks the
    /// server for the game's settings; it then holds the request sender, the callback dispatcher,
    /// the log sender, the error handler and the login state that the services use.
    /// </summary>
    public static partial class Backend
    {
        public delegate void BackendCallback(BackendReturnObject callback);
        public delegate void BackendCallback<T>(T callback) where T : BackendReturnObject;
        internal delegate void ResponseCallback(ApiResponse response);

        internal static BackendBootstrap AppConfig;
        public static readonly Functions.LocationProperties LocationProperties = Functions.LocationProperties.GetInstance;
        public static ErrorHandlerManager ErrorHandler => Utils.Singleton<ErrorHandlerManager>.GetInstance;

        public static bool IsInitialized { get; internal set; }
        public static bool IsLogin { get; internal set; }
        internal static bool NeedsElevation;
        internal static bool IsMultiCharacterLogin;
        internal static bool IsMultiAccountLogin;
        public static string UID { get; internal set; } = string.Empty;
        public static string PlayerInDate { get; internal set; } = string.Empty;
        public static string PlayerNickName { get; internal set; } = string.Empty;

        internal static int RequestCount;
        internal static int CompletedRequestCount;
        internal static int FailedRequestCount;
        internal static int ReloadErrorCount;

        private static GameObject host;
        private static BackendRequestBehaviour requestSender;
        private static InternalLogManager requestLogger;

        internal static BackendRequestBehaviour GetRequestSender() => requestSender;

        internal static CallbackDispatcher GetCallbackDispatcher() => Utils.Singleton<CallbackDispatcher>.GetInstance;

        internal static InternalLogManager GetRequestLogger() => requestLogger;

        /// <summary>The services' engines, which the public services forward to.</summary>
        internal static class NewFunctions
        {
            internal static readonly Functions.PlayerFunctions Player = Functions.PlayerFunctions.GetInstance;
        }

        /// <summary>The keys the chat connection is set up with: the current session's.</summary>
        internal static System.Collections.Generic.Dictionary<string, string> GetGalvovelChatSettings() =>
            new System.Collections.Generic.Dictionary<string, string>
            {
                { "access_token", Authentication.TokenStore.accessToken },
                { "uid", UID },
            };

        internal static string __Version() => typeof(Backend).Assembly.GetName().Version.ToString(3);

        /// <summary>
        /// Checks the settings, builds the request sender that setting.networkType names and sends
        /// the initialize request; the callback gets its answer (or the reason it was not sent)
        /// from the frame loop.
        /// </summary>
        public static void Initialize(BackendCustomSetting setting, BackendCallback<BackendReturnObject> callback)
        {
            try
            {
                if (setting == null)
                {
                    throw new ArgumentNullException(nameof(setting));
                }
                var config = new BackendBootstrap(setting);
                config.SetPlatform(config.Platform);
                config.Validate();
                AppConfig = config;
                Api.EndpointRegistry.ServerAddress = config.Config.serverAddress;
                if (!string.IsNullOrEmpty(config.Config.serverAddress))
                {
                    Api.EndpointRegistry.LogServerOverride = config.Config.serverAddress.TrimEnd('/') + "/log/v1";
                }

                if (host == null)
                {
                    host = new GameObject("GalriRexBackend");
                    host.AddComponent<Utils.DontDestroyOnLoadManager>();
                    host.AddComponent<CallbackUpdateManager>();
                }
                if (requestSender != null)
                {
                    UnityEngine.Object.Destroy(requestSender);
                    UnityEngine.Object.Destroy(requestLogger);
                }
                if (setting.networkType == NetworkType.HTTP_CLIENT)
                {
                    requestSender = host.AddComponent<BackendNetworking.HttpBackendClient>();
                    requestLogger = host.AddComponent<BackendLogging.BackendLogSender>();
                }
                else
                {
                    requestSender = host.AddComponent<BackendWebClient.WebRequestDispatcher>();
                    requestLogger = host.AddComponent<Utils.InternalLogUnityManager>();
                }
            }
            catch (Exception e)
            {
                var failed = new BackendReturnObject { StatusCode = 400, ErrorCode = nameof(BackendErrorCode.ClientException), Message = e.Message };
                callback(failed);
                return;
            }

            var request = RequestBuilders.RequestFactory.CreateInitRequest(Api.EndpointRegistry.Initialize);
            requestSender.SendRequestAsync<BackendReturnObject>(request, bro =>
            {
                IsInitialized = bro.IsSuccess();
                callback(bro);
            });
        }
    }
}
