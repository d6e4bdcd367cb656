/*
 * A singleton that holds handler delegates for backend error conditions and keeps retry and
 * throttling state. ShouldRetry decides from configuration flags whether a failed result should be
 * retried. HandleError takes the first matching error kind. A too-many-request result only opens a
 * five-minute throttle window. Maintenance, local-throttle and device-block errors are sent to
 * their handlers through the callback dispatcher, so they run wherever the dispatcher runs
 * callbacks.
 */
using System;
using BackEnd.Utils;

namespace BackEnd
{
    public class ErrorHandlerManager : Singleton<ErrorHandlerManager>
    {
        public delegate void BackendBaseErrorHandler();
        public BackendBaseErrorHandler OnOtherDeviceLoginDetectedError;
        public BackendBaseErrorHandler OnMaintenanceError;
        public BackendBaseErrorHandler OnTooManyRequestError;
        public BackendBaseErrorHandler OnTooManyRequestByLocalError;
        public BackendBaseErrorHandler OnDeviceBlockError;

        internal int RetryCount = 3;
        internal bool IsBlocked = false;
        internal bool IsTooManyRequest = false;
        internal DateTime TooManyRequestUntil = DateTime.MinValue;

        internal bool ShouldRetry(BackendReturnObject result)
        {
            // With this flag on, status codes 502 and above are retried, for example 502, 503 and
            // 504; 500 and 501 are not.
            if (Backend.AppConfig.Config.retryWhenServerError && result.StatusCode >= 502)
            {
                return true;
            }
            else if (Backend.AppConfig.Config.retryWhenClientRequestFailError && result.IsClientRequestFailError())
            {
                return true;
            }

            return false;
        }

        internal void HandleError(BackendReturnObject result)
        {
            // The checks are tested in order and only the first match acts. A too-many-request
            // result invokes no handler; a result at 10:00 UTC sets TooManyRequestUntil to 10:05.
            if (result.IsTooManyRequestError())
            {
                IsTooManyRequest = true;
                TooManyRequestUntil = DateTime.UtcNow.AddMinutes(5);
            }
            else if (result.IsMaintenanceError())
            {
                // The null check runs when the dispatched action runs, so a handler assigned
                // before a queued action is dequeued is still called.
                Backend.GetCallbackDispatcher().Dispatch(() =>
                {
                    OnMaintenanceError?.Invoke();
                });
            }
            else if (result.IsTooManyRequestByLocalError())
            {
                Backend.GetCallbackDispatcher().Dispatch(() =>
                {
                    OnTooManyRequestByLocalError?.Invoke();
                });
            }
            else if (result.IsDeviceBlockError())
            {
                Backend.GetCallbackDispatcher().Dispatch(() =>
                {
                    OnDeviceBlockError?.Invoke();
                });
            }

        }
    }
}
