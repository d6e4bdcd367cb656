/*
 * A Unity component that, every frame, runs at most one callback from the dispatcher's queue, so
 * queued callbacks run on the main thread. When the backend is initialized and log reporting is
 * enabled, it also sends a usage report of the request counters after each hour of accumulated
 * frame time.
 */
using System;
using UnityEngine;

namespace BackEnd
{
    public class CallbackUpdateManager : MonoBehaviour
    {
        float elapsedTime;
        DateTime lastReportTime = DateTime.UtcNow;
        
       void Start()
       {
            lastReportTime = DateTime.UtcNow;
       }
        
        void Update()
        {
            // Only one callback is dequeued per frame, so a backlog of five callbacks takes five
            // frames to clear.
            if (Backend.GetCallbackDispatcher().CallbackQueue.Count > 0)
            {
                Backend.GetCallbackDispatcher().CallbackQueue.Dequeue().Invoke();
            }

            if (Backend.IsInitialized && Backend.AppConfig.Config.isSendLogReport)
            {
                elapsedTime += Time.deltaTime;
                // Time.deltaTime is scaled time, so pausing with timeScale 0 stops this one-hour
                // count.
                if (elapsedTime > 3600)
                {
                    elapsedTime = 0;
                    SendUsageReport();
                    lastReportTime = DateTime.UtcNow;
                }
            }
        }

        void SendUsageReport()
        {
            try
            {
                var log = string.Format("call : {0} | error : {1} | get : {2}", Backend.RequestCount, Backend.FailedRequestCount, Backend.CompletedRequestCount);
                // The report covers the span from the previous report, or from Start, up to now;
                // any failure while sending is swallowed.
                Backend.GetRequestLogger().SendLogRequest("Backend.Update", "sdkinternal", lastReportTime, DateTime.UtcNow, 300, log, string.Empty);
            }
            catch (Exception) { }
        }
    }
}
