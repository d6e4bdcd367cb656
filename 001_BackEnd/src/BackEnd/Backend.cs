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
        public delegate void TempNoticeCallback(string notice);

        /// <summary>
        /// Assigned only after the settings pass Validate; stays null until the first valid
        /// Initialize.
        /// </summary>
        internal static BackendBootstrap AppConfig;
        public static Functions.LocationProperties LocationProperties => Functions.LocationProperties.GetInstance;
        public static ErrorHandlerManager ErrorHandler => BackEnd.Utils.Singleton<ErrorHandlerManager>.GetInstance;

        /// <summary>
        /// Set only by the answer to the initialize request.
        /// </summary>
        public static bool IsInitialized { get; internal set; }
        public static bool IsLogin { get; internal set; }
        internal static bool NeedsElevation;
        internal static bool IsMultiCharacterLogin;
        internal static bool IsMultiAccountLogin;
        /// <summary>
        /// Empty until a login fills it.
        /// </summary>
        public static string UID { get; internal set; } = string.Empty;
        public static string PlayerInDate { get; internal set; } = string.Empty;
        public static string PlayerNickName { get; internal set; } = string.Empty;

        internal static int RequestCount;
        internal static int CompletedRequestCount;
        internal static int FailedRequestCount;
        internal static int ReloadErrorCount;

        /// <summary>
        /// Created once; later Initialize calls reuse it.
        /// </summary>
        private static GameObject host;
        private static BackendRequestBehaviour requestSender;
        private static InternalLogManager requestLogger;
        private static CDNRequestManager fileDownloader;

        /// <summary>
        /// Null until Initialize has built it.
        /// </summary>
        internal static BackendRequestBehaviour GetRequestSender() => requestSender;

        internal static CallbackDispatcher GetCallbackDispatcher() => BackEnd.Utils.Singleton<CallbackDispatcher>.GetInstance;

        internal static InternalLogManager GetRequestLogger() => requestLogger;

        /// <summary>Downloads files (content charts, notices) from the CDN.</summary>
        internal static CDNRequestManager GetFileDownloader() => fileDownloader;

        /// <summary>The services' engines, which the public services forward to.</summary>
        internal static class NewFunctions
        {
            internal static Functions.PlayerFunctions Player => Functions.PlayerFunctions.GetInstance;
            internal static Functions.PlayerTable PlayerTable => Functions.PlayerTable.GetInstance;
            internal static Functions.ReceiptFunctions Receipt => Functions.ReceiptFunctions.GetInstance;
            internal static Functions.DataTableFunction DataTable => Functions.DataTableFunction.GetInstance;
            internal static Functions.FriendFunctions Friend => Functions.FriendFunctions.GetInstance;
            internal static Functions.MailFunctions Mail => Functions.MailFunctions.GetInstance;
            internal static Functions.RandomLookupFunctions RandomLookup => Functions.RandomLookupFunctions.GetInstance;
            internal static Functions.AnnouncementFunctions Announcement => Functions.AnnouncementFunctions.GetInstance;
            internal static Functions.GameCashFunctions GameCash => Functions.GameCashFunctions.GetInstance;
            internal static Functions.EventFunctions Event => Functions.EventFunctions.GetInstance;
            internal static Functions.UtilFunctions Utils => Functions.UtilFunctions.GetInstance;
            internal static Functions.PushNotificationFunctions PushNotification => Functions.PushNotificationFunctions.GetInstance;
            internal static Functions.PlayerMailFunctions PlayerMail => Functions.PlayerMailFunctions.GetInstance;
            internal static Functions.RefundFunctions Refund => Functions.RefundFunctions.GetInstance;
            internal static Functions.CouponFunction Coupon => Functions.CouponFunction.GetInstance;
            internal static Functions.GameLogFunction GameLog => Functions.GameLogFunction.GetInstance;
            internal static Functions.FunctionFunctions Function => Functions.FunctionFunctions.GetInstance;
            internal static Functions.DirectMessageFunctions DirectMessage => Functions.DirectMessageFunctions.GetInstance;
            internal static Functions.InquiryFunctions Inquiry => Functions.InquiryFunctions.GetInstance;
            internal static Functions.PolicyFunctions Policy => Functions.PolicyFunctions.GetInstance;
            internal static Functions.ProbabilityTableFunctions ProbabilityTable => Functions.ProbabilityTableFunctions.GetInstance;
            internal static Functions.GuildFunctions Guild => Functions.GuildFunctions.GetInstance;
            internal static Functions.LeaderboardFunctions Leaderboard => Functions.LeaderboardFunctions.GetInstance;
        }

        // The public services, under the names their requests are labelled with.
        public static Functions.BackendMember BMember => Functions.BackendMember.GetInstance;
        public static Functions.BPlayerData PlayerData => Functions.BPlayerData.GetInstance;
        public static Functions.BChart Chart => Functions.BChart.GetInstance;
        public static Functions.CDNFunctions CDN => Functions.CDNFunctions.GetInstance;
        public static Functions.BProbability Probability => Functions.BProbability.GetInstance;
        public static Functions.BRandomInfo RandomInfo => Functions.BRandomInfo.GetInstance;
        public static Functions.BSocial Social => Functions.BSocial.GetInstance;
        public static Functions.BFriend Friend => Functions.BFriend.GetInstance;
        public static Functions.BMessage Message => Functions.BMessage.GetInstance;
        public static Functions.BUpgradePost UPost => Functions.BUpgradePost.GetInstance;
        public static Functions.BCoupon Coupon => Functions.BCoupon.GetInstance;
        public static Functions.BReceipt Receipt => Functions.BReceipt.GetInstance;
        public static Functions.BRefund Refund => Functions.BRefund.GetInstance;
        public static Functions.LegacyGameCash TBC => Functions.LegacyGameCash.GetInstance;
        public static Functions.BNotice Notice => Functions.BNotice.GetInstance;
        public static Functions.BEvent Event => Functions.BEvent.GetInstance;
        public static Functions.BPolicy Policy => Functions.BPolicy.GetInstance;
        public static Functions.BQuestion Question => Functions.BQuestion.GetInstance;
        public static Functions.BFunction Function => Functions.BFunction.GetInstance;
        public static Functions.BLog GameLog => Functions.BLog.GetInstance;
        public static Functions.BackendUtils Utils => Functions.BackendUtils.GetInstance;
        public static Functions.BMultiCharacter Multi => Functions.BMultiCharacter.GetInstance;
        public static Functions.CloudSave CloudSave => Functions.CloudSave.GetInstance;
        public static Functions.PushNotificationFunctions PushNotification => Functions.PushNotificationFunctions.GetInstance;
        public static Functions.ProbabilityTableFunctions ProbabilityTable => Functions.ProbabilityTableFunctions.GetInstance;
        public static Functions.RTNotification Notification => Functions.RTNotification.GetInstance;
        public static Functions.BGuild Guild => Functions.BGuild.GetInstance;
        public static Functions.BGameData GameData => Functions.BGameData.GetInstance;
        public static Functions.UnionRank URank => Functions.UnionRank.GetInstance;
        public static Functions.GroupLeaderboardFunctions Leaderboard => Functions.GroupLeaderboardFunctions.GetInstance;
        public static Functions.GroupFunctions Group => Functions.GroupFunctions.GetInstance;
        public static RealTime.GameChat Chat => RealTime.GameChat.GetInstance;
        public static Tcp.GameMatchFunctions Match => Tcp.GameMatchFunctions.GetInstance;

        /// <summary>The keys the chat connection is set up with: the current session's.</summary>
        internal static System.Collections.Generic.Dictionary<string, string> GetGalvovelChatSettings() =>
            new System.Collections.Generic.Dictionary<string, string>
            {
                { "access_token", Authentication.TokenStore.accessToken },
                { "uid", UID },
            };

        /// <summary>
        /// Checks the settings, builds the request sender that setting.networkType names and sends
        /// the initialize request; the callback gets its answer (or the reason it was not sent)
        /// from the frame loop.
        /// </summary>
        public static void Initialize(BackendCustomSetting setting, BackendCallback<BackendReturnObject> callback)
        {
            // Every failure before the request is sent goes to the callback as a 400
            // ClientException; none reaches the caller.
            try
            {
                if (setting == null)
                {
                    // Thrown so that a null setting takes the same path and reaches the callback.
                    throw new ArgumentNullException(nameof(setting));
                }
                var config = new BackendBootstrap(setting);
                config.SetPlatform(config.Platform);
                config.Validate();
                // A setting that fails Validate leaves the previous configuration in place.
                AppConfig = config;
                // The saved login (tokens, guest id) is read back with the app's signature key.
                BackEnd.Utils.Singleton<LocalStorage.LocalDataStore>.GetInstance.Load(config.Config.signatureKey);
                BackEnd.Utils.Singleton<LocalStorage.LocalDataStore>.GetInstance.LogLoadSuccess();
                // Assigned even when empty, so re-initializing with no address clears an earlier
                // one.
                Api.EndpointRegistry.ServerAddress = config.Config.serverAddress;
                if (!string.IsNullOrEmpty(config.Config.serverAddress))
                {
                    // TrimEnd drops a trailing slash, so "host/" and "host" both give
                    // "host/log/v1".
                    Api.EndpointRegistry.LogServerOverride = config.Config.serverAddress.TrimEnd('/') + "/log/v1";
                }
                Api.EndpointRegistry.NotificationServerAddress = config.Config.notificationServerAddress;
                if (!string.IsNullOrEmpty(config.Config.matchServerAddress))
                {
                    // The value is "host:port". Without a ':' match[1] throws, and ushort.Parse
                    // throws on text or on numbers above 65535; both end in the catch.
                    var match = config.Config.matchServerAddress.Split(':');
                    Api.EndpointRegistry.MatchMakingHostOverride = match[0];
                    // The port range is narrowed to that one port.
                    Api.EndpointRegistry.PortRangeStart = Api.EndpointRegistry.PortRangeEnd = ushort.Parse(match[1]);
                }

                if (host == null)
                {
                    host = new GameObject("GalriRexBackend");
                    host.AddComponent<BackEnd.Utils.DontDestroyOnLoadManager>();
                    host.AddComponent<CallbackUpdateManager>();
                }
                // On re-initialization the old sender and logger are destroyed, so the host keeps
                // one of each.
                if (requestSender != null)
                {
                    UnityEngine.Object.Destroy(requestSender);
                    UnityEngine.Object.Destroy(requestLogger);
                }
                // Any value other than HTTP_CLIENT selects the Unity web request sender.
                if (setting.networkType == NetworkType.HTTP_CLIENT)
                {
                    requestSender = host.AddComponent<BackendNetworking.HttpBackendClient>();
                    requestLogger = host.AddComponent<BackendLogging.BackendLogSender>();
                    fileDownloader = new CDNRequestManagerByHttp();
                }
                else
                {
                    requestSender = host.AddComponent<BackendWebClient.WebRequestDispatcher>();
                    requestLogger = host.AddComponent<BackEnd.Utils.InternalLogUnityManager>();
                    fileDownloader = new CDNRequestManagerByUnity();
                }
            }
            catch (Exception e)
            {
                var failed = new BackendReturnObject { StatusCode = 400, ErrorCode = nameof(BackendErrorCode.ClientException), Message = e.Message };
                callback(failed);
                // Nothing is sent, and IsInitialized keeps its value.
                return;
            }

            // Reached only after setup succeeded, so requestSender is set by now.
            var request = RequestBuilders.RequestFactory.CreateInitRequest(Api.EndpointRegistry.Initialize);
            requestSender.SendRequestAsync<BackendReturnObject>(request, bro =>
            {
                // Follows the latest answer: a failed re-initialization sets it false even after
                // an earlier success.
                IsInitialized = bro.IsSuccess();
                // Called after the flag is set, so the callback sees the new state.
                callback(bro);
            });
        }
    }
}
