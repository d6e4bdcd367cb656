/*
 * Collects the device, platform and app identity that backend initialization needs, together with
 * a private copy of the custom settings. The constructor fills every field from Unity's SystemInfo
 * and Application and maps the runtime platform name to a PlatformKind through ParsePlatform.
 * SetPlatform can then replace the platform and overwrite the hash string and package name for
 * Android or iOS. Validate throws on the first missing value, and whether it demands the package
 * name or the hash string depends on the platform held when it runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BackEnd.Bootstrap {
    internal class BackendBootstrap
    {
        /// <summary>
        /// A clone of the settings passed to the constructor, so later edits to the caller's object
        /// do not reach this instance.
        /// </summary>
        internal BackEnd.BackendCustomSetting Config;
        internal string PackageName; // clientApk

        internal string HashString; // clientHashKey

        internal string DeviceModel; // DeviceModel
        internal string DeviceId;    // gamerUuid
        internal string OsVersion; // OSVersion
        internal global::PlatformKinds.PlatformKind Platform;
        internal string SdkVersion; // sdk version
        /// <summary>
        /// The constructor starts this list with the single entry "base".
        /// </summary>
        internal List<string> Categories;

        /// <summary>
        /// 서버에서 사용하는 해시키값 설정
        /// </summary>
        /// <param name="type"></param>
        internal void SetPlatform(global::PlatformKinds.PlatformKind type)
        {
            Platform = type;

            // Only android and ios overwrite HashString and PackageName; any other type changes
            // Platform alone and keeps the values the constructor set.
            if (type == global::PlatformKinds.PlatformKind.android)
            {
                HashString = "YOUR_ANDROID_HASH_KEY";
                PackageName = "com.example.fulltester";
            }
            // Clears HashString, which Validate only demands on Android.
            if (type == global::PlatformKinds.PlatformKind.ios)
            {
                HashString = String.Empty;
                PackageName = "com.example.fulltester";
            }
        }

        public BackendBootstrap(BackEnd.BackendCustomSetting backendCustomSettings)
        {
            Categories = new List<string>();
            this.Config = backendCustomSettings.Clone();
            DeviceModel = SystemInfo.deviceModel;
            DeviceId = SystemInfo.deviceUniqueIdentifier;
            OsVersion = SystemInfo.operatingSystem;
            // The platform name is lowercased first, which lets the case-sensitive "android" check
            // in ParsePlatform match; for example RuntimePlatform.Android becomes "android" and
            // maps to PlatformKind.android.
            Platform = ParsePlatform(Application.platform.ToString().ToLower());
            PackageName = Application.identifier;
            SdkVersion = BackEnd.Functions.UtilFunctions.__Version();
            // Starts empty, so on Android Validate throws "hashString is empty" until
            // SetPlatform(android) supplies a hash string.
            HashString = String.Empty;
            Categories.Add("base");

            // An empty or null device id falls back to a fixed value, so DeviceId is never empty
            // after construction.
            if (string.IsNullOrEmpty(DeviceId)) {
                DeviceId = "noDeviceId";
            }

            // Runs after the empty check, so a WebGL build always reports the same fixed device id
            // whatever SystemInfo returned.
            if (Platform == global::PlatformKinds.PlatformKind.WebGL) {
                DeviceId = "webglDev";
            }
        }

        /// <summary>
        /// Expects a lowercased name; the first match wins, and any name not listed here falls back
        /// to Editor.
        /// </summary>
        internal global::PlatformKinds.PlatformKind ParsePlatform(string str)
        {
            // Compared with case, unlike the other branches, so it relies on the caller having
            // lowercased the name.
            if (str.Equals("android"))
            {
                return global::PlatformKinds.PlatformKind.android;
            }

            if (str.Equals("iphoneplayer", StringComparison.InvariantCultureIgnoreCase))
            {
                return global::PlatformKinds.PlatformKind.ios;
            }

            if (str.Equals("windowseditor", StringComparison.InvariantCultureIgnoreCase) ||
                str.Equals("linuxeditor", StringComparison.InvariantCultureIgnoreCase) ||
                str.Equals("osxeditor", StringComparison.InvariantCultureIgnoreCase))
            {
                return global::PlatformKinds.PlatformKind.Editor;
            }

            if (str.Equals("windowsplayer", StringComparison.InvariantCultureIgnoreCase) ||
                str.Equals("wsaplayerx86", StringComparison.InvariantCultureIgnoreCase) ||
                str.Equals("wsaplayerx64", StringComparison.InvariantCultureIgnoreCase) ||
                str.Equals("wsaplayerarm", StringComparison.InvariantCultureIgnoreCase))
            {
                return global::PlatformKinds.PlatformKind.windows;
            }

            if (str.Equals("osxplayer", StringComparison.InvariantCultureIgnoreCase))
            {
                return global::PlatformKinds.PlatformKind.macos;
            }

            if (str.Equals("linuxplayer", StringComparison.InvariantCultureIgnoreCase))
            {
                return global::PlatformKinds.PlatformKind.linux;
            }

            if (str.Equals("webglplayer", StringComparison.InvariantCultureIgnoreCase))
            {
                return global::PlatformKinds.PlatformKind.WebGL;
            }

            //Editor
            return global::PlatformKinds.PlatformKind.Editor;
        }

        /// <summary>
        /// clientAppId, signatureKey, OS, deviceModel, platform 이 유무 확인
        /// </summary>
        internal void Validate()
        {
            // Checks run in this order and only the first failure is thrown; the app id and
            // signature key come from the cloned Config, the rest from this object's own fields.
            if (string.IsNullOrEmpty(Config.clientAppID))
            {
                throw new Exception("clientAppId is empty");

            }
            else if (string.IsNullOrEmpty(Config.signatureKey))
            {
                throw new Exception("appSignatureKey is empty");

            }
            else if (string.IsNullOrEmpty(OsVersion))
            {
                throw new Exception("osVersion is empty");

            }
            else if (string.IsNullOrEmpty(DeviceModel))
            {
                throw new Exception("deviceModel is empty");

            }
            else if (RequiresPackageName() && string.IsNullOrEmpty(PackageName))
            {
                throw new Exception("packageName is empty");

            }
            //Publish (Android Only)
            else if (Platform.Equals(global::PlatformKinds.PlatformKind.android) && string.IsNullOrEmpty(HashString))
            {
                // Reached only on Android with an empty hash string, for example when
                // SetPlatform(android) was never called after construction.
                throw new Exception("hashString is empty");
            }
        }

        /// <summary>
        /// True whenever a package name is set, whatever the platform; RequiresPackageName decides
        /// whether its absence matters to Validate.
        /// </summary>
        internal bool IsValidAppId() => !string.IsNullOrEmpty(PackageName);

        internal bool RequiresPackageName()
        {
            // Windows, Linux and Editor may run without a package name; every other platform kind,
            // such as ios, android, macos or WebGL, needs one.
            if (Platform.Equals(global::PlatformKinds.PlatformKind.windows) ||
                Platform.Equals(global::PlatformKinds.PlatformKind.linux) ||
                Platform.Equals(global::PlatformKinds.PlatformKind.Editor))
            {
                return false;
            }

            return true;
        }
    }

}
