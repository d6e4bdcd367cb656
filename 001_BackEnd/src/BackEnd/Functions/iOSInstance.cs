/*
 * Mirrors the Android wrapper for iOS, forwarding device-token registration, token deletion and
 * night-push consent to Backend.NewFunctions.PushNotification.IOS. The main difference is that
 * registering a token also takes an isDevelopment value, which is passed through unchanged. No
 * method adds state or checks.
 */
using BackEnd.Utils;

namespace BackEnd.Functions
{
    public class iOSInstance : Singleton<iOSInstance>
    {
        public BackendReturnObject DeleteDeviceToken()
            => Backend.NewFunctions.PushNotification.IOS.DeleteNotification();

        public void DeleteDeviceToken(Backend.BackendCallback callback)
            => Backend.NewFunctions.PushNotification.IOS.DeleteNotification(afterCallback => callback(afterCallback));

        /// <summary>
        /// The isDevelopment parameter has the same name as its type. It is forwarded to
        /// ActiveNotification together with deviceToken exactly as given.
        /// </summary>
        public BackendReturnObject PutDeviceToken(string deviceToken, isDevelopment isDevelopment)
            => Backend.NewFunctions.PushNotification.IOS.ActiveNotification(deviceToken, isDevelopment);

        public void PutDeviceToken(string deviceToken, isDevelopment isDevelopment, Backend.BackendCallback callback)
            => Backend.NewFunctions.PushNotification.IOS.ActiveNotification(deviceToken, isDevelopment, afterCallback => callback(afterCallback));

        public BackendReturnObject AgreeNightPushNotification(bool isAgree)
            => Backend.NewFunctions.PushNotification.IOS.EnableNightPushNotification(isAgree);

        public void AgreeNightPushNotification(bool isAgree, Backend.BackendCallback callback)
            => Backend.NewFunctions.PushNotification.IOS.EnableNightPushNotification(isAgree, afterCallback => callback(afterCallback));
    }
}
