/*
 * Holds two thread-safe FIFO queues of actions, one for requests and one for callbacks. Each
 * EnqueueRequest overload captures a func, its arguments and a callback into a single request
 * action without running anything. When a consumer dequeues and runs that action, it calls the
 * func and then enqueues a second action that hands the result to the callback. A result therefore
 * reaches its callback only after two separate dequeue-and-run steps, which different threads may
 * perform. The dequeue methods return null on an empty queue instead of throwing.
 */
using System;

using System.Collections.Concurrent;

using UnityEngine;


namespace BackEnd.Threading
{
    internal class BackendTaskQueue
    {
		private ConcurrentQueue<Action> requestQueue;
		/// <summary>
		/// Internal rather than private, so other code in the assembly can reach the callback queue
		/// directly as well as through these methods.
		/// </summary>
		internal ConcurrentQueue<Action> callbackQueue;



		public BackendTaskQueue()
		{
			this.requestQueue = new ConcurrentQueue<Action>();
			this.callbackQueue = new ConcurrentQueue<Action>();
		}
		public bool HasRequests()
		{
			return !this.requestQueue.IsEmpty;
		}
		public int RequestCount()
		{
			// Count is a snapshot; under concurrent enqueue or dequeue it may be stale by the time
			// the caller uses it.
			return this.requestQueue.Count;
		}
		public Action DequeueRequest()
		{
			Action result;
			// TryDequeue returns false when empty, so callers can loop until they get null.
			if (!this.requestQueue.TryDequeue(out result))
			{
				return null;
			}
			return result;
		}
		public bool HasCallbacks()
		{
			return !this.callbackQueue.IsEmpty;
		}
		public int CallbackCount()
		{
			return this.callbackQueue.Count;
		}
		public Action DequeueCallback()
		{
			Action result;
			if (!this.callbackQueue.TryDequeue(out result))
			{
				return null;
			}
			return result;
		}
		public void EnqueueRequest(Func<BackEnd.BackendReturnObject> func, Action<BackEnd.BackendReturnObject> callback)
		{
			// For example, EnqueueRequest(f, cb) raises RequestCount from 0 to 1. Running the
			// dequeued action computes r = f() and raises CallbackCount from 0 to 1. Running that
			// callback action then calls cb(r).
			this.requestQueue.Enqueue(delegate
			{
				// If func throws, the exception leaves the request action and no callback action
				// is enqueued for it.
				BackEnd.BackendReturnObject backendReturnObject = func();
				this.callbackQueue.Enqueue(delegate
				{
					callback(backendReturnObject);
				});
			});
		}
		/// <summary>
		/// The generic overloads differ only in how many arguments they capture, from one up to
		/// six. The arguments are captured when the request is enqueued, not when it runs.
		/// </summary>
		public void EnqueueRequest<T1>(Func<T1, BackEnd.BackendReturnObject> func, T1 arg1, Action<BackEnd.BackendReturnObject> callback)
		{
			this.requestQueue.Enqueue(delegate
			{
				BackEnd.BackendReturnObject backendReturnObject = func(arg1);
				this.callbackQueue.Enqueue(delegate
				{
					callback(backendReturnObject);
				});
			});
		}
		public void EnqueueRequest<T1, T2>(Func<T1, T2, BackEnd.BackendReturnObject> func, T1 arg1, T2 arg2, Action<BackEnd.BackendReturnObject> callback)
		{
			this.requestQueue.Enqueue(delegate
			{
				BackEnd.BackendReturnObject backendReturnObject = func(arg1, arg2);
				this.callbackQueue.Enqueue(delegate
				{
					callback(backendReturnObject);
				});
			});
		}
		public void EnqueueRequest<T1, T2, T3>(Func<T1, T2, T3, BackEnd.BackendReturnObject> func, T1 arg1, T2 arg2, T3 arg3, Action<BackEnd.BackendReturnObject> callback)
		{
			this.requestQueue.Enqueue(delegate
			{
				BackEnd.BackendReturnObject backendReturnObject = func(arg1, arg2, arg3);
				this.callbackQueue.Enqueue(delegate
				{
					callback(backendReturnObject);
				});
			});
		}
		public void EnqueueRequest<T1, T2, T3, T4>(Func<T1, T2, T3, T4, BackEnd.BackendReturnObject> func, T1 arg1, T2 arg2, T3 arg3, T4 arg4, Action<BackEnd.BackendReturnObject> callback)
		{
			this.requestQueue.Enqueue(delegate
			{
				BackEnd.BackendReturnObject backendReturnObject = func(arg1, arg2, arg3, arg4);
				this.callbackQueue.Enqueue(delegate
				{
					callback(backendReturnObject);
				});
			});
		}
		public void EnqueueRequest<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, BackEnd.BackendReturnObject> func, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, Action<BackEnd.BackendReturnObject> callback)
		{
			this.requestQueue.Enqueue(delegate
			{
				BackEnd.BackendReturnObject backendReturnObject = func(arg1, arg2, arg3, arg4, arg5);
				this.callbackQueue.Enqueue(delegate
				{
					callback(backendReturnObject);
				});
			});
		}
		public void EnqueueRequest<T1, T2, T3, T4, T5, T6>(Func<T1, T2, T3, T4, T5, T6, BackEnd.BackendReturnObject> func, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6, Action<BackEnd.BackendReturnObject> callback)
		{
			this.requestQueue.Enqueue(delegate
			{
				BackEnd.BackendReturnObject backendReturnObject = func(arg1, arg2, arg3, arg4, arg5, arg6);
				this.callbackQueue.Enqueue(delegate
				{
					callback(backendReturnObject);
				});
			});
		}
    }
}
