/*
 * An abstract Unity component that subclasses implement to send a log record of a request's
 * timing, status and error.
 */
using System;
using BackendRequests;
using UnityEngine;

namespace BackEnd.Utils
{
	public abstract class InternalLogManager : MonoBehaviour
	{
		internal abstract void SendLogRequest(SignedRequest requestClass, DateTime endTime, int statusCode, string errorMessage);

		/// <summary>
		/// Takes the request's details as separate values, including its begin time and signature,
		/// instead of a SignedRequest.
		/// </summary>
		internal abstract void SendLogRequest(string functionName, string url, DateTime beginTime, DateTime endTime, int statusCode, string errorMessage, string signature);
	}
}
