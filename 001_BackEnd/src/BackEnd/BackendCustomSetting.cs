using BackEnd;

namespace BackEnd
{
    /// <summary>
    /// 백엔드 서버에 접속하기 전 커스텀으로 설정할 수 있는 정보들
    /// </summary>
    public class BackendCustomSetting
    {
        /// <summary>
        /// Clone and the GalriRexSettings constructor both copy every field by hand, so a new
        /// field has to be added to both or it is silently dropped.
        /// </summary>
        public string clientAppID; //clientAppId 변수 값입니다. (BackEnd SDK에서는 이 변수를 clientAppID로 명명합니다.)
        public string signatureKey; //appSignatureKey 변수 값입니다. (BackEnd SDK에서는 이 변수를 signatureKey로 명명합니다.)
        public string functionAuthKey; //function 사용시 필요한 인증 key 값입니다.
        public bool isSendLogReport = true;    //서버에서 발생하거나 crash가 발생할 시 log report 를 전송 할 수 있도록, 로그 수집 여부입니다. 기본값으로 true값을 주되, 로그 수집이 원치 않는 경우 false를 주시면 됩니다.
        
        
        internal bool IsInternalOnly = false;
        public NetworkType networkType = NetworkType.UNITY_WEB_REQUEST;    //네트워크 타입입니다.
        public bool autoRefreshToken = true;   //기본값은 true 입니다.토큰 만료 후 백엔드 Request를 수행시, 토큰을 자동으로 재발급한 후 백엔드 Request를 1회 수행합니다.
        public bool retryWhenClientRequestFailError = true;    //Client Request Fail Error 발생시에 같은 Request를 재시도합니다.
        public bool retryWhenServerError = true;    //Server Message가 RetryError인 경우 같은 Request를 재시도합니다.
        public bool initFailWhenDeviceIdUnknown = true;    //deviceId 값이 unkown으로 초기화 시도할 때 실패하게됩니다. false시에는 unknown으로 초기화 시도 가능합니다.
        public bool autoLoadLocationProperties = true;    //백엔드 초기화시에 LocationProperties 정보를 자동으로 조회합니다. LocationBasedAPI 조회시에 디바이스 위치권한 요청시간이 오래 걸려서 requestTimeOut 이 발생하는 경우가 있어서 추가된 기능입니다.
        public bool waitUntilInitializeFinish = false;    //true인 경우에만 백엔드 초기화를 기다리는 메소드를 사용할 수 있습니다.
        /// <summary>
        /// 0 turns the timeout retry off; as a uint it cannot go negative.
        /// </summary>
        public uint timeOutSec = 100;    //timeout이후 재시도를 하는 옵션입니다. 0은 비활성화 상태입니다.
        public bool useAsyncPoll = true;    //백엔드 Request 옵션 중 Poll, Poll_List, DetailInfoAsync에 사용하면 백엔드에서 데이터를 전송하는 동안 blocking을 회피하고 다른 동작을 할 수 있도록 멀티 스레드로 실행시켜 주는 옵션입니다.(발급된 requestKey를 통해 동기화 가능)
        /// <summary>
        /// Base address (scheme, host, port) that every backend service is reached at instead of
        /// its own host; empty keeps the game backend's hosts.
        /// </summary>
        public string serverAddress = string.Empty;
        /// <summary>
        /// The match-making server as host:port instead of the game backend's; empty keeps it.
        /// </summary>
        public string matchServerAddress = string.Empty;
        /// <summary>The notification (socket.io) server's address instead of the game backend's; empty keeps it.</summary>
        public string notificationServerAddress = string.Empty;
        /// <summary>Writes each request's result to the Unity log.</summary>
        public bool IsDebugLogEnabled = false;

        /// <summary>
        /// Copies every setting field one by one so the caller's instance and the copy can change
        /// independently afterwards.
        /// </summary>
        internal BackendCustomSetting Clone()
        {
            var settings = new BackendCustomSetting();

            settings.clientAppID = clientAppID;
            settings.signatureKey = signatureKey;
            settings.functionAuthKey = functionAuthKey;
            settings.isSendLogReport = isSendLogReport;
            
            settings.IsInternalOnly = IsInternalOnly;
            settings.networkType = networkType;

            settings.autoLoadLocationProperties = autoLoadLocationProperties;
            settings.waitUntilInitializeFinish = waitUntilInitializeFinish;
            settings.useAsyncPoll = useAsyncPoll;
            settings.autoRefreshToken = autoRefreshToken;
            settings.retryWhenClientRequestFailError = retryWhenClientRequestFailError;
            settings.retryWhenServerError = retryWhenServerError;
            settings.initFailWhenDeviceIdUnknown = initFailWhenDeviceIdUnknown;
            settings.timeOutSec = timeOutSec;
            settings.serverAddress = serverAddress;
            settings.matchServerAddress = matchServerAddress;
            settings.notificationServerAddress = notificationServerAddress;
            settings.IsDebugLogEnabled = IsDebugLogEnabled;

            return settings;
        }

        public BackendCustomSetting() { }
        
        /// <summary>
        /// Builds settings from the asset, but IsInternalOnly, networkType and useAsyncPoll are
        /// always fixed here and never read from the asset.
        /// </summary>
        internal BackendCustomSetting(GalriRexSettings scriptableObject)
        {
            clientAppID = scriptableObject.clientAppID;
            signatureKey = scriptableObject.signatureKey;
            functionAuthKey = scriptableObject.functionAuthKey;
            isSendLogReport = scriptableObject.sendLogReport;

            // Always false when built from the asset, whatever the asset holds.
            IsInternalOnly = false;
            networkType = NetworkType.UNITY_WEB_REQUEST;
            
            autoLoadLocationProperties = scriptableObject.autoLoadLocationProperties;
            waitUntilInitializeFinish = scriptableObject.waitUntilInitializeFinish;
            // Always true when built from the asset; only a settings object built in code can turn
            // it off.
            useAsyncPoll = true;
            autoRefreshToken = scriptableObject.autoRefreshToken;
            retryWhenClientRequestFailError = scriptableObject.retryWhenClientRequestFailError;
            retryWhenServerError = scriptableObject.retryWhenServerError;
            timeOutSec = scriptableObject.timeOutSec;
        }
    }
}
