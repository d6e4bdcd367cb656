/*
 * Abstract MonoBehaviour contract for sending ApiRequest objects by callback, by returning the
 * result, through a handler, or after preparing them, plus a hook that runs an action with a
 * fallback.
 */
using BackEnd;
using BackEnd.Trick.UnityEngine;
using ILkbtPOptTsnopIscnw;
using Requests;
using System;

namespace ApiBehaviours
{
	internal abstract class RequestBehaviour : MonoBehaviour
	{
		/// <summary>
		/// The new() constraint lets implementations create the T result object themselves.
		/// </summary>
		internal abstract void PostWithCallback<T>(ApiRequest request, Backend.BackendCallback<T> callback, bool option = true) where T : BackendReturnObject, new();

		internal abstract T PostAndReturn<T>(ApiRequest request, bool option = true) where T : BackendReturnObject, new();

		internal abstract void PostWithHandler(ApiRequest request, bool option, Backend.R7uIq9vay1bw3MpB4GX handler);

		internal abstract PreparedRequest PrepareRequest(ApiRequest request, bool option);

		internal abstract void RunWithFallback(Action action, Action fallback);

		protected RequestBehaviour()
		{
		}
	}
}
