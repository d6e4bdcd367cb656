/*
 * Looks up the policy terms through three generations of calls, each with a synchronous form that
 * returns a BackendReturnObject and an asynchronous form that hands the same result to a callback.
 * The first pair is marked obsolete as an error, so callers can no longer compile against it; it
 * builds a public request to the policy endpoint itself and sends it through the shared request
 * sender. V2 and V3 pass straight through to Policy.GetPolicy and Policy.GetPolicyV3.
 */
using System;
using System.ComponentModel;
using LitJson;
using BackEnd;
using static BackEnd.Backend.NewFunctions;
using BackEnd.Utils;

namespace BackEnd.Functions
{
    /// <summary>
    /// <para>Backend의 정책 서비스를 처리하는 클래스</para>
    /// <para>Backend 서버로부터 약관을 조회합니다.</para>
    /// </summary>
    public class BPolicy : Singleton<BPolicy>
	{
        /// <summary>
        /// <para>약관을 조회합니다.</para>
        /// <para>Asynchronous Request</para>
        /// </summary>
        [Obsolete("This method is no longer supported.", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetPolicy(Backend.BackendCallback callback)
        {
            // No entries are added, so the request goes out with an empty parameter list.
            var param = new System.Collections.SortedList();
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(RequestBuilders.RequestFactory.CreatePublicRequest(Api.EndpointRegistry.GetPolicy, param, null), (afterCallback) =>
            {
                // The sender's response is passed on to the caller unchanged.
                callback(afterCallback);
            }, true);
        }

        /// <summary>
        /// <para>약관을 조회합니다.</para>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is no longer supported.", true)]
        public BackendReturnObject GetPolicy()
        {
            var param = new System.Collections.SortedList();
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestBuilders.RequestFactory.CreatePublicRequest(Api.EndpointRegistry.GetPolicy, param, null), true);
        }


        /// <summary>
        /// <para>약관을 조회합니다.</para>
        /// <para>Asynchronous Request</para>
        /// </summary>
        public void GetPolicyV2(Backend.BackendCallback callback)
        {
            // The wrapper lambda only forwards the result, so the caller sees exactly what Policy
            // returns.
            Policy.GetPolicy((afterCallback) => { callback(afterCallback); });
        }


        /// <summary>
        /// <para>약관을 조회합니다.</para>
        /// </summary>
        public BackendReturnObject GetPolicyV2()
        {
            return Policy.GetPolicy();
        }
        
        /// <summary>
        /// <para>약관을 조회합니다.</para>
        /// <para>Asynchronous Request</para>
        /// </summary>
        public void GetPolicyV3(Backend.BackendCallback callback)
        {
            Policy.GetPolicyV3((afterCallback) => { callback(afterCallback); });
        }

        /// <summary>
        /// <para>약관을 조회합니다.</para>
        /// </summary>
        public BackendReturnObject GetPolicyV3()
        {
            return Policy.GetPolicyV3();
        }
    }
}
