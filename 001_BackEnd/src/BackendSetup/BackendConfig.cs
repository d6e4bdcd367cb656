/*
 * Holds backend client configuration in process-wide static fields. ApplySettings copies values
 * from a GalriRexSettings object and works out CurrentPlatform from the Unity runtime platform.
 * ValidateSettings then checks the required fields, and two of those checks depend on that
 * platform. ApplySettings never assigns OsVersion, DeviceModel or HashString, so they must be set
 * directly before ValidateSettings can pass.
 */
using System;

namespace BackendSetup
{
    internal class BackendConfig
    {
        /// <summary>
        /// None (0) is the field default, so CurrentPlatform reads None until ApplySettings has
        /// parsed the platform.
        /// </summary>
        internal enum PlatformType
        {
            None = 0,
            android = 1,
            Ios = 2,
            windows = 3,
            macos = 4,
            linux = 5,
            Editor = 6,
        }

        internal static string ClientAppId;
        internal static string SignatureKey;
        internal static string FunctionAuthKey;
        internal static string PackageName;
        internal static string OsVersion;
        internal static string AuxiliaryKey;
        internal static string DeviceModel;
        internal static string HashString;
        internal static string PendingText;
        internal static PlatformType CurrentPlatform;

        /// <summary>
        /// These initial values only last until ApplySettings runs, because it overwrites each of
        /// these flags from the settings object.
        /// </summary>
        internal static bool IsAllPlatform;
        internal static bool SendLogReport = false;
        internal static bool RateCountActive;
        internal static bool InitFailWhenDeviceIdUnknown;
        internal static bool AutoLoadLocationProperties;
        internal static bool AutoRefreshToken = true;
        internal static bool RetryWhenClientRequestFail = true;
        internal static bool RetryWhenServerError = true;
        internal static bool RetryWhenBadSignature = true;

        /// <summary>
        /// A null settings object throws instead of keeping the defaults, and a repeat call
        /// replaces every value the earlier call assigned.
        /// </summary>
        internal static void ApplySettings(GalriRexSettings settings)
        {
            if (settings == null)
            {
                throw new System.Exception("Please Edit the Baceknd Settings");
            }

            ClientAppId = settings.clientAppID; 
            SignatureKey = settings.signatureKey;
            PackageName = settings.packageName;
            IsAllPlatform = settings.isAllPlatform;
            FunctionAuthKey = settings.functionAuthKey;
            SendLogReport = settings.sendLogReport;
            RateCountActive = settings.rateCountActive;
            AutoRefreshToken = settings.autoRefreshToken;
            RetryWhenClientRequestFail = settings.retryWhenClientRequestFailError;
            RetryWhenServerError = settings.retryWhenServerError;
            RetryWhenBadSignature = settings.retryWhenBadSignatureError;
            InitFailWhenDeviceIdUnknown = settings.initFailWhenDeviceIdUnknown;
            AutoLoadLocationProperties = settings.autoLoadLocationProperties;

            // The platform name is lowercased so ParsePlatform can compare exact strings; for
            // example, IPhonePlayer becomes "iphoneplayer" and maps to Ios.
            CurrentPlatform = ParsePlatform(UnityEngine.Application.platform.ToString().ToLower());
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first empty value, so each call reports one
        /// problem. Call this after ApplySettings: with CurrentPlatform still None, a package name
        /// is demanded.
        /// </summary>
        internal static void ValidateSettings()
        {
            if (string.IsNullOrEmpty(ClientAppId))
            {
                throw new System.Exception("clientAppId is empty");
            }
            if (string.IsNullOrEmpty(SignatureKey))
            {
                throw new System.Exception("appSignatureKey is empty");
            }
            if (string.IsNullOrEmpty(OsVersion))
            {
                throw new System.Exception("osVersion is empty");
            }
            if (string.IsNullOrEmpty(DeviceModel))
            {
                throw new System.Exception("deviceModel is empty");
            }
            if (NeedsPackageName() && string.IsNullOrEmpty(PackageName))
            {
                throw new System.Exception("packageName is empty"); 
            }
            if (CurrentPlatform.Equals(PlatformType.android) && string.IsNullOrEmpty(HashString))
            {
                throw new System.Exception("hashString is empty");
            }

        }

        /// <summary>
        /// Input must already be lowercase, since the comparisons are exact. All three editor names
        /// collapse into Editor, and the Windows player plus three WSA variants collapse into
        /// windows. Any other name throws.
        /// </summary>
        private static PlatformType ParsePlatform(string platformName)
        {
            if (platformName.Equals("android"))
            {
                return PlatformType.android;
            }
            else if (platformName.Equals("iphoneplayer"))
            {
                return PlatformType.Ios;
            }
            else if (platformName.Equals("windowseditor") || platformName.Equals("linuxeditor") || platformName.Equals("osxeditor"))
            {
                return PlatformType.Editor;
            }
            else if (platformName.Equals("windowsplayer") || platformName.Equals("wsaplayerx86") || platformName.Equals("wsaplayerx64") || platformName.Equals("wsaplayerarm"))
            {
                return PlatformType.windows;
            }
            else if (platformName.Equals("osxplayer"))
            {
                return PlatformType.macos;
            }
            else if(platformName.Equals("linuxplayer"))
            {
                return PlatformType.linux;
            }

            throw new System.Exception(string.Format("Fail To Check OS Setting\n{0}", "platform: " + platformName));
        }

        /// <summary>
        /// Gives false for windows, linux and Editor, and true for android, Ios, macos and None.
        /// </summary>
        internal static bool NeedsPackageName()
        {
            if (CurrentPlatform.Equals(PlatformType.windows) || CurrentPlatform.Equals(PlatformType.linux) || CurrentPlatform.Equals(PlatformType.Editor))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
