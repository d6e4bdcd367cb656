/*
 * Abstract Unity component contract for sending signed backend requests, blocking or with
 * callbacks, returning a typed result or a raw ApiResponse, and for running work with a completion
 * callback.
 */
using System;
using App.Core;
using ApiResponses;
using BackEnd;
using BackendRequests;
using UnityEngine;

namespace RequestBridge
{
    internal abstract class BackendRequestBehaviour : MonoBehaviour
    {
        /// <summary>
        /// The new() constraint lets implementations construct T themselves.
        /// </summary>
        internal abstract void SendRequestAsync<T>(SignedRequest request, Backend.BackendCallback<T> callback, bool flag = true) where T : BackendReturnObject, new();
        internal abstract T SendRequest<T>(SignedRequest request, bool flag = true) where T : BackendReturnObject, new();
        internal abstract void SendRequestWithoutBroAsync(SignedRequest request, bool flag, Backend.ResponseCallback callback);
        internal abstract ApiResponse SendRequestWithoutBro(SignedRequest request, bool flag);
        internal abstract void SendTask(Action work, Action callback);

        /// <summary>
        /// Every subclass instance runs NoOpHelper.Initialize when constructed.
        /// </summary>
        protected BackendRequestBehaviour() => NoOpHelper.Initialize();
    }
}
