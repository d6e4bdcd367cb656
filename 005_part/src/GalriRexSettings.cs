/*
 * Sets a settings asset's defaults in its constructor: each assigned flag to true and timeOutSec
 * to 100.
 */
using UnityEngine;

public partial class GalriRexSettings : ScriptableObject
{
    /// <summary>
    /// Serialized values from a saved asset replace these defaults after construction.
    /// </summary>
    public GalriRexSettings()
    {
        isAllPlatform = true;
        sendLogReport = true;
        timeOutSec = 100;
        autoRefreshToken = true;
        retryWhenClientRequestFailError = true;
        retryWhenServerError = true;
        retryWhenBadSignatureError = true;
        initFailWhenDeviceIdUnknown = true;
    }
}
