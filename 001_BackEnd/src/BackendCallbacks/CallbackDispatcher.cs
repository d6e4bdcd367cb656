/*
 * Sends backend callbacks either to a queue that CallbackUpdateManager drains one per frame, or
 * runs them at once on the calling thread. Queueing is used when async polling is enabled or the
 * network type is UnityWebRequest. A callback that runs at once and throws is logged and its
 * exception is rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using BackEnd;
using BackEnd.Utils;
using UnityEngine;

namespace BackendCallbacks
{
    internal class CallbackDispatcher : Singleton<CallbackDispatcher>
    {
        internal Queue<Action> CallbackQueue;

        public CallbackDispatcher()
        {
            CallbackQueue = new Queue<Action>();
        }

        internal void Dispatch(Action action)
        {
            if (Backend.AppConfig.Config.useAsyncPoll)
            {
                CallbackQueue.Enqueue(action);
                return;
            }

            if (Backend.AppConfig.Config.networkType == NetworkType.UNITY_WEB_REQUEST)
            {
                CallbackQueue.Enqueue(action);
                return;
            }

            try
            {
                action();
            }
            catch (Exception ex)
            {
                // The message and stack trace are logged before the rethrow, so the failure is
                // recorded even if the caller swallows it.
                Debug.LogError($"BackEnd Callback Exception occured. Check your callback logic using try catch : {ex.Message + ex.StackTrace}");
                throw ex;
            }
        }
    }
}
