/*
 * Fetches the text body of a URL with an HTTP GET, either through UnityWebRequest or through an
 * HttpClient. Each concrete manager has an asynchronous form that reports through a callback
 * taking (exception, body) and a blocking form that returns the body and reports failure through a
 * ref exception. On failure the body is an empty string. The HttpClient manager sends both forms
 * through one private GET, which turns any failure into a callback call plus an empty result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using BackendNetworking;
using UnityEngine;
using UnityEngine.Networking;

namespace BackEnd
{
    public abstract class CDNRequestManager
    {
        public abstract void GetAsync(string url, Action<Exception, string> result);
        public abstract string Get(string url, ref Exception exception);
    }

    public class CDNRequestManagerByUnity : CDNRequestManager
    {
        public override void GetAsync(string url, Action<Exception, string> result)
        {
            // Coroutines need a MonoBehaviour host, so the request runs on the object returned by
            // Backend.GetRequestSender() and advances with that object's frame loop.
            Backend.GetRequestSender().StartCoroutine(SendGetRequest(url, result));
        }

        IEnumerator SendGetRequest(string url, Action<Exception, string> result)
        {
            var body = string.Empty;
            var error = default(Exception);

            using (var request = UnityWebRequest.Get(url))
            {
                // The coroutine is suspended here until the request finishes or fails.
                yield return request.SendWebRequest();
                if (request.result == UnityWebRequest.Result.Success)
                {
                    body = request.downloadHandler.text;
                }
                else
                {
                    error = new Exception(request.error);
                }
            }

            // The callback runs after the request is disposed; on failure body is still empty, and
            // on success error is still null.
            if (result != null)
            {
                result(error, body);
            }
            yield break;
        }

        public override string Get(string url, ref Exception exception)
        {
            var body = string.Empty;
            var except = string.Empty;
            using (var www = UnityWebRequest.Get(url))
            {
                // The request is started without yielding, so the loop below spins the calling
                // thread until the request reports done.
                www.SendWebRequest();
                while (!www.isDone) { }
                if (www.result == UnityWebRequest.Result.Success)
                {
                    body = www.downloadHandler.text;
                }
                else
                {
                    // The ref exception is written only on failure, so on success the caller's
                    // existing value is left unchanged.
                    exception = new Exception(www.error);
                }
            }

            return body;
        }
    }

    public class CDNRequestManagerByHttp : CDNRequestManager
    {
        internal HttpClient Client = null;
        public CDNRequestManagerByHttp()
        {
            if (this.Client == null)
            {
                // The client starts as null, so every new manager gets its client from
                // HttpBackendClient.InitializeHttpClient.
                HttpBackendClient.InitializeHttpClient(ref this.Client);
            }
        }


        /// <summary>
        /// A send error, a non-success status (EnsureSuccessStatusCode throws) or a read error is
        /// passed to exceptionAction, and the method then returns an empty string instead of
        /// throwing.
        /// </summary>
        async Task<string> GET(string url, Action<Exception> exceptionAction)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            var response = string.Empty;
            try
            {
                using (var _response = await this.Client.SendAsync(request).ConfigureAwait(false))
                {
                    _response.EnsureSuccessStatusCode();
                    if (_response.Content != null)
                    {
                        response = await _response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }
                }
            }
            catch (Exception e)
            {
                exceptionAction?.Invoke(e);
                return string.Empty;
            }

            return response;
        }

        public override void GetAsync(string url, Action<Exception, string> result)
        {
            // The callback fires once from the continuation; on failure it gets the exception and
            // an empty body. The call comes from a thread pool thread, not the Unity main thread.
            Exception error = null;
            // GET runs exceptionAction inside its catch block before its task completes, so error
            // is already set when the continuation reads it.
            GET(url, (exception) =>
            {
                error = exception;
            }).ContinueWith(task =>
            {
                result(error, task.Result);
            });
        }

        public override string Get(string url, ref Exception exception)
        {
            try
            {
                Exception e = null;
                // .Result blocks until GET finishes; the outer catch takes anything that Result
                // itself throws.
                var response = GET(url, (_e) =>
                {
                    e = _e;
                }).Result;

                if (e != null)
                {
                    exception = e;
                }
                return response;
            }
            catch (Exception e)
            {
                exception = e;
                return string.Empty;
            }
        }
    }
}
