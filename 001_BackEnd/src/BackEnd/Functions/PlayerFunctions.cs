/*
 * Builds and sends the player account requests: custom, guest, social and token sign-in, sign-up,
 * re-sign-in, elevation, profile changes, player lookups, account deletion and sign-out. Each
 * operation pairs a private packet builder with a blocking overload and a callback overload, and
 * both send through Backend.GetRequestSender(). Most builders turn a thrown exception into a 400
 * error request, and several refuse multi-character logins with a 428 error request. Successful
 * logins pass through _SaveToken, which stores keys and tokens in RequestHelper, TokenStore and
 * LocalDataStore and sets Backend's login flags. _ClearPlayerInfo undoes this after sign-out or
 * deletion.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Api;
using ApiRequests;
using ApiResponses;
using Authentication;
using BackendRequests;
using Encryption;
using PlatformKinds;
using RequestBuilders;
using RsaKeys;
using RequestUtilities;
using LocalStorage;
using Logger = DebugLogging.Logger;

namespace BackEnd.Functions
{
    public partial class PlayerFunctions : Utils.Singleton<PlayerFunctions>
    {
        #region PRIVATE_VARIABLES
        /// <summary>
        /// Key names for the JSON returned by the GPGS config endpoint. They are set once in the
        /// constructor. _ReadGPGS2Config uses them to check that the response has each key, and the
        /// token-exchange methods use them to read the values into the form body.
        /// </summary>
        private string _clientIdKey;
        private string _clientSecretKey;
        private string _redirectKey;
        #endregion

        /// <summary>
        /// Only assigns the three GPGS config key names; no request or storage work happens when
        /// the singleton is created.
        /// </summary>
        public PlayerFunctions()
        {
            _clientIdKey = "googleClientId";
            _clientSecretKey = "googleClientSecret";
            _redirectKey = "redirectUri";
        }

        /// <summary>
        /// Builds the public token-login request from device details, the RSA public key and stored
        /// tokens. SignIn targets LoginWithGalriRexToken and ReSignIn targets RefreshGalriRexToken.
        /// Callers include AutoSignIn, ReSignInInternal and Elevate's follow-up login (with
        /// useHelper true).
        /// </summary>
        private SignedRequest _MakeLoginPacket(LoginApiType loginApiType, bool isSilentRelogin = false, bool useHelper = false)
        {
            ApiRequest protocol = null;

            if (loginApiType == LoginApiType.SignIn)
            {
                protocol = EndpointRegistry.LoginWithGalriRexToken;
            }
            else if (loginApiType == LoginApiType.ReSignIn)
            {
                protocol = EndpointRegistry.RefreshGalriRexToken;
            }

            try
            {
                Param param = new Param();
                // app_id is added only when the config reports a valid app id, and google_hash
                // only on Android. The other sign-in builders in this class use the same
                // device-parameter block.
                if (Backend.AppConfig.IsValidAppId())
                {
                    param.Add("app_id", Backend.AppConfig.PackageName);
                }
                param.Add("os", Backend.AppConfig.Platform.ToString());
                param.Add("os_version", Backend.AppConfig.OsVersion);
                if (Backend.AppConfig.Platform.Equals(PlatformKind.android))
                {
                    param.Add("google_hash", Backend.AppConfig.HashString);
                }
                param.Add("device", Backend.AppConfig.DeviceModel);
                // The PEM public key goes with the request so that the response's
                // encryptedSecretKey can be decrypted in _SaveToken with the private key of the
                // same RsaCipher singleton.
                param.Add("publicKey", Utils.Singleton<RsaCipher>.GetInstance.ExportPublicKeyPem());
                param.Add("type", "tokenLogin");
                param.Add("grant_type", "refresh_token");

                // Decides whether the account-level tokens (IdToken/SessionState) may be used.
                // SignIn always allows them, and ReSignIn allows them only when isSilentRelogin is
                // true. Example: ReSignIn() passes false, so needsPrev is false and only the main
                // tokens are sent.
                bool needsPrev = loginApiType == LoginApiType.SignIn || (loginApiType == LoginApiType.ReSignIn && isSilentRelogin);
                // Falls back per token. Example: SignIn with a non-empty SessionState sends that
                // as the refresh token. SignIn with an empty SessionState sends
                // TokenStore.refreshToken. The access token below follows the same rule using
                // IdToken and accessToken.
                string refreshToken = needsPrev && !string.IsNullOrEmpty(TokenStore.GetSessionState()) ? TokenStore.GetSessionState() : TokenStore.refreshToken;
                string accessToken = needsPrev && !string.IsNullOrEmpty(TokenStore.GetIdToken()) ? TokenStore.GetIdToken() : TokenStore.accessToken;

                // Chooses the key spelling. camelCase (refreshToken/accessToken) is used when
                // useHelper is set or NeedsRefreshTokenPath is true, and snake_case otherwise.
                // Example: a plain custom-login session with no IdToken and no multi-login flag
                // sends refresh_token/access_token.
                if (useHelper || NeedsRefreshTokenPath())
                {
                    param.Add("refreshToken", refreshToken);
                    param.Add("accessToken", accessToken);
                }
                else
                {
                    param.Add("refresh_token", refreshToken);
                    param.Add("access_token", accessToken);
                }

                // Location data is attached only when Backend.LocationProperties reports it is
                // loaded, matching the custom and social sign-in builders.
                if (Backend.LocationProperties.IsLoadLocation)
                {
                    param.Add("locationProperties", Backend.LocationProperties.CreateLocationParam());
                }

                SignedRequest packet = RequestFactory.CreatePublicRequest(protocol, param.GetValue(), null);
                return packet;
            }            
            catch (Exception e)
            {
                // A failure while building still yields a request object: a 400
                // BadRequestException carrying the exception message. Callers can therefore hand
                // the result to the sender without their own try/catch.
                return RequestFactory.CreateErrorRequest(protocol, 400, "BadRequestException", e.Message);
            }
        }

        #region AutoSignIn
        /// <summary>
        /// 직전에 저장해둔 refresh_token과 access_token으로 로그인합니다.
        /// </summary>
        public BackendReturnObject AutoSignIn()
        {
            // Read before the login because _SaveToken can change SessionState. For example, a
            // response whose gamerType is neither _account_ nor _character_ runs
            // ClearAccountStorage, which empties it. This flag therefore reflects the state on
            // entry.
            bool hasRefreshToken = !string.IsNullOrEmpty(TokenStore.GetSessionState());

            // The character keys are also read first, because _SaveToken may run
            // ClearCharacterStorage and remove them from LocalDataStore during the login.
            string characterUUID = Utils.Singleton<LocalDataStore>.GetInstance.GetValue("character_uuid");
            string characterInDate = Utils.Singleton<LocalDataStore>.GetInstance.GetValue("character_in_date");

            // SignIn with useHelper false. Tokens come from IdToken/SessionState when those are
            // set, and the key spelling depends on NeedsRefreshTokenPath.
            SignedRequest packet = _MakeLoginPacket(LoginApiType.SignIn, false, false);
            // _OnTokenLoginCallback stores tokens only for a successful response. PollCallEvent
            // then reports the result against the packet's ClientId.
            BackendReturnObject bro = _OnTokenLoginCallback(Backend.GetRequestSender().SendRequest<BackendReturnObject>(packet, true));
            Logger.PollCallEvent(packet.ClientId, bro, packet.hasExceptionEntry);

            // Returns the login result as-is on failure, or when SessionState was empty on entry.
            // Character re-selection only follows a successful login that began with a session
            // state.
            if (!bro.IsSuccess() || !hasRefreshToken)
                return bro;

            // Both stored character keys must be non-empty. If either is missing, the successful
            // login result is returned unchanged.
            if (string.IsNullOrEmpty(characterUUID) || string.IsNullOrEmpty(characterInDate))
                return bro;

            // The result of MultiCharacterCharacter.SelectCharacter replaces the login result, so
            // a failed selection is what the caller sees even though the token login itself
            // succeeded.
            return Utils.Singleton<MultiCharacterCharacter>.GetInstance.SelectCharacter(characterUUID, characterInDate);
        }
        /// <summary>
        /// 직전에 저장해둔 refresh_token과 access_token으로 로그인합니다.
        /// </summary>
        public void AutoSignIn(Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            // Same steps as the blocking AutoSignIn. Session and character state are captured
            // before sending because the save step inside the callback may change them.
            bool hasRefreshToken = !string.IsNullOrEmpty(TokenStore.GetSessionState());

            string characterUUID = Utils.Singleton<LocalDataStore>.GetInstance.GetValue("character_uuid");
            string characterInDate = Utils.Singleton<LocalDataStore>.GetInstance.GetValue("character_in_date");

            SignedRequest packet = _MakeLoginPacket(LoginApiType.SignIn, false, false);

            // The response first goes through _TokenLoginCallback, which on success saves the
            // tokens inside a SendTask. The inner lambda then applies the same checks as the
            // blocking overload.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(packet, (callback) =>
            {
                _TokenLoginCallback(callback, saved =>
                {
                    Logger.PollCallEvent(packet.ClientId, saved, packet.hasExceptionEntry);

                    if (!saved.IsSuccess() || !hasRefreshToken)
                    {
                        // backendCallback is invoked without a null check on every path, so
                        // callers of this overload must pass a callback.
                        backendCallback.Invoke(saved);
                        return;
                    }

                    if (string.IsNullOrEmpty(characterUUID) || string.IsNullOrEmpty(characterInDate))
                    {
                        backendCallback.Invoke(saved);
                        return;
                    }

                    // The selection result, not the token login result, is passed on to the caller
                    // once SelectCharacter completes.
                    Utils.Singleton<MultiCharacterCharacter>.GetInstance.SelectCharacter(characterUUID, characterInDate,
                        selectBro => { backendCallback.Invoke(selectBro); });
                });
            }, true);
        }
        #endregion

        #region DisplayName
        /// <summary>
        /// Sends the nickname together with duplication set to the lowercased text of false, in an
        /// authorized body request. A build exception becomes a 400 error request against
        /// UpdateNickname.
        /// </summary>
        private SignedRequest _MakeChangeDisplayNamePacket(string nickname)
        {
            try
            {
                Param param = new Param();
                param.Add("duplication", false.ToString().ToLower());
                param.Add("nickname", nickname);

                SignedRequest packet = RequestFactory.CreateAuthorizedBodyRequest<SortedList>(EndpointRegistry.UpdateNickname, param.GetValue(), null);
                return packet;
            }
            catch (Exception e)
            {
                SignedRequest packet = RequestFactory.CreateErrorRequest(EndpointRegistry.UpdateNickname, 400, "BadRequestException", e.Message);
                return packet;
            }
        }
        /// <summary>
        /// ChangeDisplayName updates Backend.PlayerNickName only after a successful response, so a
        /// rejected nickname leaves the cached name unchanged.
        /// </summary>
        public BackendReturnObject ChangeDisplayName(string nickname)
        {
            BackendReturnObject bro = Backend.GetRequestSender().SendRequest<BackendReturnObject>(_MakeChangeDisplayNamePacket(nickname), true);
            if (bro.IsSuccess())
            {
                Backend.PlayerNickName = nickname;
            }
            return bro;
        }
        /// <summary>
        /// Unlike most async overloads here, backendCallback may be null. The cached nickname is
        /// still updated on success.
        /// </summary>
        public void ChangeDisplayName(string nickname, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(_MakeChangeDisplayNamePacket(nickname), callback =>
            {
                if (callback.IsSuccess())
                {
                    Backend.PlayerNickName = nickname;
                }

                backendCallback?.Invoke(callback);
            }, true);
        }

        #endregion

        #region ChangeEmail
        /// <summary>
        /// Param is filled before the multi-character check. Under a character login it is
        /// discarded, and a 428 CharacterBlock error request is returned instead.
        /// </summary>
        private SignedRequest _MakeChangeEmailPacket(string email)
        {
            try
            {
                Param param = new Param();
                param.Add("email", email);

                if (Backend.IsMultiCharacterLogin)
                {
                    return _ParameterValidationFailExceptionWithCharacterLogin(EndpointRegistry.UpdateCustomEmail);
                }
                else
                {
                    return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(EndpointRegistry.UpdateCustomEmail, param.GetValue(), null);
                }
            }
            catch (Exception e)
            {
                SignedRequest packet = RequestFactory.CreateErrorRequest(EndpointRegistry.UpdateCustomEmail, 400, "BadRequestException", e.Message);
                return packet;
            }
        }
        /// <summary>
        /// The server result is returned as-is; no local state changes after an email change.
        /// </summary>
        public BackendReturnObject ChangeEmail(string emailAddress)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(_MakeChangeEmailPacket(emailAddress), true);
        }
        public void ChangeEmail(string emailAddress, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(_MakeChangeEmailPacket(emailAddress), backendCallback, true);
        }

        #endregion

        #region ChangePassword
        /// <summary>
        /// Has no try/catch, unlike most builders, so an exception while building propagates to the
        /// ChangePassword caller. Multi-character logins get the 428 error request before any
        /// parameters are built.
        /// </summary>
        private SignedRequest _MakeChangePasswordPacket(string oldPassword, string newPassword)
        {
            if (Backend.IsMultiCharacterLogin)
            {
                return _ParameterValidationFailExceptionWithCharacterLogin(EndpointRegistry.UpdatePassword);
            }

            Param param = new Param();
            param.Add("pastPassword", oldPassword);
            param.Add("password", newPassword);
            param.Add("gamerType", "gamer");

            SignedRequest packet = RequestFactory.CreateAuthorizedBodyRequest<SortedList>(EndpointRegistry.UpdatePassword, param.GetValue(), null);
            return packet;
        }
        public BackendReturnObject ChangePassword(string oldPassword, string newPassword)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(_MakeChangePasswordPacket(oldPassword, newPassword), true);
        }
        public void ChangePassword(string oldPassword, string newPassword, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(_MakeChangePasswordPacket(oldPassword, newPassword), backendCallback, true);
        }

        #endregion

        #region ChangeToSocialMediaAccount
        /// <summary>
        /// isFederation selects ChangeToFederation or ChangeCustomToFederation. The same choice
        /// applies to the 428 request, the challenge request and the 400 request, so any error is
        /// attributed to the endpoint that would have been called.
        /// </summary>
        private SignedRequest _MakeChangeToSocialMediaAccountPacket(string federationToken, FederationType type, bool isFederation = false)
        {
            try
            {
                if (Backend.IsMultiCharacterLogin)
                {
                    return _ParameterValidationFailExceptionWithCharacterLogin(isFederation ? EndpointRegistry.ChangeToFederation : EndpointRegistry.ChangeCustomToFederation);
                }
                Param param = new Param();
                if (Backend.AppConfig.IsValidAppId())
                {
                    param.Add("app_id", Backend.AppConfig.PackageName);
                }
                param.Add("os", Backend.AppConfig.Platform.ToString());
                param.Add("os_version", Backend.AppConfig.OsVersion);
                if (Backend.AppConfig.Platform.Equals(PlatformKind.android))
                {
                    param.Add("google_hash", Backend.AppConfig.HashString);
                }
                param.Add("device", Backend.AppConfig.DeviceModel);
                param.Add("grant_type", "change_type");
                param.Add("publicKey", Utils.Singleton<RsaCipher>.GetInstance.ExportPublicKeyPem());
                // The main TokenStore tokens are sent here; IdToken and SessionState play no part
                // in this request.
                param.Add("access_token", TokenStore.accessToken);
                param.Add("refresh_token", TokenStore.refreshToken);
                // The enum name is lowercased, the same convention used by ExistSocialMediaId and
                // SocialMediaSignIn.
                param.Add("type", type.ToString().ToLower());
                param.Add("federation_access_token", federationToken);

                if (isFederation)
                    return RequestFactory.CreateChallengeRequest(EndpointRegistry.ChangeToFederation, param.GetValue());
                else
                    return RequestFactory.CreateChallengeRequest(EndpointRegistry.ChangeCustomToFederation, param.GetValue());

            }
            catch (Exception e)
            {
                if (isFederation)
                    return RequestFactory.CreateErrorRequest(EndpointRegistry.ChangeToFederation, 400, "BadRequestException", e.Message);
                else
                    return RequestFactory.CreateErrorRequest(EndpointRegistry.ChangeCustomToFederation, 400, "BadRequestException", e.Message);
            }
        }
        /// <summary>
        /// The response is returned without passing through _SaveToken, so no tokens from it are
        /// stored locally by this method.
        /// </summary>
        public BackendReturnObject ChangeToSocialMediaAccount(string federationToken, FederationType type, bool isFederation = false)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(_MakeChangeToSocialMediaAccountPacket(federationToken, type, isFederation), true);
        }
        public void ChangeToSocialMediaAccount(string federationToken, FederationType type, Backend.BackendCallback<BackendReturnObject> backendCallback, bool isFederation = false)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(_MakeChangeToSocialMediaAccountPacket(federationToken, type, isFederation), backendCallback, true);
        }

        #endregion

        #region CheckDisplayNameDuplicate
        /// <summary>
        /// The nickname travels as a format argument of the endpoint rather than in a body. Both
        /// overloads build an identical authorized request.
        /// </summary>
        public BackendReturnObject CheckDisplayNameDuplicate(string nickname)
        {
            SignedRequest packet = RequestFactory.CreateAuthorizedRequest(EndpointRegistry.CheckNicknameDuplication, new object[] { nickname });
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(packet, true);
        }
        public void CheckDisplayNameDuplicate(string nickname, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            SignedRequest packet = RequestFactory.CreateAuthorizedRequest(EndpointRegistry.CheckNicknameDuplication, new object[] { nickname });
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(packet, backendCallback, true);
        }

        #endregion

        #region ConfirmPassword
        /// <summary>
        /// The password goes in customGamerPassword, the key the sign-in packet also uses. There is
        /// no try/catch, so build exceptions reach the caller. Multi-character logins get the 428
        /// error request.
        /// </summary>
        private SignedRequest _MakeConfirmPasswordPacket(string password)
        {
            if (Backend.IsMultiCharacterLogin)
            {
                return _ParameterValidationFailExceptionWithCharacterLogin(EndpointRegistry.ConfirmCustomPassword);
            }
            else
            {
                Param param = new Param();
                param.Add("customGamerPassword", password);

                SignedRequest packet = RequestFactory.CreateAuthorizedBodyRequest<SortedList>(EndpointRegistry.ConfirmCustomPassword, param.GetValue(), null);
                return packet;
            }
        }
        public BackendReturnObject ConfirmPassword(string password)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(_MakeConfirmPasswordPacket(password), true);
        }
        public void ConfirmPassword(string password, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(_MakeConfirmPasswordPacket(password), backendCallback, true);
        }

        #endregion

        #region CustomSignIn
        /// <summary>
        /// type both selects the endpoint and is sent in the payload. Example: "customSignUp"
        /// targets CustomSignUp; any other string, including "customLogin", targets CustomLogin.
        /// </summary>
        private SignedRequest _MakeSignInPacket(string id, string password, string etc, string type)
        {
            ApiRequest protocol;

            if (type == "customSignUp")
            {
                protocol = EndpointRegistry.CustomSignUp;
            }
            else
            {
                protocol = EndpointRegistry.CustomLogin;
            }

            try
            {
                Param param = new Param();

                if (Backend.AppConfig.IsValidAppId())
                {
                    param.Add("app_id", Backend.AppConfig.PackageName);
                }

                param.Add("os", Backend.AppConfig.Platform.ToString());
                param.Add("os_version", Backend.AppConfig.OsVersion);

                if (Backend.AppConfig.Platform.Equals(PlatformKind.android))
                {
                    param.Add("google_hash", Backend.AppConfig.HashString);
                }

                param.Add("device", Backend.AppConfig.DeviceModel);
                param.Add("type", type);
                // etc is sent as given. The shorter overloads pass an empty string.
                param.Add("etc", etc);
                param.Add("publicKey", Utils.Singleton<RsaCipher>.GetInstance.ExportPublicKeyPem());
                param.Add("customGamerId", id);
                param.Add("customGamerPassword", password);

                if (Backend.LocationProperties.IsLoadLocation)
                {
                    param.Add("locationProperties", Backend.LocationProperties.CreateLocationParam());
                }

                SignedRequest packet = RequestFactory.CreatePublicRequest(protocol, param.GetValue(), null);
                return packet;
            }
            catch (Exception e)
            {
                SignedRequest packet = RequestFactory.CreateErrorRequest(protocol, 400, "BadRequestException", e.Message);
                return packet;
            }
        }
        /// <summary>
        /// Saves tokens and reports through PollCallEvent in the same pattern as AutoSignIn. It
        /// passes false as the sender flag that most calls in this class pass as true.
        /// </summary>
        public BackendReturnObject CustomSignIn(string id, string password, string etc)
        {
            SignedRequest packet = _MakeSignInPacket(id, password, etc, "customLogin");
            BackendReturnObject bro = _OnTokenLoginCallback(Backend.GetRequestSender().SendRequest<BackendReturnObject>(packet, false));
            Logger.PollCallEvent(packet.ClientId, bro, packet.hasExceptionEntry);
            return bro;
        }
        /// <summary>
        /// Delegates with an empty etc, so the server receives an empty etc field rather than none.
        /// </summary>
        public BackendReturnObject CustomSignIn(string id, string password)
        {
            return CustomSignIn(id, password, "");
        }
        /// <summary>
        /// Token saving happens in _TokenLoginCallback before PollCallEvent and the caller's
        /// callback run. backendCallback must not be null.
        /// </summary>
        public void CustomSignIn(string id, string password, string etc, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            SignedRequest packet = _MakeSignInPacket(id, password, etc, "customLogin");

            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(packet, callback =>
            {
                _TokenLoginCallback(callback, saved =>
                {
                    Logger.PollCallEvent(packet.ClientId, saved, packet.hasExceptionEntry);
                    backendCallback.Invoke(saved);
                });
            }, false);
        }
        public void CustomSignIn(string id, string password, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            CustomSignIn(id, password, "", backendCallback);
        }

        #endregion

        #region CustomSignUp
        /// <summary>
        /// Uses the same packet builder as CustomSignIn with type customSignUp. A successful
        /// sign-up is saved like a login, so Backend.IsLogin becomes true afterwards.
        /// </summary>
        public BackendReturnObject CustomSignUp(string id, string password, string etc)
        {
            SignedRequest packet = _MakeSignInPacket(id, password, etc, "customSignUp");
            BackendReturnObject bro = _OnTokenLoginCallback(Backend.GetRequestSender().SendRequest<BackendReturnObject>(packet, false));
            Logger.PollCallEvent(packet.ClientId, bro, packet.hasExceptionEntry);
            return bro;
        }
        public BackendReturnObject CustomSignUp(string id, string password)
        {
            return CustomSignUp(id, password, "");
        }
        public void CustomSignUp(string id, string password, string etc, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            SignedRequest packet = _MakeSignInPacket(id, password, etc, "customSignUp");

            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(packet, callback =>
            {
                // Only the async sign-up logs the raw result with LogReturnObject before token
                // saving. The blocking overload goes straight to _OnTokenLoginCallback.
                Logger.LogReturnObject(callback);

                _TokenLoginCallback(callback, saved =>
                {
                    Logger.PollCallEvent(packet.ClientId, saved, packet.hasExceptionEntry);                    
                    backendCallback.Invoke(saved);
                });
            }, false);
        }
        public void CustomSignUp(string id, string password, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            CustomSignUp(id, password, "", backendCallback);
        }

        #endregion

        #region DeleteAccount
        /// <summary>
        /// Builds the withdrawal request with the grace period and the tokens of the current
        /// session.
        /// </summary>
        private SignedRequest _MakeDeleteAccountPacket(int graceHours)
        {
            try
            {
                // Negative grace periods are clamped. Example: -5 is sent as 0, and 24 is sent
                // unchanged.
                if (graceHours < 0)
                {
                    graceHours = 0;
                }

                Param param = new Param();
                // When an account-level IdToken exists, the IdToken/SessionState pair is sent.
                // Otherwise the main accessToken/refreshToken pair is sent.
                bool hasCharacterAccessToken = !string.IsNullOrEmpty(TokenStore.GetIdToken());

                if (hasCharacterAccessToken)
                {
                    param.Add("accessToken", TokenStore.GetIdToken());
                    param.Add("refreshToken", TokenStore.GetSessionState());
                }                
                else
                {
                    param.Add("accessToken", TokenStore.accessToken);
                    param.Add("refreshToken", TokenStore.refreshToken);
                }
                param.Add("hours", graceHours);

                // The request style follows the same choice: an attached-token body request for
                // the account-level pair, and an authorized body request for the main pair.
                if (hasCharacterAccessToken)
                {
                    return RequestFactory.CreateAttachedTokenBodyRequest<SortedList>(EndpointRegistry.WithdrawAccount, param.GetValue(), null);
                }
                else
                {
                    return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(EndpointRegistry.WithdrawAccount, param.GetValue(), null);
                }                
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(EndpointRegistry.WithdrawAccount, 400, "BadRequestException", e.Message);
            }
        }
        public BackendReturnObject DeleteAccount(int graceHours)
        {
            try
            {
                // Local player state is wiped only after the server confirms. A failed response
                // leaves tokens, flags and stored keys intact.
                BackendReturnObject bro = Backend.GetRequestSender().SendRequest<BackendReturnObject>(_MakeDeleteAccountPacket(graceHours), true);
                if (bro.IsSuccess())
                {
                    _ClearPlayerInfo();
                }
                return bro;
            }
            catch (Exception e)
            {
                // An exception from sending or from _ClearPlayerInfo becomes a 400 ClientException
                // result that is logged against WithdrawAccount instead of propagating.
                BackendReturnObject bro = new BackendReturnObject() { StatusCode = 400, ErrorCode = "ClientException", Message = e.Message };
                Logger.LogRequestResult(EndpointRegistry.WithdrawAccount, bro);
                return bro;
            }
        }
        public void DeleteAccount(int graceHours, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            // Same rules as the blocking overload. The try covers the clearing and the callback
            // invocation, so an exception thrown by the caller's own callback also produces a
            // second invocation with a ClientException result.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(_MakeDeleteAccountPacket(graceHours), (callback) =>
            {
                try
                {
                    if (callback.IsSuccess())
                    {
                        _ClearPlayerInfo();
                    }
                    backendCallback.Invoke(callback);
                }
                catch (Exception e)
                {
                    BackendReturnObject exception = new BackendReturnObject() { StatusCode = 400, ErrorCode = "ClientException", Message = e.Message };
                    Logger.LogRequestResult(EndpointRegistry.WithdrawAccount, exception);
                    backendCallback.Invoke(exception);
                }
            }, true);
        }

        #endregion

        #region Elevation

        /// <summary>
        /// An authorized request to Elevate with no arguments. Build exceptions become a 400 error
        /// request.
        /// </summary>
        private SignedRequest _MakeElevationPacket()
        {
            ApiRequest protocol = EndpointRegistry.Elevate;

            try
            {
                return RequestFactory.CreateAuthorizedRequest(protocol, null);
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(protocol, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// SignIn with useHelper true, so the follow-up login always uses camelCase token keys. It
        /// takes IdToken/SessionState when those are set.
        /// </summary>
        private SignedRequest _MakeSignInPostPacket()
        {
            return _MakeLoginPacket(LoginApiType.SignIn, false, true);
        }
        /// <summary>
        /// Token 정보를 갱신하고 savedToken 이벤트를 호출합니다.
        /// </summary>
        public BackendReturnObject Elevate()
        {
            // Elevation is two requests in order: Elevate first, then a token login whose response
            // replaces the stored tokens through _SaveToken.
            SignedRequest elevationPacket = _MakeElevationPacket();

            BackendReturnObject elevateCallback = Backend.GetRequestSender().SendRequest<BackendReturnObject>(elevationPacket, true);

            // If elevation fails, no token login is sent and the elevation result is returned.
            if (!elevateCallback.IsSuccess())
            {
                return elevateCallback;
            }

            SignedRequest tokenPacket = _MakeSignInPostPacket();

            // The saved result is what the caller receives. If saving fails, it carries a 400
            // ClientException even though both requests succeeded.
            BackendReturnObject saved = _OnTokenLoginCallback(Backend.GetRequestSender().SendRequest<BackendReturnObject>(tokenPacket, true));
            Logger.PollCallEvent(tokenPacket.ClientId, saved, tokenPacket.hasExceptionEntry);

            return saved;
        }

        /// <summary>
        /// Token 정보를 갱신하고 savedToken 이벤트를 호출합니다.
        /// </summary>
        public void Elevate(Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            SignedRequest elevationPacket = _MakeElevationPacket();
            // The token packet is built only inside the success branch, so it reads the token
            // state as it is after the elevation response arrives.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(elevationPacket, (elevateCallback) =>
            {
                if (!elevateCallback.IsSuccess())
                {
                    backendCallback.Invoke(elevateCallback);
                }
                else
                {
                    SignedRequest tokenPacket = _MakeSignInPostPacket();

                    Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(tokenPacket, (tokenCallback) =>
                    {
                        // The tokens are saved in a SendTask before PollCallEvent and
                        // backendCallback run.
                        _TokenLoginCallback(tokenCallback, saved =>
                        {
                            Logger.PollCallEvent(tokenPacket.ClientId, saved, tokenPacket.hasExceptionEntry);
                            backendCallback.Invoke(saved);
                        });
                    }, true);
                }
            }, true);
        }
        #endregion

        #region ExistSocialMediaId
        /// <summary>
        /// Checks whether a federation token already maps to a backend user. Multi-character logins
        /// get the 428 error request before any parameters are built.
        /// </summary>
        private SignedRequest _MakeExistSocialMediaPacket(string accessToken, FederationType type)
        {
            ApiRequest protocol = EndpointRegistry.CheckUserInBackend;

            try
            {
                if (Backend.IsMultiCharacterLogin)
                {
                    return _ParameterValidationFailExceptionWithCharacterLogin(protocol);
                }


                Param param = new Param();
                // Sends the federation type and token with app_id, google_hash and os only.
                // os_version, device and the public key used by the sign-in builders are not
                // included.
                param.Add("federationType", type.ToString().ToLower());
                param.Add("federationToken", accessToken);

                if (Backend.AppConfig.IsValidAppId())
                {
                    param.Add("app_id", Backend.AppConfig.PackageName);
                }
                if (Backend.AppConfig.Platform.Equals(PlatformKind.android))
                {
                    param.Add("google_hash", Backend.AppConfig.HashString);
                }
                param.Add("os", Backend.AppConfig.Platform.ToString());

                // CreateFederationRequest is used here instead of the public or authorized
                // builders used by the sign-in methods.
                SignedRequest packet = RequestFactory.CreateFederationRequest(protocol, param.GetValue());
                return packet;
            }
            catch (Exception e)
            {
                SignedRequest packet = RequestFactory.CreateErrorRequest(protocol, 400, "BadRequestException", e.Message);
                return packet;
            }
        }
        public BackendReturnObject ExistSocialMediaId(string accessToken, FederationType type)
        {
            BackendReturnObject bro = Backend.GetRequestSender().SendRequest<BackendOtherPlayerReturnObject>(_MakeExistSocialMediaPacket(accessToken, type), true);
            return bro;
        }
        public void ExistSocialMediaId(string accessToken, FederationType type, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(_MakeExistSocialMediaPacket(accessToken, type), backendCallback, true);
        }

        #endregion

        #region FindAccountIdByEmail
        /// <summary>
        /// Builds the request with CreateJsonRequest rather than an authorized builder and has no
        /// try/catch. Multi-character logins get the 428 error request.
        /// </summary>
        private SignedRequest _MakeFindAccountIdPacket(string email)
        {
            if (Backend.IsMultiCharacterLogin)
            {
                return _ParameterValidationFailExceptionWithCharacterLogin(EndpointRegistry.FindCustomId);
            }
            else
            {
                Param param = new Param();
                param.Add("email", email);
                //일반 유저 타입조건 추가
                param.Add("gamerType", "gamer");

                return RequestFactory.CreateJsonRequest(EndpointRegistry.FindCustomId, param.GetValue());
            }
        }

        public BackendReturnObject FindAccountIdByEmail(string emailAddress)
        {
            BackendReturnObject bro = Backend.GetRequestSender().SendRequest<BackendReturnObject>(_MakeFindAccountIdPacket(emailAddress), true);
            return bro;
        }
        public void FindAccountIdByEmail(string emailAddress, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(_MakeFindAccountIdPacket(emailAddress), backendCallback, true);
        }

        #endregion

        #region GetGPGS2AccessToken
        /// <summary>
        /// Throws when any of the three configured keys is missing, naming the key and including
        /// the response message. GetGPGS2AccessToken catches this and turns it into a 400
        /// GoogleOAuthException result.
        /// </summary>
        private JsonData _ReadGPGS2Config(BackendReturnObject bro)
        {
            JsonData json = bro.GetJson();
            if (json.ContainsKey(_clientIdKey) == false)
            {
                throw new Exception(_clientIdKey + " is not exist in " + bro.Message);
            }

            if (json.ContainsKey(_clientSecretKey) == false)
            {
                throw new Exception(_clientSecretKey + " is not exist in " + bro.Message);
            }

            if (json.ContainsKey(_redirectKey) == false)
            {
                throw new Exception(_redirectKey + " is not exist in " + bro.Message);
            }

            return bro.GetJson();
        }

        /// <summary>
        /// Converts the raw ApiResponse of the token exchange into a BackendReturnObject. On
        /// success, the status and raw JSON body pass through with Message "Success"; on failure,
        /// the status is kept and ErrorCode is set.
        /// </summary>
        private BackendReturnObject _OnGetGPGS2AccessTokenCallback(ApiResponse callback)
        {
            BackendReturnObject convertedData = new BackendReturnObject();

            if (callback.IsSuccess())
            {
                convertedData.StatusCode = callback.StatusCode;
                convertedData.Message = "Success";
                convertedData.ReturnValue = callback.JsonValue;
            }
            else
            {
                try
                {
                    // The body is parsed before the status checks. A body that LitJson cannot
                    // parse lands in the catch below as GoogleParseException, so the status-based
                    // messages apply only to parseable bodies.
                    JsonData json = JsonMapper.ToObject(callback.JsonValue);
                    if (callback.StatusCode == 401)
                    {
                        convertedData.StatusCode = callback.StatusCode;
                        convertedData.ErrorCode = "GoogleOAuthException";
                        convertedData.Message = "[GPGS] Unauthorized Error. Check Client ID or Client Secret Key.";
                    }
                    else if (callback.StatusCode == 400 && callback.Message.Contains("Bad Request"))
                    {
                        convertedData.StatusCode = callback.StatusCode;
                        convertedData.ErrorCode = "GoogleOAuthException";
                        convertedData.Message = "[GPGS] Bad Request Error. Check GPGS Authorization Code or Redirect URI.";
                    }
                    else if (string.IsNullOrEmpty(callback.JsonValue))
                    {
                        convertedData.StatusCode = callback.StatusCode;
                        convertedData.ErrorCode = "GoogleOAuthException";
                        convertedData.Message = "ReturnValue is null";
                    }
                    else
                    {
                        // Otherwise the message joins the body's error and error_description
                        // fields. Example: {"error":"e1","error_description":"d1"} with status 403
                        // gives "e1 : d1". A missing field ends in the catch below.
                        convertedData.StatusCode = callback.StatusCode;
                        convertedData.ErrorCode = "GoogleOAuthException";
                        convertedData.Message = json["error"].ToString() + " : " + json["error_description"].ToString();
                    }
                }
                catch (Exception e)
                {
                    convertedData.StatusCode = callback.StatusCode;
                    convertedData.ErrorCode = "GoogleParseException";
                    convertedData.Message = e.Message;
                }
            }

            return convertedData;
        }
        /// <summary>
        /// Performs the token exchange itself with a form-urlencoded POST body built from the auth
        /// code and the config values read by _ReadGPGS2Config.
        /// </summary>
        private BackendReturnObject _RequestGetGPGS2AccessToken(string authCode, JsonData clientConfig, string redirectUrl)
        {
            SignedRequest httpRequestWrapper = new SignedRequest(EndpointRegistry.GetGpgsAccessTokenForGoogle, null);
            httpRequestWrapper.SetParameter("Content-Type", "application/x-www-form-urlencoded");

            // Every value is URL-escaped. The redirect URI falls back to the config value when
            // redirectUrl is null or empty; example: GetGPGS2AccessToken(code) passes an empty
            // string, so the configured redirect URI is sent.
            httpRequestWrapper.Payload = "code=" + Uri.EscapeDataString(authCode) +
                                        "&client_id=" + Uri.EscapeDataString(clientConfig[_clientIdKey].ToString()) +
                                        "&client_secret=" + Uri.EscapeDataString(clientConfig[_clientSecretKey].ToString()) +
                                        "&grant_type=authorization_code" +
                                        "&redirect_uri=" + Uri.EscapeDataString(string.IsNullOrEmpty(redirectUrl) ? clientConfig[_redirectKey].ToString() : redirectUrl);

            // SendRequestWithoutBro returns the raw ApiResponse, which is then mapped by
            // _OnGetGPGS2AccessTokenCallback.
            ApiResponse callback = Backend.GetRequestSender().SendRequestWithoutBro(httpRequestWrapper, true);
            return _OnGetGPGS2AccessTokenCallback(callback);
        }
        /// <summary>
        /// Same form body as the blocking version. A build exception here, such as a missing config
        /// value, propagates to the caller's try in GetGPGS2AccessToken.
        /// </summary>
        private void _RequestGetGPGS2AccessTokenAsync(string authCode, JsonData clientConfig, string redirectUrl, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            SignedRequest httpRequestWrapper = new SignedRequest(EndpointRegistry.GetGpgsAccessTokenForGoogle, null);
            httpRequestWrapper.SetParameter("Content-Type", "application/x-www-form-urlencoded");

            httpRequestWrapper.Payload = "code=" + Uri.EscapeDataString(authCode) +
                                        "&client_id=" + Uri.EscapeDataString(clientConfig[_clientIdKey].ToString()) +
                                        "&client_secret=" + Uri.EscapeDataString(clientConfig[_clientSecretKey].ToString()) +
                                        "&grant_type=authorization_code" +
                                        "&redirect_uri=" + Uri.EscapeDataString(string.IsNullOrEmpty(redirectUrl) ? clientConfig[_redirectKey].ToString() : redirectUrl);

            Backend.GetRequestSender().SendRequestWithoutBroAsync(httpRequestWrapper, true, (callback) =>
            {
                BackendReturnObject convertedData = new BackendReturnObject();

                try
                {
                    // A failure inside the mapping becomes a 400 GoogleOAuthException instead of
                    // escaping the callback. backendCallback may be null.
                    convertedData = _OnGetGPGS2AccessTokenCallback(callback);
                }
                catch (Exception e)
                {
                    convertedData.ErrorCode = "GoogleOAuthException";
                    convertedData.Message = e.Message;
                    convertedData.StatusCode = 400;
                }

                backendCallback?.Invoke(convertedData);
            });
        }

        /// <summary>
        /// Two requests in order: the backend first returns the client configuration for this auth
        /// code, then the code is exchanged with the token endpoint using that configuration.
        /// </summary>
        public BackendReturnObject GetGPGS2AccessToken(string authCode, string redirectUrl)
        {
            SignedRequest packet = RequestFactory.CreatePublicRequest(EndpointRegistry.GetGpgsAccessTokenInBackend, new Param().Add("authCode", authCode).GetValue(), null);

            BackendReturnObject bro = Backend.GetRequestSender().SendRequest<BackendReturnObject>(packet, true);

            try
            {
                // A failed config request is returned unchanged, without contacting the token
                // endpoint.
                if (!bro.IsSuccess())
                {
                    return bro;
                }
                else
                {
                    return _RequestGetGPGS2AccessToken(authCode, _ReadGPGS2Config(bro), redirectUrl);
                }

            }
            catch (Exception e)
            {
                // Any exception from reading the config or from the exchange becomes a 400
                // GoogleOAuthException result.
                return new BackendReturnObject() { ErrorCode = "GoogleOAuthException", Message = e.Message, StatusCode = 400 };
            }
        }
        /// <summary>
        /// Passes an empty redirect URL, which makes the exchange use the redirect URI from the
        /// config response.
        /// </summary>
        public BackendReturnObject GetGPGS2AccessToken(string authCode)
        {
            return GetGPGS2AccessToken(authCode, string.Empty);
        }
        /// <summary>
        /// Mirrors the blocking flow. backendCallback is handed to the async exchange, so the
        /// caller receives the converted token-endpoint result, not the config response.
        /// </summary>
        public void GetGPGS2AccessToken(string authCode, string redirectUrl, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            SignedRequest packet = RequestFactory.CreatePublicRequest(EndpointRegistry.GetGpgsAccessTokenInBackend, new Param().Add("authCode", authCode).GetValue(), null);

            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(packet, (Callback) =>
            {
                try
                {
                    if (!Callback.IsSuccess())
                    {
                        backendCallback?.Invoke(Callback);
                        return;
                    }

                    // _ReadGPGS2Config can throw here before the second request starts. The catch
                    // below reports that as a GoogleOAuthException.
                    _RequestGetGPGS2AccessTokenAsync(authCode, _ReadGPGS2Config(Callback), redirectUrl, backendCallback);
                }
                catch (Exception e)
                {
                    backendCallback?.Invoke(new BackendReturnObject() { ErrorCode = "GoogleOAuthException", Message = e.Message, StatusCode = 400 });
                }
            }, true);
        }
        public void GetGPGS2AccessToken(string authCode, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GetGPGS2AccessToken(authCode, string.Empty, backendCallback);
        }

        #endregion

        #region PlayerInfo
        /// <summary>
        /// Shared by both GetMyPlayerInfo variants. Only the endpoint differs, and the response is
        /// deserialized as BackendMyPlayerReturnObject for lazy parsing.
        /// </summary>
        private BackendMyPlayerReturnObject _RequestGetMyPlayerInfo(ApiRequest protocol)
        {
            return Backend.GetRequestSender().SendRequest<BackendMyPlayerReturnObject>(RequestFactory.CreateAuthorizedRequest(protocol, null), true);
        }

        private void _RequestGetMyPlayerInfoAsync(ApiRequest protocol, Backend.BackendCallback<BackendMyPlayerReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendMyPlayerReturnObject>(RequestFactory.CreateAuthorizedRequest(protocol, null), callback, true);
        }

        /// <summary>
        /// V2 and non-V2 variants send the same authorized request with no arguments to different
        /// endpoints.
        /// </summary>
        public BackendMyPlayerReturnObject GetMyPlayerInfoV2()
        {
            return _RequestGetMyPlayerInfo(EndpointRegistry.GetUserInfoV2);
        }
        public void GetMyPlayerInfoV2(Backend.BackendCallback<BackendMyPlayerReturnObject> backendCallback)
        {
            _RequestGetMyPlayerInfoAsync(EndpointRegistry.GetUserInfoV2, backendCallback);
        }
        public BackendMyPlayerReturnObject GetMyPlayerInfo()
        {
            return _RequestGetMyPlayerInfo(EndpointRegistry.GetUserInfo);
        }
        public void GetMyPlayerInfo(Backend.BackendCallback<BackendMyPlayerReturnObject> backendCallback)
        {
            _RequestGetMyPlayerInfoAsync(EndpointRegistry.GetUserInfo, backendCallback);
        }

        /// <summary>
        /// Lookups by nickname use CreateFormattedUrlRequest with the nickname as the format
        /// argument, unlike the authorized requests used for the inDate lookups.
        /// </summary>
        private BackendOtherPlayerReturnObject _RequestGetPlayerInfoByDisplayName(ApiRequest protocol, string nickname)
        {
            return Backend.GetRequestSender().SendRequest<BackendOtherPlayerReturnObject>(RequestFactory.CreateFormattedUrlRequest(protocol, new object[] { nickname }), true);
        }
        private void _RequestGetPlayerInfoByDisplayNameAsync(ApiRequest protocol, string nickname, Backend.BackendCallback<BackendOtherPlayerReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendOtherPlayerReturnObject>(RequestFactory.CreateFormattedUrlRequest(protocol, new object[] { nickname }), callback, true);
        }
        public BackendOtherPlayerReturnObject GetPlayerInfoByDisplayNameV2(string nickname)
        {
            return _RequestGetPlayerInfoByDisplayName(EndpointRegistry.GetUserInfoByNickNameV2, nickname);
        }
        public void GetPlayerInfoByDisplayNameV2(string nickname, Backend.BackendCallback<BackendOtherPlayerReturnObject> backendCallback)
        {
            _RequestGetPlayerInfoByDisplayNameAsync(EndpointRegistry.GetUserInfoByNickNameV2, nickname, backendCallback);
        }

        public BackendOtherPlayerReturnObject GetPlayerInfoByDisplayName(string nickname)
        {
            return _RequestGetPlayerInfoByDisplayName(EndpointRegistry.GetUserInfoByNickName, nickname);
        }
        public void GetPlayerInfoByDisplayName(string nickname, Backend.BackendCallback<BackendOtherPlayerReturnObject> backendCallback)
        {
            _RequestGetPlayerInfoByDisplayNameAsync(EndpointRegistry.GetUserInfoByNickName, nickname, backendCallback);
        }

        /// <summary>
        /// Lookups by inDate pass the value as the argument of an authorized request, and the
        /// result is parsed by BackendOtherPlayerReturnObject.
        /// </summary>
        private BackendOtherPlayerReturnObject _RequestGetPlayerInfoByInDate(ApiRequest protocol, string playerInDate)
        {
            return Backend.GetRequestSender().SendRequest<BackendOtherPlayerReturnObject>(RequestFactory.CreateAuthorizedRequest(protocol, new object[] { playerInDate }), true);
        }

        private void _RequestGetPlayerInfoByInDateAsync(ApiRequest protocol, string playerInDate, Backend.BackendCallback<BackendOtherPlayerReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendOtherPlayerReturnObject>(RequestFactory.CreateAuthorizedRequest(protocol, new object[] { playerInDate }), callback, true);
        }
        public BackendOtherPlayerReturnObject GetPlayerInfoByInDateV2(string playerInDate)
        {
            return _RequestGetPlayerInfoByInDate(EndpointRegistry.GetUserInfoByInDateV2, playerInDate);
        }
        public void GetPlayerInfoByInDateV2(string playerInDate, Backend.BackendCallback<BackendOtherPlayerReturnObject> backendCallback)
        {
            _RequestGetPlayerInfoByInDateAsync(EndpointRegistry.GetUserInfoByInDateV2, playerInDate, backendCallback);
        }

        public BackendOtherPlayerReturnObject GetPlayerInfoByInDate(string playerInDate)
        {
            return _RequestGetPlayerInfoByInDate(EndpointRegistry.GetUserInfoByInDate, playerInDate);
        }
        public void GetPlayerInfoByInDate(string playerInDate, Backend.BackendCallback<BackendOtherPlayerReturnObject> backendCallback)
        {
            _RequestGetPlayerInfoByInDateAsync(EndpointRegistry.GetUserInfoByInDate, playerInDate, backendCallback);
        }
        #endregion

        #region Guest

        /// <summary>
        /// A fresh GUID per call; GuestLogin prefixes it with "guest-" to form the stored guest id.
        /// </summary>
        private static string _CreateGuestId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Returns whatever GuestLogin stored under GuestID, or the store's value for a missing
        /// key.
        /// </summary>
        public string GetGuestID()
        {
            return Utils.Singleton<LocalDataStore>.GetInstance.GetValue("GuestID");
        }

        /// <summary>
        /// The guest password is derived from the id alone, so a later sign-in can recompute it
        /// from the stored id. Example: "guest-x" gives the Base64 text of its UTF-8 bytes,
        /// "Z3Vlc3QteA==".
        /// </summary>
        private string _GetRawGuestPassword(string id)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(id));
        }

        /// <summary>
        /// Removes the stored id and saves immediately. No request is sent, so the server-side
        /// guest account and the current session are untouched.
        /// </summary>
        public void DeleteGuestInfo()
        {
            Utils.Singleton<LocalDataStore>.GetInstance.Remove("GuestID");
            Utils.Singleton<LocalDataStore>.GetInstance.Save();
        }
        /// <summary>
        /// Signs up a new guest when no id is stored, and signs in with the stored id otherwise.
        /// Both paths go through the custom sign-in/sign-up methods and their token saving.
        /// </summary>
        public BackendReturnObject GuestLogin(string etc)
        {
            string savedGuestId = Utils.Singleton<LocalDataStore>.GetInstance.GetValue("GuestID");
            string guestPassword = string.Empty;

            BackendReturnObject resultCallback = null;
            if (string.IsNullOrEmpty(savedGuestId))
            {
                // Example: a GUID g becomes the id "guest-g", and its password is the Base64 of
                // that id.
                string guid = _CreateGuestId();
                savedGuestId = string.Format("guest-{0}", guid);
                guestPassword = _GetRawGuestPassword(savedGuestId);
                resultCallback = CustomSignUp(savedGuestId, guestPassword, etc);
            }
            else
            {
                guestPassword = _GetRawGuestPassword(savedGuestId);
                resultCallback = CustomSignIn(savedGuestId, guestPassword, etc);
            }

            // The id is stored only after a successful login, so a failed sign-up leaves no id
            // behind and the next call tries a new sign-up. On the sign-in path the same id is
            // written again.
            if (!string.IsNullOrEmpty(savedGuestId) && resultCallback.IsSuccess())
            {
                Utils.Singleton<LocalDataStore>.GetInstance.SetValue("GuestID", savedGuestId);
                Utils.Singleton<LocalDataStore>.GetInstance.Save();
            }


            return resultCallback;
        }
        public BackendReturnObject GuestLogin()
        {
            return GuestLogin("");
        }
        /// <summary>
        /// Unlike the blocking overload, only the sign-up path stores the id. The sign-in path
        /// passes backendCallback straight to CustomSignIn.
        /// </summary>
        public void GuestLogin(string etc, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            var savedGuestId = Utils.Singleton<LocalDataStore>.GetInstance.GetValue("GuestID");

            string guestPassword = string.Empty;
            if (string.IsNullOrEmpty(savedGuestId))
            {
                string guid = _CreateGuestId();
                savedGuestId = string.Format("guest-{0}", guid);
                guestPassword = _GetRawGuestPassword(savedGuestId);
                CustomSignUp(savedGuestId, guestPassword, etc, loginCallback =>
                {
                    if (!loginCallback.IsSuccess())
                    {
                        backendCallback.Invoke(loginCallback);
                        return;
                    }
                    Utils.Singleton<LocalDataStore>.GetInstance.SetValue("GuestID", savedGuestId);
                    // The store is saved in a SendTask, and the caller is notified only in the
                    // continuation after the save.
                    Backend.GetRequestSender().SendTask(
                        () => { Utils.Singleton<LocalDataStore>.GetInstance.Save(); }, () =>
                        {
                            backendCallback.Invoke(loginCallback);
                        });
                });
            }
            else
            {
                guestPassword = _GetRawGuestPassword(savedGuestId);
                CustomSignIn(savedGuestId, guestPassword, etc, backendCallback);
            }
        }
        public void GuestLogin(Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GuestLogin("", backendCallback);
        }

        #endregion

        #region IsAccessTokenAlive

        /// <summary>
        /// Both overloads simply delegate to VerifyToken.
        /// </summary>
        public BackendReturnObject IsAccessTokenAlive()
        {
            return VerifyToken();
        }
        public void IsAccessTokenAlive(Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            VerifyToken(backendCallback);
        }

        #endregion

        #region ParameterValidationFailException - STACK MANAGE

        /// <summary>
        /// Shared refusal for endpoints that cannot be called under a character login: an error
        /// request with status 428 and ErrorCode CharacterBlock.
        /// </summary>
        private SignedRequest _ParameterValidationFailExceptionWithCharacterLogin(ApiRequest protocol)
        {
            return RequestFactory.CreateErrorRequest(protocol, 428, "CharacterBlock", "Can not call by Character Login");
        }

        #endregion

        #region ResetPasswordByEmail
        /// <summary>
        /// Builds the reset request with CreateJsonRequest, sending the custom id and email.
        /// Multi-character logins get the 428 error request.
        /// </summary>
        private SignedRequest _MakeResetPasswordPacket(string customId, string emailAddress)
        {
            if (Backend.IsMultiCharacterLogin)
            {
                return _ParameterValidationFailExceptionWithCharacterLogin(EndpointRegistry.ResetPassword);
            }
            else
            {
                Param param = new Param();
                param.Add("customGamerId", customId);
                param.Add("email", emailAddress);

                return RequestFactory.CreateJsonRequest(EndpointRegistry.ResetPassword, param.GetValue());
            }
        }
        public BackendReturnObject ResetPasswordByEmail(string customId, string emailAddress)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(_MakeResetPasswordPacket(customId, emailAddress), true);
        }
        public void ResetPasswordByEmail(string customId, string emailAddress, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(_MakeResetPasswordPacket(customId, emailAddress), backendCallback, true);
        }

        #endregion

        #region ReSignIn
        /// <summary>
        /// The public re-sign-in is never silent. It sends the main tokens and saves the response
        /// as a normal login.
        /// </summary>
        public BackendReturnObject ReSignIn()
        {
            return ReSignInInternal(false);
        }
        /// <summary>
        /// isSilentRelogin affects two things: which tokens _MakeLoginPacket sends, and, under a
        /// multi-character login, whether the response is saved as an account-level token.
        /// </summary>
        internal BackendReturnObject ReSignInInternal(bool isSilentRelogin)
        {
            SignedRequest packet = _MakeLoginPacket(LoginApiType.ReSignIn, isSilentRelogin);

            BackendReturnObject bro = Backend.GetRequestSender().SendRequest<BackendReturnObject>(packet, true);

            // Example: silent with IsMultiCharacterLogin true goes to
            // _OnCharacterTokenLoginCallback, which updates only the account-level state. Every
            // other combination saves as a normal login.
            BackendReturnObject saved = isSilentRelogin && Backend.IsMultiCharacterLogin ? _OnCharacterTokenLoginCallback(bro) : _OnTokenLoginCallback(bro);
            Logger.PollCallEvent(packet.ClientId, saved, packet.hasExceptionEntry);

            return saved;
        }

        public void ReSignIn(Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            ReSignInInternalAsync(false, backendCallback);
        }

        internal void ReSignInInternalAsync(bool isSilentRelogin, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            SignedRequest packet = _MakeLoginPacket(LoginApiType.ReSignIn, isSilentRelogin);
            // The routing flag is computed before sending, so a change to IsMultiCharacterLogin
            // while the request is in flight does not switch the save path.
            bool isCharacterLogin = isSilentRelogin && Backend.IsMultiCharacterLogin;
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(packet, (callback) =>
            {
                // Reporting and the caller's callback are shared by both save paths and run after
                // the save completes.
                Backend.BackendCallback<BackendReturnObject> onSaved = saved =>
                {
                    Logger.PollCallEvent(packet.ClientId, saved, packet.hasExceptionEntry);
                    backendCallback.Invoke(saved);
                };

                if (isCharacterLogin)
                {
                    _CharacterTokenLoginCallback(callback, onSaved);
                }
                else
                {
                    _TokenLoginCallback(callback, onSaved);
                }
            }, true);
        }

        #endregion

        #region SocialMediaSignIn

        /// <summary>
        /// Builds the federation login request from device details, the RSA public key, the
        /// provider access token, the lowercased type and etc. Build exceptions become a 400 error
        /// request.
        /// </summary>
        private SignedRequest _MakeOauth2LoginPacket(string accessToken, FederationType type, string etc)
        {
            ApiRequest protocol = EndpointRegistry.AuthorizeFederation;

            try
            {
                Param param = new Param();
                if (Backend.AppConfig.IsValidAppId())
                {
                    param.Add("app_id", Backend.AppConfig.PackageName);
                }
                param.Add("os", Backend.AppConfig.Platform.ToString());
                param.Add("os_version", Backend.AppConfig.OsVersion);
                if (Backend.AppConfig.Platform.Equals(PlatformKind.android))
                {
                    param.Add("google_hash", Backend.AppConfig.HashString);
                }
                param.Add("device", Backend.AppConfig.DeviceModel);
                param.Add("publicKey", Utils.Singleton<RsaCipher>.GetInstance.ExportPublicKeyPem());
                param.Add("access_token", accessToken);
                param.Add("type", type.ToString().ToLower());
                param.Add("etc", etc);
                if (Backend.LocationProperties.IsLoadLocation)
                {
                    param.Add("locationProperties", Backend.LocationProperties.CreateLocationParam());
                }

                SignedRequest packet = RequestFactory.CreatePublicRequest(protocol, param.GetValue(), null);
                return packet;
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(protocol, 400, "BadRequestException", e.Message);
            }
        }
        /// <summary>
        /// Saves the tokens through _OnTokenLoginCallback on success, then reports through
        /// PollCallEvent.
        /// </summary>
        public BackendReturnObject SocialMediaSignIn(string accessToken, FederationType type, string etc)
        {
            SignedRequest packet = _MakeOauth2LoginPacket(accessToken, type, etc);

            BackendReturnObject bro = _OnTokenLoginCallback(Backend.GetRequestSender().SendRequest<BackendReturnObject>(packet, true));
            Logger.PollCallEvent(packet.ClientId, bro, packet.hasExceptionEntry);

            return bro;
        }
        public BackendReturnObject SocialMediaSignIn(string accessToken, FederationType type)
        {
            return SocialMediaSignIn(accessToken, type, "");
        }
        /// <summary>
        /// Token saving runs in _TokenLoginCallback before PollCallEvent and backendCallback.
        /// backendCallback must not be null.
        /// </summary>
        public void SocialMediaSignIn(string accessToken, FederationType type, string etc, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            SignedRequest packet = _MakeOauth2LoginPacket(accessToken, type, etc);

            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(packet, callback =>
            {
                _TokenLoginCallback(callback, afterSaveToken =>
                {
                    Logger.PollCallEvent(packet.ClientId, afterSaveToken, packet.hasExceptionEntry);
                    backendCallback.Invoke(afterSaveToken);
                });
            }, true);
        }
        public void SocialMediaSignIn(string accessToken, FederationType type, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            SocialMediaSignIn(accessToken, type, "", backendCallback);
        }


        #endregion

        #region VerifyToken

        /// <summary>
        /// When a main accessToken exists, an authorized request is built; otherwise an
        /// attached-token request is built, the same split used by sign-out.
        /// </summary>
        private SignedRequest _MakeVerifyTokenPacket()
        {
            try
            {
                if (!string.IsNullOrEmpty(TokenStore.accessToken))
                {
                    return RequestFactory.CreateAuthorizedRequest(EndpointRegistry.VerifyToken, null);
                }
                return RequestFactory.CreateAttachedTokenRequest(EndpointRegistry.VerifyToken, null);
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(EndpointRegistry.VerifyToken, 400, "BadRequestException", e.Message);
            }
        }
        public BackendReturnObject VerifyToken()
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(_MakeVerifyTokenPacket(), true);
        }
        /// <summary>
        /// Wraps backendCallback in a lambda that invokes it without a null check.
        /// </summary>
        public void VerifyToken(Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(_MakeVerifyTokenPacket(), afterCallback =>
            {
                backendCallback.Invoke(afterCallback);
            }, true);
        }

        #endregion
        /// <summary>
        /// 감싸진 litjson key로 value값 읽어옴
        /// </summary>
        private static string GetStringForRefreshToken(JsonData jsonData, string key)
        {
            // Returns an empty string when the key is missing or maps to null, so callers can test
            // with IsNullOrEmpty. Example: {"nickname":null} gives "".
            return jsonData.ContainsKey(key) && jsonData[key] != null ? jsonData[key].ToString() : string.Empty;
        }


        /// <summary>
        /// Reads the player's inDate from a login response, preferring gamerInDate. Example:
        /// {"inDate":"d"} with no gamerInDate gives "d". If both are present, gamerInDate wins.
        /// </summary>
        private static string GetStringForAccessToken(JsonData jsonData)
        {
            var gamerInDateString = GetStringForRefreshToken(jsonData, "gamerInDate");

            if (string.IsNullOrEmpty(gamerInDateString))
            {
                return GetStringForRefreshToken(jsonData, "inDate");
            }

            return gamerInDateString;
        }
        /// <summary>
        /// key 값이 exist 하면 credentialData에서 지움
        /// </summary>
        private static void DeleteAccessInfo(string value)
        {
            // Removes the key only when it holds a non-empty value. It does not save the store, so
            // callers must call Save afterwards.
            if (!string.IsNullOrEmpty(Utils.Singleton<LocalDataStore>.GetInstance.GetValue(value)))
            {
                Utils.Singleton<LocalDataStore>.GetInstance.Remove(value);
            }
        }

        /// <summary>
        /// Resets the account-level session: the secret key, IdToken and SessionState in memory,
        /// plus the three persisted account_* keys. The store is not saved here.
        /// </summary>
        internal static void ClearAccountStorage()
        {
            RequestHelper.SetSecretKey(null);
            TokenStore.SetIdToken(string.Empty);
            TokenStore.SetSessionState(string.Empty);

            DeleteAccessInfo("account_access_token");
            DeleteAccessInfo("account_refresh_token");
            DeleteAccessInfo("account_in_date");
        }

        /// <summary>
        /// Removes the persisted character selection that AutoSignIn uses to re-select a character.
        /// The store is not saved here.
        /// </summary>
        internal static void ClearCharacterStorage()
        {
            DeleteAccessInfo("character_uuid");
            DeleteAccessInfo("character_in_date");
        }

        /// <summary>
        /// CustomLogin, SocialLogin 에 CharacterLogin으로 통해 로그인 했는지 체크 (Token으로만 사용됨)
        /// </summary>
        internal static bool NeedsRefreshTokenPath()
        {
            // Example: with neither multi-login flag set, a non-empty IdToken alone makes this
            // true, and _MakeLoginPacket then uses camelCase token keys.
            return Backend.IsMultiAccountLogin || Backend.IsMultiCharacterLogin || !string.IsNullOrEmpty(TokenStore.GetIdToken());
        }

        /// <summary>
        /// Normal login save. It also updates Backend's player fields and flags.
        /// </summary>
        private BackendReturnObject _SaveToken(BackendReturnObject callback)
        {
            return _SaveToken(callback, false);
        }

        /// <summary>
        /// Account-level save used by silent character re-login. It passes isSilentRelogin true, so
        /// the main tokens and Backend's player fields are left as they are.
        /// </summary>
        private BackendReturnObject _SaveAccountToken(BackendReturnObject callback)
        {
            return _SaveToken(callback, true);
        }

        /// <summary>
        /// Applies a successful login response to local state and returns the result for the
        /// caller.
        /// </summary>
        private BackendReturnObject _SaveToken(BackendReturnObject callback, bool isSilentRelogin)
        {
            // The returned object comes from CloneJsonString; the catch below marks that object as
            // failed, not callback.
            BackendReturnObject saveToken = callback.CloneJsonString() as BackendReturnObject;
            try
            {
                JsonData json = callback.GetJson();
                string gamerType = GetStringForRefreshToken(json, "gamerType");
                // gamerType decides the branch below: "_account_" stores account-level tokens,
                // "_character_" keeps existing storage, and any other value clears account and
                // character storage.
                bool isAccountLogin = gamerType == "_account_";
                // The secret key arrives RSA-encrypted to the public key sent in the request. It
                // is decrypted with the private key, then passed through AesCipher to produce the
                // bytes given to RequestHelper.
                string encryptedKey = Utils.Singleton<RsaCipher>.GetInstance.DecryptWithPrivateKey(json["encryptedSecretKey"].ToString());
                byte[] secretKey = Utils.Singleton<AesCipher>.GetInstance.Encrypt(encryptedKey);
                string accessToken = json["accessToken"].ToString();
                string refreshToken = json["refreshToken"].ToString();
                
                string gamerInDateString = GetStringForAccessToken(json);

                if (isAccountLogin)
                {
                    // Character storage is cleared on a non-silent login unless the response's
                    // inDate matches the stored account_in_date. Example: stored "A" and response
                    // "B" clear it; response "A" keeps it; a silent re-login never clears it.
                    if (!(!string.IsNullOrEmpty(gamerInDateString) && gamerInDateString == Utils.Singleton<LocalDataStore>.GetInstance.GetValue("account_in_date")) && !isSilentRelogin)
                    {
                        ClearCharacterStorage();
                    }
                    // The account-level key and tokens are set in memory, then persisted under the
                    // account_* keys, so AutoSignIn and silent re-login can reuse them.
                    RequestHelper.SetSecretKey(secretKey);
                    TokenStore.SetIdToken(accessToken);
                    TokenStore.SetSessionState(refreshToken);

                    Utils.Singleton<LocalDataStore>.GetInstance.SetValue("account_access_token", TokenStore.GetIdToken());
                    Utils.Singleton<LocalDataStore>.GetInstance.SetValue("account_refresh_token", TokenStore.GetSessionState());
                    Utils.Singleton<LocalDataStore>.GetInstance.SetValue("account_in_date", gamerInDateString);
                    // A non-silent account login also becomes the main session, so the main key
                    // and tokens mirror the account-level ones.
                    if (!isSilentRelogin)
                    {
                        RequestHelper.SetSessionKey(secretKey);
                        TokenStore.accessToken = accessToken;
                        TokenStore.refreshToken = refreshToken;
                        Utils.Singleton<LocalDataStore>.GetInstance.SetValue("access_token", TokenStore.accessToken);
                        Utils.Singleton<LocalDataStore>.GetInstance.SetValue("refresh_token", TokenStore.refreshToken);
                    }
                }
                else
                {
                    // Example: gamerType "gamer" clears account and character storage, so a later
                    // AutoSignIn sees an empty SessionState. "_character_" leaves both untouched.
                    if (gamerType != "_character_")
                    {
                        ClearAccountStorage();
                        ClearCharacterStorage();
                    }
                    RequestHelper.SetSessionKey(secretKey);
                    TokenStore.accessToken = accessToken;
                    TokenStore.refreshToken = refreshToken;

                    Utils.Singleton<LocalDataStore>.GetInstance.SetValue("access_token", TokenStore.accessToken);
                    Utils.Singleton<LocalDataStore>.GetInstance.SetValue("refresh_token", TokenStore.refreshToken);
                }

                // Any successful save clears the blocked flag, including a silent re-login.
                Backend.ErrorHandler.IsBlocked = false;

                // A single Save persists every SetValue above, together with removals done by the
                // clear helpers.
                Utils.Singleton<LocalDataStore>.GetInstance.Save();

                // Backend's player fields and flags change only for non-silent saves. The nickname
                // falls back from nickname to gamerNickname.
                if (!isSilentRelogin)
                {
                    Backend.PlayerInDate = gamerInDateString;
                    string nickName = GetStringForRefreshToken(json, "nickname");
                    if (string.IsNullOrEmpty(nickName))
                    {
                        nickName = GetStringForRefreshToken(json, "gamerNickname");
                    }
                    Backend.PlayerNickName = nickName;
                    Backend.UID = GetStringForRefreshToken(json, "uid");
                    Backend.IsLogin = true;
                    // Example: gamerType "_account_" sets IsMultiAccountLogin true; "_character_"
                    // sets IsMultiCharacterLogin true; "gamer" sets NeedsElevation true. All three
                    // are false for any other value.
                    Backend.IsMultiCharacterLogin = gamerType == "_character_";
                    Backend.IsMultiAccountLogin = isAccountLogin;
                    Backend.NeedsElevation = gamerType == "gamer";
                }
            }
            catch (Exception e)
            {
                // Steps completed before the exception stay applied. For example, a missing
                // accessToken field throws after the secret key has been decrypted but before any
                // token is stored.
                saveToken.StatusCode = 400;
                saveToken.ErrorCode = "ClientException";
                saveToken.Message = string.Format("response process error\nexception type : {0}\nexception message : {1}", e.GetType(), e.Message);
            }
            try
            {
                // Compares the chat settings' access_token with the main token. A mismatch or a
                // failed lookup only logs a warning and does not change the returned result.
                Dictionary<string, string> chatSettingsKeys = Backend.GetGalvovelChatSettings();
                if (chatSettingsKeys["access_token"] != TokenStore.accessToken)
                {
                    throw new Exception();
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("ChatSettings Error : " + e.Message);
            }


            return saveToken;
        }

        /// <summary>
        /// Saves only successful responses. Failures are returned unchanged, so their tokens never
        /// reach TokenStore.
        /// </summary>
        private BackendReturnObject _OnTokenLoginCallback(BackendReturnObject callback)
        {
            if (!callback.IsSuccess())
            {
                return callback;
            }
            else
            {
                BackendReturnObject saveCallback = _SaveToken(callback);
                return saveCallback;
            }
        }

        /// <summary>
        /// Same gate as _OnTokenLoginCallback, but saves through the account-level path.
        /// </summary>
        private BackendReturnObject _OnCharacterTokenLoginCallback(BackendReturnObject callback)
        {
            if (!callback.IsSuccess())
            {
                return callback;
            }
            else
            {
                return _SaveAccountToken(callback);
            }
        }

        /// <summary>
        /// Async counterpart of _OnTokenLoginCallback. A failure is reported immediately; a success
        /// is saved inside SendTask, and the continuation reads the result assigned by the first
        /// action.
        /// </summary>
        private void _TokenLoginCallback(BackendReturnObject callback, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            if (!callback.IsSuccess())
            {
                backendCallback(callback);
            }
            else
            {
                // Stays null until the SendTask action runs; the continuation passes on whatever
                // that action assigned.
                BackendReturnObject saveCallback = null;

                Backend.GetRequestSender().SendTask(() =>
                {
                    saveCallback = _SaveToken(callback);
                }, () =>
                {
                    backendCallback(saveCallback);
                });
            }
        }

        /// <summary>
        /// Async counterpart of _OnCharacterTokenLoginCallback, with the same ordering: save in the
        /// task, report in the continuation.
        /// </summary>
        private void _CharacterTokenLoginCallback(BackendReturnObject callback, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            if (!callback.IsSuccess())
            {
                backendCallback(callback);
            }
            else
            {
                BackendReturnObject saveCallback = null;

                Backend.GetRequestSender().SendTask(() =>
                {
                    saveCallback = _SaveAccountToken(callback);
                }, () =>
                {
                    backendCallback(saveCallback);
                });
            }
        }

        /// <summary>
        /// Resets Backend's player fields and flags, the main tokens, both persisted main token
        /// keys, and the account and character storage, then saves the store once so every removal
        /// is persisted.
        /// </summary>
        private void _ClearPlayerInfo()
        {
            Backend.PlayerInDate = string.Empty;
            Backend.PlayerNickName = string.Empty;
            Backend.UID = string.Empty;
            Backend.IsLogin = false;
            Backend.IsMultiCharacterLogin = false;
            Backend.IsMultiAccountLogin = false;
            Backend.NeedsElevation = false;

            TokenStore.accessToken = string.Empty;
            TokenStore.refreshToken = string.Empty;

            DeleteAccessInfo("access_token");
            DeleteAccessInfo("refresh_token");

            ClearAccountStorage();
            ClearCharacterStorage();

            Utils.Singleton<LocalDataStore>.GetInstance.Save();
        }

        #region SignOut

        /// <summary>
        /// With a main accessToken, the main pair is sent in an authorized body request; otherwise
        /// the account-level pair is sent in an attached-token body request.
        /// </summary>
        private SignedRequest _MakeSignOutPacket()
        {
            try
            {
                Param param = new Param();
                if (!string.IsNullOrEmpty(TokenStore.accessToken))
                {
                    param.Add("accessToken", TokenStore.accessToken);
                    param.Add("refreshToken", TokenStore.refreshToken);

                    return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(EndpointRegistry.Logout, param.GetValue(), null);
                }
                else
                {
                    param.Add("accessToken", TokenStore.GetIdToken());
                    param.Add("refreshToken", TokenStore.GetSessionState());

                    return RequestFactory.CreateAttachedTokenBodyRequest<SortedList>(EndpointRegistry.Logout, param.GetValue(), null);
                }
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(EndpointRegistry.Logout, 400, "BadRequestException", e.Message);
            }
        }
        /// <summary>
        /// Local state is cleared only when the server confirms. An exception from sending or
        /// clearing becomes a logged 400 ClientException result.
        /// </summary>
        public BackendReturnObject SignOut()
        {
            try
            {
                BackendReturnObject bro = Backend.GetRequestSender().SendRequest<BackendReturnObject>(_MakeSignOutPacket(), true);
                if (bro.IsSuccess())
                {
                    _ClearPlayerInfo();
                }
                return bro;
            }
            catch (Exception e)
            {
                BackendReturnObject bro = new BackendReturnObject() { StatusCode = 400, ErrorCode = "ClientException", Message = e.Message };
                Logger.LogRequestResult(EndpointRegistry.Logout, bro);
                return bro;
            }
        }
        /// <summary>
        /// As with DeleteAccount, the try covers the caller's callback too, so an exception it
        /// throws leads to a second invocation with a ClientException result.
        /// </summary>
        public void SignOut(Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(_MakeSignOutPacket(), callback =>
            {
                try
                {
                    if (callback.IsSuccess())
                    {
                        _ClearPlayerInfo();
                    }
                    backendCallback.Invoke(callback);
                }
                catch (Exception e)
                {
                    BackendReturnObject bro = new BackendReturnObject() { StatusCode = 400, ErrorCode = "ClientException", Message = e.Message };
                    Logger.LogRequestResult(EndpointRegistry.Logout, bro);
                    backendCallback.Invoke(bro);
                }
            }, true);
        }

        #endregion

        #region Apple Login

        /// <summary>
        /// Sends the authorization code in an authorized body request. There is no try/catch, and
        /// the result is returned without touching local state.
        /// </summary>
        public BackendReturnObject RevokeAppleToken(string authorizationCode)
        {
            
            Param param = new Param();
            param.Add("code", authorizationCode);
            BackendReturnObject bro = Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestFactory.CreateAuthorizedBodyRequest<SortedList>(EndpointRegistry.RevokeAppleToken, param.GetValue(), null), true);
            return bro;
        }
        public void RevokeAppleToken(string authorizationCode, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Param param = new Param();
            param.Add("code", authorizationCode);
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(RequestFactory.CreateAuthorizedBodyRequest<SortedList>(EndpointRegistry.RevokeAppleToken, param.GetValue(), null), backendCallback, true);
        }

        #endregion
        /// <summary>
        /// Plain holder for the fields read from the "row" object of the caller's own player info.
        /// The constructor starts every field as an empty string.
        /// </summary>
        public class BackendMyPlayerItem
        {
            /// <summary>
            /// 유저 식별자
            /// </summary>
            public string gamerId;

            /// <summary>
            /// 유저 국가 코드
            /// </summary>
            public string countryCode;

            /// <summary>
            /// 닉네임
            /// </summary>
            public string nickname;

            /// <summary>
            /// 유저 식별코드
            /// </summary>
            public string inDate;

            /// <summary>
            /// 비밀번호 찾기 이메일
            /// </summary>
            public string emailForFindPassword;

            /// <summary>
            /// 구독 타입
            /// </summary>
            public string subscriptionType;

            /// <summary>
            /// 소셜 식별자
            /// </summary>
            public string federationId;

            /// <summary>
            /// One "name: value" line per field; a field set to null by parsing prints as an empty
            /// value.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("gamerId: " + gamerId);
                sb.AppendLine("countryCode: " + countryCode);
                sb.AppendLine("nickname: " + nickname);
                sb.AppendLine("inDate: " + inDate);
                sb.AppendLine("emailForFindPassword: " + emailForFindPassword);
                sb.AppendLine("subscriptionType: " + subscriptionType);
                sb.AppendLine("federationId: " + federationId);
                return sb.ToString();
            }

            public BackendMyPlayerItem()
            {
                gamerId = string.Empty;
                countryCode = string.Empty;
                nickname = string.Empty;
                inDate = string.Empty;
                emailForFindPassword = string.Empty;
                subscriptionType = string.Empty;
                federationId = string.Empty;
            }
        }
        /// <summary>
        /// Result type for the caller's own player info. It parses the response into a
        /// BackendMyPlayerItem on first request and caches it.
        /// </summary>
        public class BackendMyPlayerReturnObject : BackendReturnObject
        {
            /// <summary>
            /// Holds the cached parse result; null until the first successful call to
            /// GetReturnValueByMyPlayerItem.
            /// </summary>
            private BackendMyPlayerItem parsedPlayerItem;
            public BackendMyPlayerItem GetReturnValueByMyPlayerItem()
            {
                try
                {
                    // A failed result returns the cached field without parsing, which is null when
                    // nothing has been parsed yet.
                    if (IsSuccess() == false)
                    {
                        return parsedPlayerItem;
                    }
                    else if (parsedPlayerItem != null)
                    {
                        return parsedPlayerItem;
                    }

                    // The item is assigned to the cache before reading the fields, so an exception
                    // midway leaves a partly filled item that later calls return as-is.
                    parsedPlayerItem = new BackendMyPlayerItem();
                    JsonData json = GetJson()["row"];
                    if (null == json)
                    {
                        return parsedPlayerItem;
                    }

                    // Each field uses ?.ToString(), so a present but null JSON value gives null
                    // rather than the empty default.
                    parsedPlayerItem.gamerId = json["gamerId"]?.ToString();
                    parsedPlayerItem.countryCode = json["countryCode"]?.ToString();
                    parsedPlayerItem.nickname = json["nickname"]?.ToString();
                    parsedPlayerItem.inDate = json["inDate"]?.ToString();
                    parsedPlayerItem.emailForFindPassword = json["emailForFindPassword"]?.ToString();
                    parsedPlayerItem.subscriptionType = json["subscriptionType"]?.ToString();
                    parsedPlayerItem.federationId = json["federationId"]?.ToString();
                }
                catch (Exception e)
                {
                    // Parse errors are logged twice, message and full exception, and the partly
                    // filled cached item is still returned.
                    Logger.LogErrorMessage("GetReturnValueByPlayerItem : " + e.Message);
                    Logger.LogErrorMessage(e.ToString());
                }
                return parsedPlayerItem;
            }
        }

        /// <summary>
        /// Holder for another player's nickname, inDate, lastLogin and guildName. The constructor
        /// starts every field as an empty string.
        /// </summary>
        public class BackendPlayerItem
        {
            /// <summary>
            /// 닉네임
            /// </summary>
            public string nickname;

            /// <summary>
            /// 유저 식별코드
            /// </summary>
            public string inDate;

            /// <summary>
            /// 마지막 로그인 시간
            /// </summary>
            public string lastLogin;

            /// <summary>
            /// 길드명
            /// </summary>
            public string guildName;

            /// <summary>
            /// One "name : value" line per field, spaced differently from
            /// BackendMyPlayerItem.ToString.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("nickname : " + nickname);
                sb.AppendLine("inDate : " + inDate);
                sb.AppendLine("lastLogin : " + lastLogin);
                sb.AppendLine("guildName : " + guildName);
                return sb.ToString();
            }

            public BackendPlayerItem()
            {
                nickname = string.Empty;
                inDate = string.Empty;
                lastLogin = string.Empty;
                guildName = string.Empty;
            }
        }
        /// <summary>
        /// Result type for lookups of other players. It parses the response's row into a
        /// BackendPlayerItem once and caches it.
        /// </summary>
        public class BackendOtherPlayerReturnObject : BackendReturnObject
        {
            // nickname, inDate, lastLogin, guildName
            private BackendPlayerItem parsedPlayerItem;
            public BackendPlayerItem GetReturnValueByPlayerItem()
            {
                try
                {
                    // Returns the cache for failed results and for repeat calls. After a failure
                    // it is null when nothing was parsed before.
                    if (IsSuccess() == false || parsedPlayerItem != null)
                    {
                        return parsedPlayerItem;
                    }

                    parsedPlayerItem = new BackendPlayerItem();
                    // Unlike the own-player version, this checks the whole JSON for null and
                    // indexes "row" for each field separately.
                    JsonData json = GetJson();
                    if (null == json)
                    {
                        return parsedPlayerItem;
                    }

                    parsedPlayerItem.nickname = json["row"]["nickname"]?.ToString();
                    parsedPlayerItem.inDate = json["row"]["inDate"]?.ToString();
                    parsedPlayerItem.lastLogin = json["row"]["lastLogin"]?.ToString();
                    parsedPlayerItem.guildName = json["row"]["guildName"]?.ToString();

                }
                catch (Exception e)
                {
                    // Only the message is logged here, and the item filled up to the failing field
                    // is still returned and kept in the cache.
                    Logger.LogErrorMessage("GetReturnValueByPlayerItem : " + e.Message);
                }
                return parsedPlayerItem;
            }
        }
    }
}
