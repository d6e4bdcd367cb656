using UnityEngine;

/// <summary>
/// The settings asset's fields: what BackendCustomSetting and BackendSetup.BackendConfig read
/// from it.
/// </summary>
public partial class GalriRexSettings : ScriptableObject
{
    public string clientAppID;
    public string signatureKey;
    public string functionAuthKey;
    public string packageName;
    // The SDK version, stamped by the editor menu (GalriRexMenu) with packageName.
    public string Version;
    public bool isAllPlatform;
    public bool sendLogReport;
    public bool rateCountActive;
    public uint timeOutSec;
    public bool autoRefreshToken;
    public bool retryWhenClientRequestFailError;
    public bool retryWhenServerError;
    public bool retryWhenBadSignatureError;
    public bool initFailWhenDeviceIdUnknown;
    public bool autoLoadLocationProperties;
    public bool waitUntilInitializeFinish;
}
