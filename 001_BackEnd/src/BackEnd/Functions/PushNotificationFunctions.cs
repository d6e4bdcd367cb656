/*
 * Groups the Android and iOS push singletons under one object for platform-specific push calls.
 */
using BackEnd.Utils;

namespace BackEnd.Functions
{
    public class PushNotificationFunctions : Singleton<PushNotificationFunctions>
    {
        public AndroidPushFunction Android { get; private set; }
        public IOSPushFunction IOS { get; private set; }

        /// <summary>
        /// Stores each platform singleton once at construction, so both properties point to the
        /// shared instances.
        /// </summary>
        public PushNotificationFunctions()
        {
            Android = Singleton<AndroidPushFunction>.GetInstance;
            IOS = Singleton<IOSPushFunction>.GetInstance;
        }
    }
}
