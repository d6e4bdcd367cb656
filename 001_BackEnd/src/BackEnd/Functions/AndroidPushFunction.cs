/*
 * Registers and removes this device's push token and sets the night push agreement. Each operation
 * builds an authorized request and hands it to the backend request sender. Every operation has a
 * blocking overload that returns the result and a callback overload. Both overloads share one
 * private builder, so the request is identical either way. If building a body throws, the builder
 * returns an error request with status 400 and code BadRequestException instead of letting the
 * exception reach the caller.
 */
using Api;
using LitJson;
using BackEnd.Utils;
using BackendRequests;
using RequestBuilders;
using System;
using System.Collections;
using System.Collections.Generic ;
using System.Net.Http.Headers ;

namespace BackEnd.Functions
{
    /// <summary>
    /// 안드로이드 푸시 기능
    /// </summary>
    public class AndroidPushFunction : BackEnd.Utils.Singleton<AndroidPushFunction>
    {
        /// <summary>
        /// Builds the PutDeviceToken request. Its body holds the token plus the platform and
        /// package name taken from the app configuration.
        /// </summary>
        SignedRequest GetDeviceTokenRegistrationUriAndroid(string deviceToken)
        {
            var transaction = EndpointRegistry.PutDeviceToken;
            try
            {
                Param param = new Param();
                param.Add("deviceToken", deviceToken);
                // The platform is sent as its enum name, for example android for
                // PlatformKind.android.
                param.Add("os", Backend.AppConfig.Platform.ToString());
                param.Add("packageName", Backend.AppConfig.PackageName);
                return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(transaction, param.GetValue(), null);
            }
            catch (Exception e)
            {
                // The exception message travels inside the error request, so callers get a failed
                // result rather than an exception.
                return RequestFactory.CreateErrorRequest(transaction, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// deviceToken을 비동기방식으로 등록합니다
        /// </summary>
        /// <param name="deviceToken"></param>
        /// <param name="callback"></param>
        public void ActiveNotification(string deviceToken, Backend.BackendCallback<BackendReturnObject> callback)
        {
            // Uses the same builder as the blocking overload. The result is delivered to callback
            // instead of being returned.
            Backend.GetRequestSender().SendRequestAsync(GetDeviceTokenRegistrationUriAndroid(deviceToken), callback, true);
        }

        /// <summary>
        /// deviceToken을 등록합니다.
        /// </summary>
        /// <param name="deviceToken"></param>
        /// <returns></returns>
        public BackendReturnObject ActiveNotification(string deviceToken)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(GetDeviceTokenRegistrationUriAndroid(deviceToken), true);
        }

        /// <summary>
        /// 푸쉬 등록을 해제합니다.
        /// </summary>
        /// <param name="callback"></param>
        public void DeleteNotification(Backend.BackendCallback<BackendReturnObject> callback)
        {
            // Removal needs no body or arguments, so the request is built directly with null
            // arguments.
            Backend.GetRequestSender().SendRequestAsync(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.DeleteDeviceToken, null), callback, true);
        }

        /// <summary>
        /// 푸쉬 등록을 해제합니다. 동기방식입니다.
        /// </summary>
        /// <returns></returns>
        public BackendReturnObject DeleteNotification()
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.DeleteDeviceToken, null), true);
        }


        /// <summary>
        /// Builds the AgreeNightPushNotification request. Its body holds only agreement, set to the
        /// given value; for example, true allows night pushes.
        /// </summary>
        SignedRequest GetDeviceTokenRegistrationUriAndroidWithParam(bool param)
        {
            var transaction = EndpointRegistry.AgreeNightPushNotification;
            try
            {
                Param p = new Param();
                p.Add("agreement", param);
                return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(transaction, p.GetValue(), null);
            }
            catch (Exception e)
            {
                // A failure while building the body becomes a 400 error request, as in the token
                // builder.
                return RequestFactory.CreateErrorRequest(transaction, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// 야간 푸쉬 알림 수신 여부를 비동기방식으로 설정합니다.
        /// </summary>
        /// <param name="isActive"></param>
        /// <param name="callback"></param>
        public void EnableNightPushNotification(bool isActive, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync(GetDeviceTokenRegistrationUriAndroidWithParam(isActive), callback, true);
        }

        /// <summary>
        /// 야간 푸쉬 알림 수신 여부를 설정합니다. 동기방식입니다.
        /// </summary>
        /// <param name="isActive"></param>
        /// <returns></returns>
        public BackendReturnObject EnableNightPushNotification(bool isActive)
        {
            // Shares the builder with the callback overload, so both send the same agreement body.
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(GetDeviceTokenRegistrationUriAndroidWithParam(isActive), true);
        }
    }
}
