using LitJson;
using BackEnd.Utils;
using System;
using System.Collections;

namespace BackEnd.Functions
{
    /// <summary>
    /// 여러 캐릭터를 가진 계정의 가입, 로그인, 정보 변경, 탈퇴 기능을 제공하는 클래스
    /// </summary>
    public class MultiCharacterAccount : Singleton<MultiCharacterAccount>
    {
        private BackendRequest MultiCharacterAccount_ConfirmCustomPasswordParam(string customGamerPassword)
        {
            try
            {
                Param param = new Param();
                param.Add("customGamerPassword", customGamerPassword);
                // This request is authorized, so it needs a logged-in session.
                return RequestFactory.CreateAuthorizedRequest<SortedList>(Endpoints.MultiCharacterConfirmCustomPassword, param.GetValue(), null);
            }
            catch (Exception e)
            {
                // Any exception while building the parameters becomes a 400 BadRequestException
                // request, so the send call reports it as an ordinary failed response.
                return RequestFactory.CreateErrorRequest(Endpoints.MultiCharacterConfirmCustomPassword, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// <para>
        /// 회원의 비밀번호가 정확한지 확인합니다.
        /// </para>
        /// <para>confirmCustomPassword</para>
        /// </summary>
        /// <param name="customGamerPassword">최대 50자까지 가능, 20자 초과 시 비밀번호 암호화 비활성화</param>
        public BackendReturnObject ConfirmCustomPassword(string customGamerPassword)
        {
            BackendRequest request = MultiCharacterAccount_ConfirmCustomPasswordParam(customGamerPassword);
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(request, true);
        }

        ///<summary>
        /// <para>
        /// 회원의 비밀번호가 정확한지 확인합니다.
        /// </para>
        /// <para>confirmCustomPassword</para>
        ///</summary>
        ///<param name="customGamerPassword">최대 50자까지 가능, 20자 초과 시 비밀번호 암호화 비활성화</param>
        /// <param name="backendCallback">비동기 호출 후 수행될 콜백 메서드</param>
        public void ConfirmCustomPassword(string customGamerPassword, Backend.BackendCallback backendCallback)
        {
            BackendRequest request = MultiCharacterAccount_ConfirmCustomPasswordParam(customGamerPassword);
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(request, (afterCallback) =>
            {
                // The result is passed to the caller's callback unchanged.
                backendCallback(afterCallback);
            }, true);
        }

        private BackendRequest MultiCharacterAccount_FindAccountIdParam(string emailAddress)
        {
            try
            {
                Param param = new Param();
                param.Add("email", emailAddress);
                // The gamerType value is sent exactly as written. The email and password update
                // builders send a different literal.
                param.Add("gamerType", "account");
                // This request is created without authorization, so it can be made before login.
                return RequestFactory.CreateAuthorizedBodyRequest(Endpoints.MultiCharacterFindAccountId, param.GetValue());
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(Endpoints.MultiCharacterFindAccountId, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// 아이디 찾기를 하기 위해 사용합니다. 인증 메일을 통해 유저의 계정을 반환합니다.
        /// <para>findAccountId</para>
        /// </summary>
        /// <param name="emailAddress">가입 시 입력한 이메일</param>
        public BackendReturnObject FindAccountId(string emailAddress)
        {
            BackendRequest request = MultiCharacterAccount_FindAccountIdParam(emailAddress);
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(request, true);
        }

        ///<summary>
        /// 아이디 찾기를 하기 위해 사용합니다. 인증 메일을 통해 유저의 계정을 반환합니다.
        /// <para>findAccountId</para>
        ///</summary>
        ///<param name="emailAddress">가입 시 입력한 이메일</param>
        /// <param name="backendCallback">비동기 호출 후 수행될 콜백 메서드</param>
        public void FindAccountId(string emailAddress, Backend.BackendCallback backendCallback)
        {
            BackendRequest request = MultiCharacterAccount_FindAccountIdParam(emailAddress);
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(request, (afterCallback) =>
            {
                backendCallback(afterCallback);
            }, true);
        }

        private BackendRequest MultiCharacterAccount_ResetPasswordParam(string customGamerId, string emailAddress)
        {
            try
            {
                Param param = new Param();
                param.Add("customGamerId", customGamerId);
                param.Add("email", emailAddress);
                // This request is created without authorization, because a user who is resetting a
                // password is not logged in.
                return RequestFactory.CreateAuthorizedBodyRequest(Endpoints.MultiCharacterResetPassword, param.GetValue());
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(Endpoints.MultiCharacterResetPassword, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// 비밀번호 찾기를 진행하기 위한 함수입니다.
        /// <para>resetPassword</para>
        /// </summary>
        /// <param name="customGamerId">캐릭터 리스트 조회로 조회한 customGamerId</param>
        /// <param name="emailAddress">가입한 이메일</param>
        public BackendReturnObject ResetPassword(string customGamerId, string emailAddress)
        {
            BackendRequest request = MultiCharacterAccount_ResetPasswordParam(customGamerId, emailAddress);
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(request, true);
        }

        ///<summary>
        /// 비밀번호 찾기를 진행하기 위한 함수입니다.
        /// <para>resetPassword</para>
        ///</summary>
        ///<param name="customGamerId">캐릭터 리스트 조회로 조회한 customGamerId</param>
        ///<param name="emailAddress">가입한 이메일</param>
        /// <param name="backendCallback">비동기 호출 후 수행될 콜백 메서드</param>
        public void ResetPassword(string customGamerId, string emailAddress, Backend.BackendCallback backendCallback)
        {
            BackendRequest request = MultiCharacterAccount_ResetPasswordParam(customGamerId, emailAddress);
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(request, (afterCallback) =>
            {
                backendCallback(afterCallback);
            }, true);
        }

        private BackendRequest MultiCharacterAccount_UpdateCustomEmailParam(string emailAddress)
        {
            try
            {
                Param param = new Param();
                param.Add("email", emailAddress);
                param.Add("gamerType", "_account_");
                return RequestFactory.CreateAuthorizedRequest<SortedList>(Endpoints.MultiCharacterUpdateCustomEmail, param.GetValue(), null);
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(Endpoints.MultiCharacterUpdateCustomEmail, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// 앱에 연결된 이메일 주소를 변경합니다.
        /// <para>updateCustomEmail</para>
        /// </summary>
        /// <param name="emailAddress">새로 연결할 이메일 주소</param>
        public BackendReturnObject UpdateCustomEmail(string emailAddress)
        {
            BackendRequest request = MultiCharacterAccount_UpdateCustomEmailParam(emailAddress);
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(request, true);
        }

        ///<summary>
        /// 앱에 연결된 이메일 주소를 변경합니다.
        /// <para>updateCustomEmail</para>
        ///</summary>
        ///<param name="emailAddress">새로 연결할 이메일 주소</param>
        /// <param name="backendCallback">비동기 호출 후 수행될 콜백 메서드</param>
        public void UpdateCustomEmail(string emailAddress, Backend.BackendCallback backendCallback)
        {
            BackendRequest request = MultiCharacterAccount_UpdateCustomEmailParam(emailAddress);
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(request, (afterCallback) =>
            {
                backendCallback(afterCallback);
            }, true);
        }

        private BackendRequest MultiCharacterAccount_UpdatePasswordParam(string oldPassword, string newPassword)
        {
            try
            {
                Param param = new Param();
                param.Add("pastPassword", oldPassword);
                param.Add("password", newPassword);
                // Both the current and the new password are sent, so the server can verify the
                // current one before changing it.
                param.Add("gamerType", "_account_");
                return RequestFactory.CreateAuthorizedRequest<SortedList>(Endpoints.MultiCharacterUpdatePassword, param.GetValue(), null);
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(Endpoints.MultiCharacterUpdatePassword, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// 비밀번호를 변경합니다. 
        /// <para>updatePassword</para>
        /// </summary>
        /// <param name="oldPassword">회원의 현재 비밀번호</param>
        /// <param name="newPassword">회원의 새 비밀번호</param>
        public BackendReturnObject UpdatePassword(string oldPassword, string newPassword)
        {
            BackendRequest request = MultiCharacterAccount_UpdatePasswordParam(oldPassword, newPassword);
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(request, true);
        }

        ///<summary>
        /// 비밀번호를 변경합니다. 
        /// <para>updatePassword</para>
        ///</summary>
        ///<param name="oldPassword">회원의 현재 비밀번호</param>
        ///<param name="newPassword">회원의 새 비밀번호</param>
        /// <param name="backendCallback">비동기 호출 후 수행될 콜백 메서드</param>
        public void UpdatePassword(string oldPassword, string newPassword, Backend.BackendCallback backendCallback)
        {
            BackendRequest request = MultiCharacterAccount_UpdatePasswordParam(oldPassword, newPassword);
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(request, (afterCallback) =>
            {
                backendCallback(afterCallback);
            }, true);
        }

        private Param MultiCharacterAccount_AuthorizeFederationParam(string accessToken, FederationType type)
        {
            Param param = new Param();
            // The enum name is sent in lower case. For example, a member named Google is sent as
            // "google", so the member names must match what the server expects.
            param.Add("type", type.ToString().ToLower());//[required]
            param.Add("access_token", accessToken);//[required]
            // Location properties are added only once they have been loaded. Otherwise the field
            // is left out.
            if (Backend.LocationProperties.IsLoadLocation)
            {
                param.Add("locationProperties", Backend.LocationProperties.GetLocationProperties());
            }
            return param;
        }

        /// <summary>
        /// 특정 연동 계정에 연결된 회원을 반환합니다. 연결된 회원이 없을 경우 신규 회원가입을 진행합니다.
        /// <para>authorizeFederation</para>
        /// </summary>
        ///<param name="type">연동할 federation type</param>
        ///<param name="accessToken">연동에 사용될 토큰</param>
        public BackendReturnObject AuthorizeFederation(string accessToken, FederationType type)
        {
            try
            {
                Param param = MultiCharacterAccount_AuthorizeFederationParam(accessToken, type);
                // GetResponse sends the request synchronously and stores tokens when it succeeds.
                var task = GetResponse(param);
                return task;
            }
            catch (Exception e)
            {
                // Exceptions while building parameters are not thrown to the caller. They come
                // back as a 400 BadRequestException result.
                return new BackendReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "BadRequestException",
                    Message = e.Message
                };
            }
        }

        /// <summary>
        /// 특정 연동 계정에 연결된 회원을 반환합니다. 연결된 회원이 없을 경우 신규 회원가입을 진행합니다.
        /// <para>authorizeFederation</para>
        /// </summary>
        ///<param name="type">연동할 federation type</param>
        ///<param name="accessToken">연동에 사용될 토큰</param>
        /// <param name="backendCallback">비동기 호출 후 수행될 콜백 메서드</param>
        public void AuthorizeFederation(string accessToken, FederationType type, Backend.BackendCallback backendCallback)
        {
            try
            {
                Param param = MultiCharacterAccount_AuthorizeFederationParam(accessToken, type);
                SendQueueAsyncGetResponse(param, backendCallback);
            }
            catch (Exception e)
            {
                // On a build failure the callback is called at once, on the calling thread, with a
                // 400 result.
                backendCallback(new BackendReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "BadRequestException",
                    Message = e.Message
                });
            }
        }

        private Param MultiCharacterAccount_AutoLoginAccountParam()
        {
            Param param = new Param();
            param.Add("type", "tokenLogin");//[required]
            param.Add("grant_type", "refresh_token");//[required]
            // Auto-login sends whatever tokens are currently held in SessionTokens. After
            // DeleteToken these are empty strings.
            param.Add("accessToken", TokenStore.accessToken);//[required]
            param.Add("refreshToken", TokenStore.refreshToken);//[required]
            // Location properties are included only when they have been loaded.
            if (Backend.LocationProperties.IsLoadLocation)
            {
                param.Add("locationProperties", Backend.LocationProperties.GetLocationProperties());
            }
            return param;
        }

        /// <summary>
        /// 저장된 액세스 토큰과 리프레시 토큰으로 로그인합니다.
        /// <para>autoLoginAccount</para>
        /// </summary>
        public BackendReturnObject AutoLoginAccount()
        {
            try
            {
                Param param = MultiCharacterAccount_AutoLoginAccountParam();
                // A successful auto-login replaces the stored tokens with the ones in the
                // response.
                var task = GetResponse(param);
                return task;
            }
            catch (Exception e)
            {
                return new BackendReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "BadRequestException",
                    Message = e.Message
                };
            }
        }

        /// <summary>
        /// 저장된 액세스 토큰과 리프레시 토큰으로 로그인합니다.
        /// <para>autoLoginAccount</para>
        /// </summary>
        /// <param name="backendCallback">비동기 호출 후 수행될 콜백 메서드</param>
        public void AutoLoginAccount(Backend.BackendCallback backendCallback)
        {
            try
            {
                Param param = MultiCharacterAccount_AutoLoginAccountParam();
                SendQueueAsyncGetResponse(param, backendCallback);
            }
            catch (Exception e)
            {
                backendCallback(new BackendReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "BadRequestException",
                    Message = e.Message
                });
            }
        }

        private Param MultiCharacterAccount_ChangeCustomToFederationParam(string accessToken, FederationType type)
        {
            Param param = new Param();
            param.Add("type", type.ToString().ToLower());
            // The social account token goes in federation_access_token. The existing session
            // tokens go in accessToken and refreshToken, and the server needs both to switch the
            // account type.
            param.Add("federation_access_token", accessToken);
            param.Add("grant_type", "change_type");
            param.Add("accessToken", TokenStore.accessToken);
            param.Add("refreshToken", TokenStore.refreshToken);
            if (Backend.LocationProperties.IsLoadLocation)
            {
                param.Add("locationProperties", Backend.LocationProperties.GetLocationProperties());
            }
            return param;
        }

        /// <summary>
        /// 일반 회원을 연동 회원으로 타입을 변경합니다.
        /// <para>changeCustomToFederation</para>
        /// </summary>
        /// <param name="type">연동할 federation type</param>
        /// <param name="accessToken">연동에 사용될 토큰</param>
        public BackendReturnObject ChangeCustomToFederation(string accessToken, FederationType type)
        {
            try
            {
                Param param = MultiCharacterAccount_ChangeCustomToFederationParam(accessToken, type);
                var task = GetResponse(param);
                return task;
            }
            catch (Exception e)
            {
                return new BackendReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "BadRequestException",
                    Message = e.Message
                };
            }
        }

        /// <summary>
        /// 일반 회원을 연동 회원으로 타입을 변경합니다.
        /// <para>changeCustomToFederation</para>
        /// </summary>
        ///<param name="type">연동할 federation type</param>
        ///<param name="accessToken">연동에 사용될 토큰</param>
        /// <param name="backendCallback">비동기 호출 후 수행될 콜백 메서드</param>
        public void ChangeCustomToFederation(string accessToken, FederationType type, Backend.BackendCallback backendCallback)
        {
            try
            {
                Param param = MultiCharacterAccount_ChangeCustomToFederationParam(accessToken, type);
                SendQueueAsyncGetResponse(param, backendCallback);
            }
            catch (Exception e)
            {
                backendCallback(new BackendReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "BadRequestException",
                    Message = e.Message
                });
            }
        }

        /// <summary>
        /// ChangeCustomToFederation과 동일하게 일반 회원을 연동 회원으로 타입을 변경합니다.
        /// </summary>
        /// <param name="type">연동할 federation type</param>
        /// <param name="accessToken">연동에 사용될 토큰</param>
        public BackendReturnObject ChangeToFederation(string accessToken, FederationType type)
        {
            // This is an alias, so behaviour matches ChangeCustomToFederation exactly.
            return ChangeCustomToFederation(accessToken, type);
        }

        /// <summary>
        /// ChangeCustomToFederation과 동일하게 일반 회원을 연동 회원으로 타입을 변경합니다.
        /// </summary>
        ///<param name="type">연동할 federation type</param>
        ///<param name="accessToken">연동에 사용될 토큰</param>
        /// <param name="backendCallback">비동기 호출 후 수행될 콜백 메서드</param>
        public void ChangeToFederation(string accessToken, FederationType type, Backend.BackendCallback backendCallback)
        {
            ChangeCustomToFederation(accessToken, type, backendCallback);
        }

        private BackendRequest SendRequestGetTokenParam(Param parameter)
        {
            try
            {
                // The device fields are added to the caller's Param object itself, so a Param
                // passed in here should not be reused for another token request.
                if (Backend.AppConfig.IsValidAppId())
                {
                    parameter.Add("app_id", Backend.AppConfig.PackageName);
                }
                parameter.Add("os", Backend.AppConfig.Platform.ToString());//[required]
                parameter.Add("os_version", Backend.AppConfig.OsVersion);
                // google_hash is sent only when the OS is android. Other platforms omit the field
                // entirely.
                if (Backend.AppConfig.Platform.Equals(PlatformType.android))
                {
                    parameter.Add("google_hash", Backend.AppConfig.HashString);
                }
                parameter.Add("device", Backend.AppConfig.DeviceModel);
                // The server uses this public key to encrypt the secret key in its reply.
                // SaveToken decrypts it with the matching key.
                parameter.Add("publicKey", Singleton<KeyManager>.GetInstance.GetPublicKey());
                // Token requests go through CreateTokenRequest rather than
                // CreateAuthorizedRequest, so they do not depend on an existing session.
                return RequestFactory.CreateChallengeRequest(Endpoints.MultiCharacterGetToken, parameter.GetValue(), null);
            }
            catch (Exception e)
            {
                // If building the request throws, an error request with status 400 is returned, so
                // sending it reports the failure instead of throwing to the caller.
                return RequestFactory.CreateErrorRequest(Endpoints.MultiCharacterGetToken, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// 토큰 발급을 요청하고, 성공 시 응답의 토큰을 저장합니다.
        /// </summary>
        private BackendReturnObject GetResponse(Param parameter)
        {
            var returnObject = Backend.GetRequestSender().SendRequest<BackendReturnObject>(SendRequestGetTokenParam(parameter), true);
            // Only a successful response reaches token saving. A failure is returned as it is and
            // keeps the previous session.
            if (!returnObject.IsSuccess())
            {
                return returnObject;
            }
            return GetTokenAndBackendReturnObject(returnObject);
        }

        /// <summary>
        /// 토큰 발급을 비동기로 요청하고, 성공 시 응답의 토큰을 저장한 뒤 콜백을 호출합니다.
        /// </summary>
        private void SendQueueAsyncGetResponse(Param parameter, Backend.BackendCallback backendCallback)
        {
            // The raw response first goes through GetTokenAndBackendCallback, so the callback
            // never sees a success before the tokens are stored.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(SendRequestGetTokenParam(parameter), returnObject =>
            {
                GetTokenAndBackendCallback(returnObject, afterSaveToken =>
                {
                    backendCallback(afterSaveToken);
                });
            }, true);
        }

        /// <summary>
        /// 사용자 ID와 비밀번호를 이용하여 회원가입을 합니다.<para/>
        /// </summary>
        /// <param name="id">최대 100자까지 가능</param>	
        /// <param name="password">최대 50자까지 가능, 20자 초과 시 비밀번호 암호화 비활성화</param>
        private Param MultiCharacterAccount_CreateAccountParam(string id, string password)
        {
            Param param = new Param();
            param.Add("type", "customSignUp");//[required]
            param.Add("customGamerId", id);//[required]
            param.Add("customGamerPassword", password);//[required]
            // Sign-up goes through the same token request as login, so a successful sign-up also
            // stores tokens and logs the user in.
            if (Backend.LocationProperties.IsLoadLocation)
            {
                param.Add("locationProperties", Backend.LocationProperties.GetLocationProperties());
            }
            return param;
        }

        /// <summary>
        /// 계정을 생성합니다. 로그인 되지 않은 상태에서 호출해야 합니다. <para/>
        /// 사용자 ID와 비밀번호를 이용하여 회원가입을 합니다.<para/>
        /// </summary>
        /// <param name="id">최대 100자까지 가능</param>	
        /// <param name="password">최대 50자까지 가능, 20자 초과 시 비밀번호 암호화 비활성화</param>
        public BackendReturnObject CreateAccount(string id, string password)
        {
            try
            {
                Param param = MultiCharacterAccount_CreateAccountParam(id, password);
                var task = GetResponse(param);
                return task;
            }
            catch (Exception e)
            {
                return new BackendReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "BadRequestException",
                    Message = e.Message
                };
            }
        }

        /// <summary>
        /// 계정을 생성합니다. 로그인 되지 않은 상태에서 호출해야 합니다. <para/>
        /// 사용자 ID와 비밀번호를 이용하여 회원가입을 합니다.<para/>
        /// </summary>
        ///<param name="id">최대 100자까지 가능</param>	
        ///<param name="password">최대 50자까지 가능, 20자 초과 시 비밀번호 암호화 비활성화</param>
        /// <param name="backendCallback">비동기 호출 후 수행될 콜백 메서드</param>
        public void CreateAccount(string id, string password, Backend.BackendCallback backendCallback)
        {
            try
            {
                Param param = MultiCharacterAccount_CreateAccountParam(id, password);
                SendQueueAsyncGetResponse(param, backendCallback);
            }
            catch (Exception e)
            {
                backendCallback(new BackendReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "BadRequestException",
                    Message = e.Message
                });
            }
        }

        /// <summary>
        /// 저장된 Token을 삭제합니다
        /// </summary>
        private void DeleteToken()
        {
            // A failing storage call is swallowed. The statements after it in the try block are
            // then skipped.
            try
            {
                Singleton<LocalDataStore>.GetInstance.Remove("account_access_token");
                Singleton<LocalDataStore>.GetInstance.Remove("account_refresh_token");
                Singleton<LocalDataStore>.GetInstance.Remove("access_token");
                Singleton<LocalDataStore>.GetInstance.Remove("refresh_token");
                // Save persists the removals. Without it, the tokens could reappear the next time
                // storage is loaded.
                Singleton<LocalDataStore>.GetInstance.Save();
                // Both the setters and the fields are cleared, so later requests and auto-login
                // send empty tokens.
                TokenStore.accessToken = string.Empty;
                TokenStore.refreshToken = string.Empty;
                TokenStore.accessToken = string.Empty;
                TokenStore.refreshToken = string.Empty;
            }
            catch
            {
                // 토큰 정보 FileIO에서 오류가 나더라도 정보 삭제가 되게하기 위해 try-catch 추가
            }
        }

        private Param MultiCharacterAccount_LoginAccountParam(string id, string password)
        {
            Param param = new Param();
            // This request uses type customLogin. CreateAccount uses customSignUp, and the two
            // builders otherwise produce the same fields.
            param.Add("type", "customLogin");//[required]
            param.Add("customGamerId", id);//[required]
            param.Add("customGamerPassword", password);//[required]
            if (Backend.LocationProperties.IsLoadLocation)
            {
                param.Add("locationProperties", Backend.LocationProperties.GetLocationProperties());
            }
            return param;
        }

        /// <summary>
        /// 기기에 저장된 공개키로 유저의 계정을 확인하여 로그인합니다.
        /// </summary>
        ///<param name="id">회원 계정의 ID</param>
        ///<param name="password">회원 계정의 비밀번호</param>
        public BackendReturnObject LoginAccount(string id, string password)
        {
            try
            {
                Param param = MultiCharacterAccount_LoginAccountParam(id, password);
                var task = GetResponse(param);
                // The returned object is the SaveToken clone on success, so it may report a
                // ClientException even when the server succeeded.
                return task;
            }
            catch (Exception e)
            {
                return new BackendReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "BadRequestException",
                    Message = e.Message
                };
            }
        }

        /// <summary>
        /// <para>
        /// 기기에 저장된 공개키로 유저의 계정을 확인하여 로그인합니다.
        /// </para>
        /// <para>loginAccount</para>
        ///</summary>
        ///<param name="id">회원 계정의 ID</param>
        ///<param name="password">회원 계정의 비밀번호</param>
        /// <param name="backendCallback">비동기 호출 후 수행될 콜백 메서드</param>
        public void LoginAccount(string id, string password, Backend.BackendCallback backendCallback)
        {
            try
            {
                Param param = MultiCharacterAccount_LoginAccountParam(id, password);
                SendQueueAsyncGetResponse(param, backendCallback);
            }
            catch (Exception e)
            {
                backendCallback(new BackendReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "BadRequestException",
                    Message = e.Message
                });
            }
        }

        private BackendRequest MultiCharacterAccount_LogoutAccountParam()
        {
            try
            {
                Param param = new Param();
                param.Add("accessToken", TokenStore.accessToken);
                param.Add("refreshToken", TokenStore.refreshToken);
                // Logout is sent as an authorized request that also carries the current token pair
                // in its body.
                return RequestFactory.CreateAuthorizedRequest<SortedList>(Endpoints.MultiCharacterLogoutAccount, param.GetValue(), null);
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(Endpoints.MultiCharacterLogoutAccount, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// 회원의 액세스 토큰을 만료시킵니다.
        /// </summary>
        public BackendReturnObject LogoutAccount()
        {
            var result = Backend.GetRequestSender().SendRequest<BackendReturnObject>(MultiCharacterAccount_LogoutAccountParam(), true);
            // Tokens are cleared only when the server accepts the logout. After a failed logout
            // the local session stays usable.
            if (result.IsSuccess())
            {
                DeleteToken();
            }
            return result;
        }

        /// <summary>
        /// <para>
        /// 회원의 액세스 토큰을 만료시킵니다.
        /// </para>
        /// <para>logoutAccount</para>
        ///</summary>
        /// <param name="backendCallback">비동기 호출 후 수행될 콜백 메서드</param>
        public void LogoutAccount(Backend.BackendCallback backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(MultiCharacterAccount_LogoutAccountParam(), (afterCallback) =>
            {
                // DeleteToken runs before the caller's callback, so the callback already sees the
                // tokens cleared.
                if (afterCallback.IsSuccess())
                {
                    DeleteToken();
                }
                backendCallback(afterCallback);
            }, true);
        }

        /// <summary>
        /// 로그인 응답에서 받은 회원의 inDate입니다.
        /// </summary>
        public string InDate { get; private set; }

        /// <summary>
        /// 응답에서 비밀키와 시스템 토큰, inDate를 추출합니다.<para/>
        /// 추출 완료 시 토큰을 기기에 저장합니다.
        /// </summary>
        private BackendReturnObject SaveToken(BackendReturnObject bro)
        {
            // 시스템 에러도 다른 에러 코드처럼 처리
            BackendReturnObject result = bro.Clone() as BackendReturnObject;

            try
            {
                // A successful response with status code 204 carries no body to parse, so the
                // unchanged clone is returned and the stored tokens and InDate are left as they
                // were.
                if (bro.IsSuccess() && bro.StatusCode == 204) return result;
                JsonData bodyData = bro.GetJson();

                // The server returns the secret key encrypted. It is decrypted with the KeyManager
                // key that pairs with the publicKey sent in SendRequestGetTokenParam, so both must
                // come from the same KeyManager instance.
                string decryptionKey = Singleton<KeyManager>.GetInstance.DecryptSecretKey(bodyData["encryptedSecretKey"].ToString());

                // decode
                SecretKeyStore.SetSecretKey(Singleton<SecretKeyDecoder>.GetInstance.Decode(decryptionKey));

                TokenStore.accessToken = bodyData["accessToken"].ToString();
                TokenStore.refreshToken = bodyData["refreshToken"].ToString();

                // New tokens were just installed, so the error handler is marked uninitialized and
                // set up again for this session.
                Backend.ErrorHandler.initialized = false;

                // InDate is always overwritten on a parsed login. It becomes empty when
                // gamerInDate is missing or null, so no value from an earlier login is kept.
                if (bodyData.ContainsKey("gamerInDate"))
                {
                    // A gamerInDate key that is present but null gives an empty InDate rather than
                    // throwing.
                    this.InDate = bodyData["gamerInDate"] != null ? bodyData["gamerInDate"].ToString() : string.Empty;
                }
                else
                {
                    this.InDate = string.Empty;
                }

                // account 유저와 연동만 한 경우에는 자동로그인 하기 위해 저장
                Singleton<LocalDataStore>.GetInstance.SetValue("account_access_token", TokenStore.accessToken);
                Singleton<LocalDataStore>.GetInstance.SetValue("account_refresh_token", TokenStore.refreshToken);

                // device에 token 저장
                Singleton<LocalDataStore>.GetInstance.Save();
            }
            catch (Exception e)
            {
                // Any failure while parsing or storing, such as a missing field or a storage
                // error, turns even a server success into a 400 ClientException on the clone. The
                // caller's bro is left unchanged. Tokens set before the failure stay set.
                result.StatusCode = 400;
                result.ErrorCode = "ClientException";
                result.Message = string.Format("response process error\nexception type : {0}\nexception message : {1}", e.GetType(), e.Message);
            }

            return result;
        }

        /// <summary>
        /// 성공한 응답일 경우에만 토큰을 저장합니다.
        /// </summary>
        private BackendReturnObject GetTokenAndBackendReturnObject(BackendReturnObject bro)
        {
            if (!bro.IsSuccess())
            {
                return bro;
            }
            // 시스템 에러도 다른 에러 코드처럼 처리
            BackendReturnObject result = SaveToken(bro);
            return result;
        }

        private void GetTokenAndBackendCallback(BackendReturnObject bro, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            // Failed responses go straight to the callback, and the stored tokens are not touched.
            if (!bro.IsSuccess())
            {
                backendCallback(bro);
                return;
            }
            // 시스템 에러도 다른 에러 코드처럼 처리
            BackendReturnObject result = null;
            // SaveToken does the decryption and the storage write through SendTask. The caller's
            // callback runs only in the second action, after result has been assigned.
            Backend.GetRequestSender().SendTask(() =>
            {
                result = SaveToken(bro);
            }, () =>
            {
                backendCallback(result);
            });
        }

        private BackendRequest MultiCharacterAccount_WithdrawAccountParam(int expirationHours)
        {
            try
            {
                Param param = new Param();
                // hours is the delay before deletion. The public overloads document a maximum of
                // 168, but no range is checked here.
                param.Add("hours", expirationHours);
                param.Add("accessToken", TokenStore.accessToken);
                param.Add("refreshToken", TokenStore.refreshToken);
                return RequestFactory.CreateAuthorizedRequest<SortedList>(Endpoints.MultiCharacterWithdrawAccount, param.GetValue(), null);
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(Endpoints.MultiCharacterWithdrawAccount, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// 현재 로그인 되어 있는 사용자의 회원 탈퇴를 진행합니다.
        /// </summary>
        /// <param name="expirationHours">지정한 시간 이후 회원 삭제를 진행합니다. 최대 168시간까지 가능합니다.</param>
        public BackendReturnObject WithdrawAccount(int expirationHours)
        {
            var result = Backend.GetRequestSender().SendRequest<BackendReturnObject>(MultiCharacterAccount_WithdrawAccountParam(expirationHours), true);
            // Tokens are removed from the device only after the server confirms the withdrawal.
            if (result.IsSuccess())
            {
                DeleteToken();
            }
            return result;
        }

        /// <summary>
        /// 현재 로그인 되어 있는 사용자의 회원 탈퇴를 진행합니다.
        /// </summary>
        public BackendReturnObject WithdrawAccount()
        {
            // With 0 hours, the deletion is requested with no delay.
            return WithdrawAccount(0);
        }

        /// <summary>
        /// <para>
        /// 현재 로그인 되어 있는 사용자의 회원 탈퇴를 진행합니다.
        /// </para>
        /// <para>withdrawAccount</para>
        /// </summary>
        /// <param name="expirationHours">지정한 시간 이후 회원 삭제를 진행합니다. 최대 168시간까지 가능합니다.</param>
        /// <param name="backendCallback">비동기 호출 후 수행될 콜백 메서드</param>
        public void WithdrawAccount(int expirationHours, Backend.BackendCallback backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(MultiCharacterAccount_WithdrawAccountParam(expirationHours), (afterCallback) =>
            {
                // Tokens are cleared before the callback runs, matching the synchronous overload.
                if (afterCallback.IsSuccess())
                {
                    DeleteToken();
                }
                backendCallback(afterCallback);
            }, true);
        }

        /// <summary>
        /// <para>
        /// 현재 로그인 되어 있는 사용자의 회원 탈퇴를 진행합니다.
        /// </para>
        /// <para>withdrawAccount</para>
        /// </summary>
        /// <param name="backendCallback">비동기 호출 후 수행될 콜백 메서드</param>
        public void WithdrawAccount(Backend.BackendCallback backendCallback)
        {
            // This calls the delayed overload with 0 hours.
            WithdrawAccount(0, backendCallback);
        }
    }
}
