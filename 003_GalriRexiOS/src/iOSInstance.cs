/*
 * Wraps two native iOS push functions linked into the app binary: InitializeIos activates the push
 * token and records success in a static flag, and GetDeviceToken reads the token, using that flag
 * only to choose its error message.
 */
using System;
using System.Runtime.InteropServices;

namespace GalriRex.iOS
{
    /// <summary>
    ///     iOS에서의 푸시 정보를 다룹니다.
    /// </summary>
    public static class iOSInstance
    {
        /// <summary>
        /// Stays false until InitializeIos completes without an exception.
        /// </summary>
        private static bool isInitialized;

        [DllImport("__Internal")]
        private static extern void activePushTokenByBackend();

        [DllImport("__Internal")]
        private static extern string getTokenByBackend();

        public static void InitializeIos()
        {
            try
            {
                activePushTokenByBackend();
            }
            catch (Exception e)
            {
                isInitialized = false;
                // The new exception carries the native error only as message text, not as an inner
                // exception.
                throw new Exception("InitializeIos activePushTokenByBackend Failed : " + e);
            }

            isInitialized = true;
        }

        /// <summary>
        ///     서버에서 발급받은 푸시용 토큰을 가지고 옵니다.
        /// </summary>
        /// <returns>서버에서 발급받은 푸시용 토큰</returns>
        /// <exception cref="Exception">호출시 예외 발생</exception>
        public static string GetDeviceToken()
        {
            var deviceToken = string.Empty;

            try
            {
                deviceToken = getTokenByBackend();
            }
            catch (Exception e)
            {
                // If initialization never succeeded, the message names both native calls.
                if (isInitialized)
                    throw new Exception("GetTokenByBackend Failed : " + e);
                throw new Exception("GetTokenByBackend and ActivePushTokenByBackend Failed : " + e);
            }

            return deviceToken;
        }
    }
}
