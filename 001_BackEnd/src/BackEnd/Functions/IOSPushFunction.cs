/*
 * Registers, removes and configures the device's push token for iOS against backend endpoints.
 * Each operation has a sync overload that returns the BackendReturnObject and an async overload
 * that passes it to a callback. Both overloads of a pair build the same SignedRequest through a
 * shared private builder. Builders that validate or assemble parameters catch any exception and
 * turn it into an error request with status 400, so callers get a result object rather than an
 * exception.
 */
using System;
using System.Collections;
using Api;
using BackendRequests;
using BackEnd.Utils;
using static RequestBuilders.RequestFactory;

namespace BackEnd.Functions
{
    public class IOSPushFunction : Singleton<IOSPushFunction>
    {
        /// <summary>
        /// Sends the token, the isDevelopment value as the "os" field and the app package name in
        /// an authorized request body.
        /// </summary>
        private SignedRequest GetRequestActiveNotification(string deviceToken, isDevelopment isDevelopment)
        {
            var functionName = EndpointRegistry.PutDeviceToken;
            try
            {
                // An empty or null token throws here, and the catch below turns it into a
                // BadRequestException error request instead of a server call.
                if (string.IsNullOrEmpty(deviceToken))
                {
                    throw new Exception("deviceToken is null or empty");
                }

                var param = new Param();
                param.Add("deviceToken", deviceToken);
                param.Add("os", isDevelopment.ToString());
                param.Add("packageName", Backend.AppConfig.PackageName);

                return CreateAuthorizedBodyRequest<SortedList>(functionName, param.GetValue(), null);
            }
            catch (Exception e)
            {
                // Reuses the endpoint name so the error result reads as coming from the
                // device-token call.
                return CreateErrorRequest(functionName, 400, "BadRequestException", e.Message);
            }
        }

        public void ActiveNotification(string deviceToken, isDevelopment isDevelopment, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(GetRequestActiveNotification(deviceToken, isDevelopment), callback, true);
        }

        public BackendReturnObject ActiveNotification(string deviceToken, isDevelopment isDevelopment)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(GetRequestActiveNotification(deviceToken, isDevelopment), true);
        }

        /// <summary>
        /// Removing the token needs no body or path arguments, only the authorized request to the
        /// delete endpoint.
        /// </summary>
        public void DeleteNotification(Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(CreateAuthorizedRequest(EndpointRegistry.DeleteDeviceToken, null), callback, true);
        }

        public BackendReturnObject DeleteNotification()
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(CreateAuthorizedRequest(EndpointRegistry.DeleteDeviceToken, null), true);
        }
        
        /// <summary>
        /// A single endpoint handles both directions: the bool is sent as "agreement", so false
        /// turns night pushes off.
        /// </summary>
        private SignedRequest GetRequestNightPushAgreementSwitch(bool isActive)
        {
            var functionName = EndpointRegistry.AgreeNightPushNotification;
            try
            {
                var param = new Param();
                param.Add("agreement", isActive);
           
                return CreateAuthorizedBodyRequest<SortedList>(functionName, param.GetValue(), null);
            }
            catch (Exception e)
            {
                return CreateErrorRequest(functionName, 400, "BadRequestException", e.Message);
            }
        }
        
        public void EnableNightPushNotification(bool isActive, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(GetRequestNightPushAgreementSwitch(isActive), callback, true);
        }

        public BackendReturnObject EnableNightPushNotification(bool isActive)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(GetRequestNightPushAgreementSwitch(isActive), true);
        }
    }
}
