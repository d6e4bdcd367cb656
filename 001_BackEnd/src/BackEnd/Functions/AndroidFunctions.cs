/*
 * Reads an app hash from an Android Java plugin through Unity's Java bridge when the configured
 * platform is Android, and keeps it in a static field that GetGoogleHash returns. Any failure is
 * logged instead of thrown, and the hash then stays an empty string.
 */
using BackEnd.Utils;
using System;

namespace BackEnd.Functions
{
    /// <summary>
    /// AndroidFunctions는 Android Application에서만 활용되는 함수 모듈 모음입니다.
    /// </summary>
    public sealed class AndroidFunctions : BackEnd.Utils.Singleton<AndroidFunctions>
    {
        /// <summary>
        /// Static, so the value is shared by every instance of the class. It stays empty on other
        /// platforms and whenever the plugin returns nothing usable.
        /// </summary>
        static string googleHash = String.Empty;

        public AndroidFunctions():base()
        {
            try
            {
                // On other platforms the Java bridge is not touched at all and the hash keeps its
                // empty initial value.
                if (Backend.AppConfig.Platform != PlatformKinds.PlatformKind.android)
                {
                    return;
                }

                // The using blocks dispose the Java class and activity references as soon as the
                // hash and plugin version have been read.
                using (var player = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var activity = player.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity"))
                using (var commonUtil = new UnityEngine.AndroidJavaClass("io.galrirex.unity.Utils.CommonUtil"))
                {
                    string hash = commonUtil.CallStatic<string>("getAppHash", activity);
                    // Newlines are stripped before the checks below, so a value made only of line
                    // breaks is treated as empty.
                    hash = hash.Replace("\n", ""); 
                    // Empty values and values starting with ERROR are logged as errors and not
                    // stored. Only other values replace the hash.
                    if (string.IsNullOrEmpty(hash))
                    {
                        DebugLogging.Logger.LogErrorMessage("Backend Util GoogleAppHash. Value is Empty");
                    }
                    else if (hash.StartsWith("ERROR"))
                    {
                        DebugLogging.Logger.LogErrorMessage("Backend Util GoogleAppHash. Error Occured.\n" + hash);
                    }
                    else
                    {
                        googleHash = hash;
                        DebugLogging.Logger.LogMessage("Android AppHash has get!!");
                    }

                    // The plugin version is read and logged whether or not the hash was accepted.
                    string pluginVersion = commonUtil.CallStatic<string>("getVersion");
                    DebugLogging.Logger.LogMessage("Backend Android Plugin's version : " + pluginVersion);
                }
            }catch(Exception e)
            {
                // Any exception from the Java bridge ends up here and is logged, so constructing
                // the instance does not throw.
                DebugLogging.Logger.LogErrorMessage("Backend Util Android AAR Issue : " + e.Message);
            }
        }

        /// <summary>
        /// google AppHash를 반환합니다.
        /// </summary>
        /// <returns></returns>
        public string GetGoogleHash()
        {
            // Returns an empty string until a valid hash has been read.
            return googleHash;
        }
    }
}
