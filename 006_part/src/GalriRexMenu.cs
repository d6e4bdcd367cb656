/*
 * Adds editor menu commands that create or select a settings asset holding the app identifier and
 * a version string, and that open two web pages. Init loads the asset from Resources; if none is
 * found, CreateSettingAsset builds one and saves it under assetPath, otherwise the loaded asset's
 * fields are refreshed in place. Either way the result is kept in the static settings field and
 * selected in the Project window.
 */
using System;
using System.IO;
using BackEnd;
using BackEnd.Functions;
using UnityEditor;
using UnityEngine;

public class GalriRexMenu
{

    public static string assetDirectory = "Assets/GalriRex/Resources";
    /// <summary>
    /// Computed once when the class is initialised, so assigning assetDirectory later does not
    /// change assetPath.
    /// </summary>
    public static string assetPath = assetDirectory + "/GalriRexSettings.asset";

    public static GalriRexSettings settings;

    /// <summary>
    /// 에셋 파일이 생성 될수 있도록 경로 설정
    /// </summary>
    [MenuItem("GalriRex/Edit Settings")]
    private static void Init()
    {

        // Loading by bare name works because assetDirectory ends in a Resources folder.
        settings = (GalriRexSettings)Resources.Load("GalriRexSettings", typeof(GalriRexSettings));
        if (settings == null)
        {
            settings = CreateSettingAsset();
        }
        else
        {
            settings.packageName = Application.identifier;
            settings.Version = BackendUtils.__Version();
        }

        EditorUtility.FocusProjectWindow();
        Selection.activeObject = settings;

    }

    static GalriRexSettings CreateSettingAsset()
    {

        GalriRexSettings settings = ScriptableObject.CreateInstance<GalriRexSettings>();
        settings.packageName = Application.identifier;
        settings.Version = BackendUtils.__Version();

        // CreateAsset needs the folder to exist already; CreateDirectory also builds any missing
        // parent folders.
        if (!Directory.Exists(assetDirectory))
        {
            Directory.CreateDirectory(assetDirectory);
        }
        AssetDatabase.CreateAsset(settings, assetPath);
        AssetDatabase.SaveAssets();

        return settings;

    }

    static string GetHashString()
    {
        try
        {
            // Walks from the current activity to its package manager, reads the package's
            // signatures and logs each signature's hash code in hexadecimal; any exception from
            // these Java calls is caught and logged.
            AndroidJavaClass UnityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = UnityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject PackageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
            var packageName = currentActivity.Call<String>("getPackageName");
            var androidJavaObjects = PackageManager.Call<AndroidJavaObject>("getPackageInfo", packageName, 64).Get<AndroidJavaObject[]>("signatures");
            foreach (AndroidJavaObject i in androidJavaObjects)
            {
                Debug.LogError("signature hash = " + i.Call<Int32>("hashCode").ToString("X"));
            }

            return "";
        }
        catch (Exception e)
        {
            Debug.LogError("GetHashString " + e.ToString());
            return "";
        }

    }

    [MenuItem("GalriRex/Developer Page")]
    static void GoDeveloperPage()
    {
        Application.OpenURL("https://docs.galrirex.io/en/");
    }

    [MenuItem("GalriRex/Console Page")]
    static void GoConsolePage()
    {
        Application.OpenURL("https://console.global.galrirex.io/");
    }



}
