/*
 * Creates, deletes, lists and logs into characters of a multi-character account through signed
 * backend requests. Private builders validate arguments and produce a SignedRequest, or an error
 * request with status 400. Public sync and async overloads send the request and pass the result
 * through ProcessCharacterResponse. Selecting a character is the only flow that also stores
 * tokens, the session key, player identity and login flags, and writes them to LocalDataStore.
 * Create and select share device parameters from AddCommonParams, including the RSA public key
 * whose private half later decrypts the session secret.
 */
using System;
using System.Collections;
using Api;
using Authentication;
using BackendRequests;
using RequestUtilities;
using LitJson;
using BackEnd.Utils;
using Encryption;
using HttpMethods;
using LocalStorage;
using RsaKeys;
using static RequestBuilders.RequestFactory;

namespace BackEnd.Functions
{
    public class MultiCharacterCharacter : Singleton<MultiCharacterCharacter>
    {
        /// <summary>
        /// Uuid of the character logged in through SelectCharacter; it stays empty until a login
        /// response supplies one.
        /// </summary>
        internal string currentUuid = string.Empty;

        /// <summary>
        /// Location must already be loaded for creation, unlike selection, where it is optional.
        /// </summary>
        private SignedRequest CreateRequestCreatCharacter(string nickname)
        {
            var functionName = EndpointRegistry.CreateCharacter;

            try
            {
                if (!Backend.LocationProperties.IsLoadLocation)
                {
                    return CreateErrorRequest(functionName, 400,
                        "ValidationException",
                        "locationProperties is required for CreateCharacter. Load it first via Backend.LocationProperties.UpdateLocationProperties() or CustomizeLocationProperties().");
                }

                var paramDictionary = new Param();

                paramDictionary.Add("type", "customSignUp");
                paramDictionary.Add("nickname", nickname);
                // Device and key fields go in after type and nickname and before
                // locationProperties.
                AddCommonParams(paramDictionary);
                paramDictionary.Add("locationProperties", Backend.LocationProperties.CreateLocationParam());

                // Creation sends no path arguments; the character is identified only by the body
                // fields.
                return CreateAttachedTokenBodyRequest(functionName, paramDictionary.GetValue(), null);
            }
            catch (Exception exception)
            {
                return CreateErrorRequest(functionName, 400,
                    "BadRequestException", exception.Message);
            }
        }
        /// <summary>
        /// The creation response does not go through login handling, so no tokens or login flags
        /// change here.
        /// </summary>
        public BackendReturnObject CreateCharacter(string nickname)
        {
            return ProcessCharacterResponse(
                Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateRequestCreatCharacter(nickname), true));
        }
        public void CreateCharacter(string nickname, Backend.BackendCallback backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateRequestCreatCharacter(nickname),
                (afterCallback) => { backendCallback(ProcessCharacterResponse(afterCallback)); }, true);
        }
        /// <summary>
        /// Both ids are checked before any body is built, and the uuid check runs first, so an
        /// empty uuid is reported even if inDate is also empty.
        /// </summary>
        private SignedRequest CreateRequestDeleteCharacter(string uuid, string inDate)
        {
            var functionName = EndpointRegistry.DeleteCharacter;

            try
            {
                if (string.IsNullOrEmpty(uuid))
                {
                    return CreateErrorRequest(functionName, 400,
                        "ValidationException",
                        "uuid is null or empty");
                }
                if (string.IsNullOrEmpty(inDate))
                {
                    return CreateErrorRequest(functionName, 400,
                        "ValidationException",
                        "inDate is null or empty");
                }

                var paramDictionary = new Param();
                AddCommonParams(paramDictionary);

                // uuid and inDate go as path arguments in that order, while the body carries only
                // the device fields.
                return CreateAuthorizedBodyRequest<SortedList>(functionName, paramDictionary.GetValue(), new object[] { uuid, inDate });
            }
            catch (Exception exception)
            {
                return CreateErrorRequest(functionName, 400,
                    "BadRequestException", exception.Message);
            }
        }
        public BackendReturnObject DeleteCharacter(string uuid, string inDate)
        {
            return ProcessCharacterResponse(Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateRequestDeleteCharacter(uuid, inDate), true));
        }
        public void DeleteCharacter(string uuid, string inDate, Backend.BackendCallback backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateRequestDeleteCharacter(uuid, inDate),
                (afterCallback) => { backendCallback(ProcessCharacterResponse(afterCallback)); }, true);
        }
        /// <summary>
        /// One builder serves two endpoints: an empty tableName lists all characters, and a
        /// non-empty one fetches through GetCharacter with the table name as its path argument.
        /// </summary>
        private SignedRequest CreateRequestCharacterList(string tableName)
        {
            var functionName = EndpointRegistry.GetCharacterList;

            try
            {
                if (string.IsNullOrEmpty(tableName))
                {
                    return CreateAuthorizedRequest(functionName, null);
                }
                else
                {
                    // The reassignment happens before the request is created, so an exception in
                    // this branch is reported under the GetCharacter name.
                    functionName = EndpointRegistry.GetCharacter;
                    return CreateAuthorizedRequest(functionName, new object[] { tableName });
                }
            }
            catch (Exception exception)
            {
                return CreateErrorRequest(functionName, 400,
                    "BadRequestException", exception.Message);
            }
        }
        public BackendReturnObject GetCharacterList(string tableName)
        {
            return ProcessCharacterResponse(
                Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateRequestCharacterList(tableName), true));
        }
        public void GetCharacterList(string tableName, Backend.BackendCallback backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateRequestCharacterList(tableName),
                (afterCallback) => { backendCallback(ProcessCharacterResponse(afterCallback)); }, true);
        }
        /// <summary>
        /// Passing an empty string selects the list endpoint in CreateRequestCharacterList.
        /// </summary>
        public BackendReturnObject GetCharacterList()
        {
            return GetCharacterList(string.Empty);
        }
        public void GetCharacterList(Backend.BackendCallback backendCallback)
        {
            GetCharacterList(string.Empty, backendCallback);
        }
        /// <summary>
        /// Adds device fields to a request body, skipping fields that do not apply to the current
        /// app.
        /// </summary>
        private void AddCommonParams(Param param)
        {
            // app_id is sent only when the configured app id passes validation; otherwise the key
            // is left out.
            if(Backend.AppConfig.IsValidAppId())
            {
                param.Add("app_id", Backend.AppConfig.PackageName);
            }

            param.Add("os", Backend.AppConfig.Platform.ToString());
            param.Add("os_version", Backend.AppConfig.OsVersion);
            // The hash string is sent only on android; other platforms omit google_hash.
            if (Backend.AppConfig.Platform.Equals(PlatformKinds.PlatformKind.android))
            {
                param.Add("google_hash", Backend.AppConfig.HashString);
            }
            param.Add("device", Backend.AppConfig.DeviceModel);
            // Sends the PEM public key of the RsaCipher singleton; its private key decrypts
            // encryptedSecretKey in HandleMultiCharacterLoginResponse.
            param.Add("publicKey", Singleton<RsaCipher>.GetInstance.ExportPublicKeyPem());
        }
        /// <summary>
        /// Applies a successful login response to client state and returns a copy of the response,
        /// which becomes an error result if any step throws.
        /// </summary>
        private BackendReturnObject HandleMultiCharacterLoginResponse(BackendReturnObject response)
        {
            // The copy is taken before processing, so an exception changes only the returned
            // copy's status fields, while state already set before the throw is kept.
            var socketInfo = response.CloneJsonString() as BackendReturnObject;

            try
            {
                JsonData jsonData = response.GetJson();

                // Accepts fields both nested under "character" and at the top level of the
                // response.
                if (jsonData.ContainsKey("character"))
                {
                    jsonData = jsonData["character"];
                }

                //복호화
                var secretKey = Singleton<RsaCipher>.GetInstance.DecryptWithPrivateKey(jsonData["encryptedSecretKey"].ToString());

                //세션
                RequestHelper.SetSessionKey(Singleton<AesCipher>.GetInstance.Encrypt(secretKey));

                //로그인 토큰 값 
                TokenStore.accessToken = jsonData["accessToken"].ToString();
                TokenStore.refreshToken = jsonData["refreshToken"].ToString();

                // A successful character login clears any blocked state held by the error handler.
                Backend.ErrorHandler.IsBlocked = false;

                //자동로그인 셋팅
                Singleton<LocalDataStore>.GetInstance.SetValue("access_token", TokenStore.accessToken);
                Singleton<LocalDataStore>.GetInstance.SetValue("refresh_token", TokenStore.refreshToken);
                Singleton<LocalDataStore>.GetInstance.Save();

                //InDate 저장
                if (jsonData.ContainsKey("inDate"))
                {
                    // A present but null inDate still resets PlayerInDate to empty instead of
                    // keeping a value from an earlier login.
                    Backend.PlayerInDate = jsonData["inDate"] != null ? jsonData["inDate"].ToString() : string.Empty;
                }
                else
                {
                    Backend.PlayerInDate = string.Empty;
                }
                //닉네임 저장
                if (jsonData.ContainsKey("nickname"))
                {
                    Backend.PlayerNickName = jsonData["nickname"] != null ? jsonData["nickname"].ToString() : string.Empty;
                }
                else
                {
                    Backend.PlayerNickName = string.Empty;
                }
                //UID 저장
                if (jsonData.ContainsKey("uid") && jsonData["uid"] != null)
                {
                    Backend.UID = jsonData["uid"].ToString();
                }
                else if (jsonData.ContainsKey("couponUID") && jsonData["couponUID"] != null)
                {
                    Backend.UID = jsonData["couponUID"].ToString();
                }
                else
                {
                    Backend.UID = string.Empty;
                }
                //캐릭터 UUID 저장
                if (jsonData.ContainsKey("uuid"))
                {
                    currentUuid = jsonData["uuid"] != null ? jsonData["uuid"].ToString() : string.Empty;
                }
                else
                {
                    currentUuid = string.Empty;
                }
                //자동로그인 셋팅
                Singleton<LocalDataStore>.GetInstance.SetValue("character_uuid", currentUuid);
                Singleton<LocalDataStore>.GetInstance.SetValue("character_in_date", Backend.PlayerInDate);
                Singleton<LocalDataStore>.GetInstance.Save();

                //로그인 상태 변수
                Backend.IsLogin = true;
                Backend.IsMultiCharacterLogin = true;
                Backend.IsMultiAccountLogin = false;
                Backend.NeedsElevation = false;
            }
            catch (Exception exception)
            {
                // Parse or decryption failures are reported as ClientException with status 400,
                // with the exception type and message in the text.
                socketInfo.StatusCode = 400;
                socketInfo.ErrorCode = "ClientException";
                socketInfo.Message = string.Format("response process error\nexception type : {0}\nexception message : {1}",
                        exception.GetType(), exception.Message);
            }

            return socketInfo;
        }

        /// <summary>
        /// Used by the sync select path: a failed response is returned unchanged and only a success
        /// is processed.
        /// </summary>
        private BackendReturnObject NormalizeMultiCharacterLoginResponse(BackendReturnObject response)
        {
            if (!response.IsSuccess())
            {
                return response;
            }

            var socketInfo = HandleMultiCharacterLoginResponse(response);

            return socketInfo;
        }

        /// <summary>
        /// Async counterpart of the normalize step: a failure goes straight to the callback, and a
        /// success is processed in a sender task before the callback runs.
        /// </summary>
        private void ConnectSocketAfterTokenSave(
            BackendReturnObject response, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            if (!response.IsSuccess())
            {
                backendCallback(response);
            }
            else
            {
                BackendReturnObject socketInfo = null;
                // The first delegate does the processing and the second delivers socketInfo, so
                // the callback sees the value set by the first.
                Backend.GetRequestSender().SendTask(() =>
                {
                    socketInfo = HandleMultiCharacterLoginResponse(response);
                }, () =>
                {
                    backendCallback(socketInfo);
                });
            }
        }
        /// <summary>
        /// Same uuid-before-inDate validation as delete, but the request goes out with the attached
        /// token rather than as an authorized body request.
        /// </summary>
        private SignedRequest CreateRequestSelectCharacter(string uuid, string inDate)
        {
            var functionName = EndpointRegistry.LoginCharacter;

            try
            {
                if (string.IsNullOrEmpty(uuid))
                {
                    return CreateErrorRequest(functionName, 400,
                        "ValidationException",
                        "uuid is null or empty");
                }
                if (string.IsNullOrEmpty(inDate))
                {
                    return CreateErrorRequest(functionName, 400,
                        "ValidationException",
                        "inDate is null or empty");
                }

                var paramDictionary = new Param();
                AddCommonParams(paramDictionary);
                // Location is added only when it has already been loaded; without it the login
                // request is still sent.
                if (Backend.LocationProperties.IsLoadLocation)
                {
                    paramDictionary.Add("locationProperties", Backend.LocationProperties.CreateLocationParam());
                }

                return CreateAttachedTokenBodyRequest(functionName, paramDictionary.GetValue(), new object[] { uuid, inDate });
            }
            catch (Exception exception)
            {
                return CreateErrorRequest(functionName, 400,
                    "BadRequestException", exception.Message);
            }
        }

        /// <summary>
        /// Login handling runs before the message rewrite, so ProcessCharacterResponse also sees
        /// ClientException results from failed processing.
        /// </summary>
        public BackendReturnObject SelectCharacter(string uuid, string inDate)
        {
            var taskResult = Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateRequestSelectCharacter(uuid, inDate), true);

            return ProcessCharacterResponse(NormalizeMultiCharacterLoginResponse(taskResult));
        }

        /// <summary>
        /// The async chain is send, then token save and state update, then message rewrite, then
        /// the caller's callback.
        /// </summary>
        public void SelectCharacter(string uuid, string inDate, Backend.BackendCallback backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateRequestSelectCharacter(uuid, inDate), (afterCallback) =>
            {
                ConnectSocketAfterTokenSave(afterCallback, (afterSaveToken) =>
                {
                    backendCallback(ProcessCharacterResponse(afterSaveToken));
                });
            }, true);
        }

        /// <summary>
        /// Rewrites the messages of two known errors in place and returns the same object. For
        /// example, status 400 with UndefinedAccountParameterException gets the elevation hint and
        /// returns at once.
        /// </summary>
        internal static BackendReturnObject ProcessCharacterResponse(BackendReturnObject bro)
        {
            if (bro.StatusCode == 400
                && bro.ErrorCode == "UndefinedAccountParameterException")
            {
                bro.Message = "Account information does not exist. The account needs to be elevated. Call Backend.BMember.Elevate to elevate the account.";
                return bro;
            }

            // Matches only when status, error code and message text all agree; a null message is
            // skipped before Contains is called.
            if (bro.StatusCode == 403
                && bro.ErrorCode == "ForbiddenException"
                && bro.Message != null && bro.Message.Contains("Forbidden character API not available for this game"))
            {
                bro.Message = "This project does not use multi character. Please change the project to multi character in the GALVOVEL console.";
            }

            return bro;
        }
    }
}
