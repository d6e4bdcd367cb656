// Stand-in for UnityEngine.Networking.UnityWebRequest and its handlers: real HTTP through
// System.Net.Http.HttpClient, with the members the game-backend SDK calls.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task Task;
        public override bool isDone => Task.IsCompleted;
        /// <summary>
        /// The action runs on a thread-pool thread as soon as the request task ends, whereas Unity
        /// raises completed on the main thread.
        /// </summary>
        protected override void OnCompleted(Action action) => Task.ContinueWith(_ => action());
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        private Dictionary<string, string> responseHeaders;
        private UnityWebRequestAsyncOperation operation;

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isDone => operation != null && operation.isDone;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;

        public string GetResponseHeader(string name) =>
            responseHeaders != null && responseHeaders.TryGetValue(name, out var v) ? v : null;

        public Dictionary<string, string> GetResponseHeaders() => responseHeaders;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Each call here starts another send of the same request, whereas Unity throws
            // InvalidOperationException when a request is sent twice.
            operation = new UnityWebRequestAsyncOperation { Task = Task.Run(Send) };
            return operation;
        }

        private async Task Send()
        {
            try
            {
                using (var message = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (uploadHandler?.data != null && method != "GET")
                    {
                        message.Content = new ByteArrayContent(uploadHandler.data);
                    }
                    foreach (var header in requestHeaders)
                    {
                        if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                        {
                            message.Content.Headers.Remove(header.Key);
                            message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    using (var cts = new System.Threading.CancellationTokenSource())
                    {
                        if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
                        using (var response = await client.SendAsync(message, cts.Token))
                        {
                            responseCode = (long)response.StatusCode;
                            responseHeaders = new Dictionary<string, string>();
                            foreach (var h in response.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
                            foreach (var h in response.Content.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
                            var body = await response.Content.ReadAsByteArrayAsync();
                            if (downloadHandler != null) downloadHandler.data = body;
                            if (response.IsSuccessStatusCode) result = Result.Success;
                            else
                            {
                                result = Result.ProtocolError;
                                error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                result = Result.ConnectionError;
                error = "Request timeout";
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.GetBaseException().Message;
            }
        }

        public void Dispose()
        {
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }
    }
}
