/*
 * Runs backend callbacks right away or queues them, depending on global backend settings, using
 * one queue held by the shared dispatcher instance.
 */
using BackEnd;
using BackEnd.Trick.UnityEngine;
using BackEnd.Utils;
using System;
using System.Collections.Generic;

namespace Callbacks
{
	internal class CallbackDispatcher : Singleton<CallbackDispatcher>
	{
		internal Queue<Action> CallbackQueue;

		public CallbackDispatcher()
		{
			this.CallbackQueue = new Queue<Action>();
		}

		internal void Dispatch(Action a)
		{
			// When async polling is on, or networkType still holds its type's default value, the
			// action is stored in CallbackQueue instead of being run here.
			if (Backend.haaFfbehl.pdBY20B31.useAsyncPoll)
			{
				this.CallbackQueue.Enqueue(a);
				return;
			}
			if (Backend.haaFfbehl.pdBY20B31.networkType == default)
			{
				this.CallbackQueue.Enqueue(a);
				return;
			}
			try
			{
				a();
			}
			catch (Exception ex)
			{
				Debug.LogError("BackEnd Callback Exception occured. Check your callback logic using try catch : " + ex.Message + ex.StackTrace);
				throw ex;
			}
		}
	}
}
