/*
 * Exposes the player account operations of the Backend library through a singleton: sign-up,
 * sign-in by custom credentials, guest, stored token or federation token, account linking, logout,
 * withdrawal, nickname, email, password and country code. Most operations come in two forms. One
 * is blocking and returns a BackendReturnObject; the other is void and passes a
 * Backend.BackendCallback, wrapped in a lambda, to the matching Backend.NewFunctions.Player
 * method. The class declares no fields, so any session or token state lives in the library and in
 * TokenStore. Federation email update and the three country code operations do not use a Player
 * method. They build a SignedRequest with RequestFactory and an EndpointRegistry endpoint, then
 * send it through Backend.GetRequestSender(): SendRequest for the blocking form, SendRequestAsync
 * for the callback form.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using BackEnd;
using LitJson;

using Api;
using Authentication;
using BackendRequests;
using CountryCodes;
using RequestBuilders;

namespace BackEnd.Functions
{
    /// <summary>
    /// Singleton that wraps the player account calls of galrirex library; each operation has a
    /// blocking form that returns BackendReturnObject and a form that returns its result through a
    /// callback.
    /// </summary>
    public class BackendMember : Utils.Singleton<BackendMember>
    {
        // 커스텀 회원 가입
        public BackendReturnObject CustomSignUp(string id, string password, string etc)
        {
            // Every overload in this class only forwards to galrirex library; the overloads
            // without etc send an empty string in its place.
            return Backend.NewFunctions.Player.CustomSignUp(id, password, etc);
        }

        public BackendReturnObject CustomSignUp(string id, string password)
        {
            return Backend.NewFunctions.Player.CustomSignUp(id, password, string.Empty);
        }

        /// <summary>
        /// The callback form returns nothing itself; the result reaches the caller only when the
        /// library invokes the lambda, which forwards the object unchanged. callback is not checked
        /// for null here, so a null delegate would throw NullReferenceException when the lambda
        /// runs.
        /// </summary>
        public void CustomSignUp(string id, string password, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.CustomSignUp(id, password, string.Empty, afterCallback => callback(afterCallback));
        }

        public void CustomSignUp(string id, string password, string etc, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.CustomSignUp(id, password, etc, afterCallback => callback(afterCallback));
        }

        // 커스텀 로그인
        public BackendReturnObject CustomLogin(string id, string password, string etc)
        {
            // The public name CustomLogin maps to the library's CustomSignIn, so trace it by that
            // name when following the call into the library.
            return Backend.NewFunctions.Player.CustomSignIn(id, password, etc);
        }

        public BackendReturnObject CustomLogin(string id, string password)
        {
            return Backend.NewFunctions.Player.CustomSignIn(id, password, string.Empty);
        }

        public void CustomLogin(string id, string password, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.CustomSignIn(id, password, string.Empty, afterCallback => callback(afterCallback));
        }

        public void CustomLogin(string id, string password, string etc, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.CustomSignIn(id, password, etc, afterCallback => callback(afterCallback));
        }

        // 게스트 로그인
        public BackendReturnObject GuestLogin(string etc)
        {
            return Backend.NewFunctions.Player.GuestLogin(etc);
        }

        /// <summary>
        /// This parameterless overload is the usual guest entry point; GetGuestID returns the ID
        /// that the library keeps from such a login.
        /// </summary>
        public BackendReturnObject GuestLogin()
        {
            return Backend.NewFunctions.Player.GuestLogin(string.Empty);
        }

        public void GuestLogin(string etc, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.GuestLogin(etc, afterCallback => callback(afterCallback));
        }

        public void GuestLogin(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.GuestLogin(string.Empty, afterCallback => callback(afterCallback));
        }

        // 로그인에서 사용한 게스트 id 반환
        public string GetGuestID()
        {
            // Returns the guest ID kept by galrirex library from the last guest login.
            return Backend.NewFunctions.Player.GetGuestID();
        }

        // 로컬에 저장된 게스트 정보 삭제
        public void DeleteGuestInfo()
        {
            // This runs synchronously and returns no result. Like GetGuestID and GetAccessToken,
            // it has no callback overload.
            Backend.NewFunctions.Player.DeleteGuestInfo();
        }

        // 서버로부터 발급 받은 액세스 토큰 반환
        public string GetAccessToken()
        {
            // No request is made. The value returned is whatever TokenStore.accessToken holds at
            // the moment of the call.
            return TokenStore.accessToken;
        }

        // 회원 인가 토큰 재발급
        public BackendReturnObject RefreshGalriRexToken()
        {
            // RefreshGalriRexToken maps to the library's ReSignIn and takes no credentials, so it
            // depends on sign-in state already held by the library.
            return Backend.NewFunctions.Player.ReSignIn();
        }

        public void RefreshGalriRexToken(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.ReSignIn(afterCallback => callback(afterCallback));
        }

        // 토큰을 이용해서 로그인하는 방식
        public BackendReturnObject LoginWithGalriRexToken()
        {
            // LoginWithGalriRexToken maps to AutoSignIn and, like ReSignIn, takes no arguments;
            // whatever token it uses comes from the library's own stored state.
            return Backend.NewFunctions.Player.AutoSignIn();
        }

        public void LoginWithGalriRexToken(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.AutoSignIn(afterCallback => callback(afterCallback));
        }

        // 페더레이션 로그인
        public BackendReturnObject AuthorizeFederation(string accessToken, FederationType type, string etc)
        {
            // AuthorizeFederation maps to SocialMediaSignIn. accessToken is passed through
            // unchanged, and type tells the library which kind of federation token it is.
            return Backend.NewFunctions.Player.SocialMediaSignIn(accessToken, type, etc);
        }

        public BackendReturnObject AuthorizeFederation(string accessToken, FederationType type)
        {
            return Backend.NewFunctions.Player.SocialMediaSignIn(accessToken, type, string.Empty);
        }

        public void AuthorizeFederation(string accessToken, FederationType type, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.SocialMediaSignIn(accessToken, type, string.Empty, afterCallback => callback(afterCallback));
        }

        public void AuthorizeFederation(string accessToken, FederationType type, string etc, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.SocialMediaSignIn(accessToken, type, etc, afterCallback => callback(afterCallback));
        }

        // 페더레이션 계정 연동
        // 커스텀 계정 상태에서 다른 계정 정보(SocialToken)로 Update 하는 경우
        public BackendReturnObject ChangeCustomToFederation(string federationToken, FederationType type)
        {
            // ChangeCustomToFederation and ChangeToFederation differ only in the final bool given
            // to ChangeToSocialMediaAccount: false here, true in ChangeToFederation. Keep all four
            // overloads consistent when changing either pair.
            return Backend.NewFunctions.Player.ChangeToSocialMediaAccount(federationToken, type, false);
        }

        public void ChangeCustomToFederation(string federationToken, FederationType type, Backend.BackendCallback callback)
        {
            // In the callback form the bool comes after the callback argument, matching the
            // library's parameter order for this overload.
            Backend.NewFunctions.Player.ChangeToSocialMediaAccount(federationToken, type, afterCallback => callback(afterCallback), false);
        }

        public BackendReturnObject ChangeToFederation(string federationToken, FederationType type)
        {
            return Backend.NewFunctions.Player.ChangeToSocialMediaAccount(federationToken, type, true);
        }

        public void ChangeToFederation(string federationToken, FederationType type, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.ChangeToSocialMediaAccount(federationToken, type, afterCallback => callback(afterCallback), true);
        }

        // 로그아웃
        public BackendReturnObject Logout()
        {
            return Backend.NewFunctions.Player.SignOut();
        }

        public void Logout(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.SignOut(afterCallback => callback(afterCallback));
        }

        // 탈퇴
        public BackendReturnObject WithdrawAccount()
        {
            // The parameterless overloads pass 0 as the grace value. The int overloads forward the
            // caller's graceHours unchanged with no range check here, so a negative value goes
            // straight to the library.
            return Backend.NewFunctions.Player.DeleteAccount(0);
        }

        public BackendReturnObject WithdrawAccount(int graceHours)
        {
            return Backend.NewFunctions.Player.DeleteAccount(graceHours);
        }

        public void WithdrawAccount(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.DeleteAccount(0, afterCallback => callback(afterCallback));
        }

        public void WithdrawAccount(int graceHours, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.DeleteAccount(graceHours, afterCallback => callback(afterCallback));
        }

        // 애플 로그인 관련
        public BackendReturnObject RevokeAppleToken(string authorizationCode)
        {
            // The authorization code is forwarded as is; nothing in this class stores or
            // transforms it.
            return Backend.NewFunctions.Player.RevokeAppleToken(authorizationCode);
        }

        public void RevokeAppleToken(string authorizationCode, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.RevokeAppleToken(authorizationCode, afterCallback => callback(afterCallback));
        }

        // 로그인 권한 상승
        public BackendReturnObject Elevate()
        {
            // Elevate takes no input, so it acts on the session the library currently holds.
            return Backend.NewFunctions.Player.Elevate();
        }

        public void Elevate(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.Elevate(afterCallback => callback(afterCallback));
        }

        // Token 정보 확인
        public BackendReturnObject VerifyToken()
        {
            // VerifyToken and IsAccessTokenAlive are separate library calls; this class does not
            // combine them or compare their results.
            return Backend.NewFunctions.Player.VerifyToken();
        }

        public void VerifyToken(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.VerifyToken(afterCallback => callback(afterCallback));
        }

        public BackendReturnObject GetGPGS2AccessToken(string authCode, string redirectUrl)
        {
            // Both the code and the redirect URL are passed through unchanged; use the
            // one-argument overloads below to send no redirect URL at all.
            return Backend.NewFunctions.Player.GetGPGS2AccessToken(authCode, redirectUrl);
        }

        public void GetGPGS2AccessToken(string authCode, string redirectUrl, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.GetGPGS2AccessToken(authCode, redirectUrl, afterCallback => callback(afterCallback));
        }

        public BackendReturnObject GetGPGS2AccessToken(string authCode)
        {
            // This overload sends no redirect URL and leaves any default to galrirex library.
            return Backend.NewFunctions.Player.GetGPGS2AccessToken(authCode);
        }

        public void GetGPGS2AccessToken(string authCode, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.GetGPGS2AccessToken(authCode, afterCallback => callback(afterCallback));
        }

        // 소셜 계정(federation) 존재 여부
        public BackendReturnObject CheckUserInBackend(string federationToken, FederationType type)
        {
            // CheckUserInBackend maps to ExistSocialMediaId and only queries; unlike
            // AuthorizeFederation, it takes no etc value.
            return Backend.NewFunctions.Player.ExistSocialMediaId(federationToken, type);
        }

        public void CheckUserInBackend(string federationToken, FederationType type, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.ExistSocialMediaId(federationToken, type, afterCallback => callback(afterCallback));
        }

        // 액세스 토큰 유효 여부 확인
        public BackendReturnObject IsAccessTokenAlive()
        {
            return Backend.NewFunctions.Player.IsAccessTokenAlive();
        }

        public void IsAccessTokenAlive(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.IsAccessTokenAlive(afterCallback => callback(afterCallback));
        }

        #region 페더레이션 관련
        // 페더레이션 계정의 이메일 갱신
        private SignedRequest _UpdateFederationEmail(string federationToken, FederationType type)
        {
            // The request body is built as a Param with two entries, keyed exactly as the endpoint
            // expects them.
            Param param = new Param();

            param.Add("federationAccessToken", federationToken);
            // The enum name is lowercased before sending; for example, a member named Abc is sent
            // as "abc". Renaming an enum member therefore changes the value on the wire.
            param.Add("type", type.ToString().ToLower());

            // The body is Param.GetValue() typed as SortedList and targets
            // EndpointRegistry.UpdateEmail. Building the request is kept apart from sending it so
            // the blocking and callback forms share one builder.
            return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(EndpointRegistry.UpdateEmail, param.GetValue(), null);
        }

        public BackendReturnObject UpdateFederationEmail(string federationToken, FederationType type)
        {
            // Goes through galrirex request queue directly rather than a Player method, so the
            // request is built here and passed as a SignedRequest.
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(this._UpdateFederationEmail(federationToken, type), true);
        }

        public void UpdateFederationEmail(string federationToken, FederationType type, Backend.BackendCallback callback)
        {
            // Each call builds a fresh SignedRequest. Like the other direct sends in this class,
            // it passes true as the last argument to the request sender.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(this._UpdateFederationEmail(federationToken, type), (afterCallback) => callback(afterCallback), true);
        }
        #endregion

        #region 이메일 관련
        // 이메일 주소 수정
        public BackendReturnObject UpdateCustomEmail(string EmailAddress) => Backend.NewFunctions.Player.ChangeEmail(EmailAddress);

        /// <summary>
        /// UpdateCustomEmail maps to the library's ChangeEmail and forwards the address without any
        /// format check here.
        /// </summary>
        public void UpdateCustomEmail(string EmailAddress, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.ChangeEmail(EmailAddress, afterCallback => callback(afterCallback));
        }
        #endregion

        // Nickname
        public BackendReturnObject CheckNicknameDuplication(string nickname)
        {
            // CheckNicknameDuplication maps to CheckDisplayNameDuplicate; the nickname is
            // forwarded without trimming or validation in this class.
            return Backend.NewFunctions.Player.CheckDisplayNameDuplicate(nickname);
        }

        public void CheckNicknameDuplication(string nickname, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.CheckDisplayNameDuplicate(nickname, afterCallback => callback(afterCallback));
        }

        // 이메일로 아이디 찾기
        public BackendReturnObject FindCustomID(string EmailAddress) => Backend.NewFunctions.Player.FindAccountIdByEmail(EmailAddress);

        public void FindCustomID(string EmailAddress, Backend.BackendCallback callback)
        {
            // FindCustomID maps to FindAccountIdByEmail. The expression-bodied blocking form above
            // forwards the same argument.
            Backend.NewFunctions.Player.FindAccountIdByEmail(EmailAddress, afterCallback => callback(afterCallback));
        }

        // 비밀번호 확인
        public BackendReturnObject ConfirmCustomPassword(string CustomGamerPassword) => Backend.NewFunctions.Player.ConfirmPassword(CustomGamerPassword);

        public void ConfirmCustomPassword(string CustomGamerPassword, Backend.BackendCallback callback)
        {
            // ConfirmCustomPassword maps to ConfirmPassword and sends only the password, so it
            // relies on the signed-in account held by the library.
            Backend.NewFunctions.Player.ConfirmPassword(CustomGamerPassword, afterCallback => callback(afterCallback));
        }

        // 비밀번호 변경
        public BackendReturnObject UpdatePassword(string OldPassword, string NewPassword) => Backend.NewFunctions.Player.ChangePassword(OldPassword, NewPassword);

        public void UpdatePassword(string OldPassword, string NewPassword, Backend.BackendCallback callback)
        {
            // The argument order is old password, then new password, matching ChangePassword.
            // Swapping them would not fail to compile, because both are strings.
            Backend.NewFunctions.Player.ChangePassword(OldPassword, NewPassword, afterCallback => callback(afterCallback));
        }

        // 비밀번호 초기화
        public BackendReturnObject ResetPassword(string CustomGamerId, string EmailAddress) => Backend.NewFunctions.Player.ResetPasswordByEmail(CustomGamerId, EmailAddress);

        public void ResetPassword(string CustomGamerId, string EmailAddress, Backend.BackendCallback callback)
        {
            // The ID comes before the email, as ResetPasswordByEmail takes them; both are strings,
            // so the order is not checked by the compiler.
            Backend.NewFunctions.Player.ResetPasswordByEmail(CustomGamerId, EmailAddress, afterCallback => callback(afterCallback));
        }

        // 닉네임 생성
        public BackendReturnObject CreateNickname(string nickname) => Backend.NewFunctions.Player.ChangeDisplayName(nickname);

        /// <summary>
        /// CreateNickname and UpdateNickname both forward to ChangeDisplayName with the same
        /// argument, so at this layer they behave identically.
        /// </summary>
        public void CreateNickname(string nickname, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.ChangeDisplayName(nickname, afterCallback => callback(afterCallback));
        }

        // 닉네임 업데이트
        public BackendReturnObject UpdateNickname(string nickname) => Backend.NewFunctions.Player.ChangeDisplayName(nickname);

        /// <summary>
        /// Identical to CreateNickname; any difference in server behaviour between first creation
        /// and a later change is decided by the library, not here.
        /// </summary>
        public void UpdateNickname(string nickname, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.ChangeDisplayName(nickname, afterCallback => callback(afterCallback));
        }

        #region 유저 정보 관련
        // 로그인 유저의 정보
        public BackendReturnObject GetUserInfo() => Backend.NewFunctions.Player.GetMyPlayerInfo();

        /// <summary>
        /// GetUserInfo maps to GetMyPlayerInfo for the signed-in player and takes no identifier.
        /// </summary>
        public void GetUserInfo(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.GetMyPlayerInfo(afterCallback => callback(afterCallback));
        }

        /// <summary>
        /// GetUserInfoV2 forwards to a separate library method, GetMyPlayerInfoV2. The two are not
        /// aliases of each other in this class.
        /// </summary>
        public BackendReturnObject GetUserInfoV2() => Backend.NewFunctions.Player.GetMyPlayerInfoV2();

        public void GetUserInfoV2(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Player.GetMyPlayerInfoV2(afterCallback => callback(afterCallback));
        }

        // 로그인 된 유저의 국가코드
        private SignedRequest _GetMyCountryCode()
        {
            // No route values are needed for the caller's own country code, so the argument array
            // is null; compare _GetCountryCodeByIndate, which supplies one.
            return RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetMyCountryCode, null);
        }

        public BackendReturnObject GetMyCountryCode()
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(this._GetMyCountryCode(), true);
        }

        public void GetMyCountryCode(Backend.BackendCallback callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(this._GetMyCountryCode(), (afterCallback) => callback(afterCallback), true);
        }

        // 해당 유저의 국가코드
        private SignedRequest _GetCountryCodeByIndate(string indate)
        {
            // The inDate string is the single element of the argument array given to the request
            // factory; it is not checked for null or empty here.
            return RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetCountryCodeByInDate, new object[] { indate });
        }

        public BackendReturnObject GetCountryCodeByIndate(string inDate)
        {
            // The public parameter is named inDate and the private builder's parameter is indate;
            // both carry the same value unchanged.
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(this._GetCountryCodeByIndate(inDate), true);
        }

        public void GetCountryCodeByIndate(string inDate, Backend.BackendCallback callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(this._GetCountryCodeByIndate(inDate), (afterCallback) => callback(afterCallback), true);
        }

        // 유저의 국가코드 수정
        private SignedRequest _UpdateCountryCode(BackEnd.GlobalSupport.CountryCode code)
        {
            // Building is wrapped so that a failure while mapping the enum or creating the request
            // is turned into a request object instead of an exception.
            try
            {
                Param param = new Param();
                // The enum value is converted to its two-letter code through the
                // CountryCodeNames.Alpha2Codes lookup, and that code is what gets sent, not the
                // enum name.
                param.Add("countryCode", CountryCodeNames.Alpha2Codes[code]);
                return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(EndpointRegistry.UpdateCountryCode, param.GetValue(), null);
            }
            catch (System.Exception exceptionMessage)
            {
                // If anything in the try block throws, an error request for the same endpoint is
                // returned, with status 400, type "BadRequestException" and the exception message.
                // The send methods below still receive a SignedRequest, so the exception does not
                // propagate out of UpdateCountryCode.
                return RequestFactory.CreateErrorRequest(EndpointRegistry.UpdateCountryCode, 400, "BadRequestException", exceptionMessage.Message);
            }
        }

        public BackendReturnObject UpdateCountryCode(BackEnd.GlobalSupport.CountryCode code)
        {
            // Whether the builder returned a normal or an error request, it is sent the same way,
            // so callers handle both through the returned BackendReturnObject.
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(this._UpdateCountryCode(code), true);
        }

        public void UpdateCountryCode(BackEnd.GlobalSupport.CountryCode code, Backend.BackendCallback callback)
        {
            // The callback form uses the same builder, so an unmapped code is reported through the
            // callback rather than thrown from this method.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(this._UpdateCountryCode(code), (afterCallback) => callback(afterCallback), true);
        }
        #endregion
    }
}
