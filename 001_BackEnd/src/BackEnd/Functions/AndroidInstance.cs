/*
 * Forwards push-notification device-token and night-push consent calls to
 * Backend.NewFunctions.PushNotification.Android and adds no logic or state of its own. Each
 * operation comes in a pair: one form returns the BackendReturnObject directly, and the other
 * hands the result to a caller-supplied callback through a lambda that passes it along unchanged.
 */
using BackEnd.Utils;

namespace BackEnd.Functions
{
    public class AndroidInstance : Singleton<AndroidInstance>
    {
        public BackendReturnObject DeleteDeviceToken()
            => Backend.NewFunctions.PushNotification.Android.DeleteNotification();

        /// <summary>
        /// A null callback is not checked here; the lambda would throw NullReferenceException only
        /// when the underlying call invokes it.
        /// </summary>
        public void DeleteDeviceToken(Backend.BackendCallback callback)
            => Backend.NewFunctions.PushNotification.Android.DeleteNotification(afterCallback => callback(afterCallback));

        public BackendReturnObject PutDeviceToken(string deviceToken)
            => Backend.NewFunctions.PushNotification.Android.ActiveNotification(deviceToken);

        public void PutDeviceToken(string deviceToken, Backend.BackendCallback callback)
            => Backend.NewFunctions.PushNotification.Android.ActiveNotification(deviceToken, afterCallback => callback(afterCallback));

        public BackendReturnObject AgreeNightPushNotification(bool isAgree)
            => Backend.NewFunctions.PushNotification.Android.EnableNightPushNotification(isAgree);

        public void AgreeNightPushNotification(bool isAgree, Backend.BackendCallback callback)
            => Backend.NewFunctions.PushNotification.Android.EnableNightPushNotification(isAgree, afterCallback => callback(afterCallback));
    }
}
