using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BackEnd.Tests;

/// <summary>
/// An HTTP listener on a free loopback port that records each request it gets and answers with
/// the status and body the test queued for its path.
/// </summary>
public sealed class FakeGameServer : IDisposable
{
    public sealed record Received(string Method, string Path, Dictionary<string, string> Headers, string Body);

    private readonly HttpListener listener = new();
    private readonly ConcurrentDictionary<string, Func<Received, (int Status, string Body)>> replies = new();
    public readonly ConcurrentQueue<Received> Requests = new();
    public string Address { get; }

    public FakeGameServer()
    {
        // Port 0 lets the OS pick a free loopback port. The probe is stopped so that the
        // HttpListener can bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // Tests rebuild signed addresses from this exact string, so the SDK has to be pointed at
        // it rather than at localhost.
        Address = $"http://127.0.0.1:{port}";
        listener.Prefixes.Add(Address + "/");
        listener.Start();
        Task.Run(Serve);
    }

    public void Reply(string path, int status, string body) => replies[path] = _ => (status, body);

    /// <summary>Answers the path with what the handler computes from the request.</summary>
    public void Reply(string path, Func<Received, (int Status, string Body)> handler) => replies[path] = handler;

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            // GetContextAsync throws once Dispose closes the listener, and that ends the loop.
            try { context = await listener.GetContextAsync(); }
            catch { return; }
            var request = context.Request;
            var headers = request.Headers.AllKeys.ToDictionary(k => k, k => request.Headers[k]);
            var body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            // The recorded path keeps the query so that tests can assert query strings. Replies
            // are looked up by AbsolutePath, so one reply serves every query on a path.
            var received = new Received(request.HttpMethod, request.Url.PathAndQuery, headers, body);
            Requests.Enqueue(received);
            // A path with no reply gets a 404 with an error body shaped like the server's, not an
            // empty answer.
            var (status, text) = replies.TryGetValue(request.Url.AbsolutePath, out var r) ? r(received) : (404, "{\"statusCode\":404,\"errorCode\":\"NotFoundException\",\"message\":\"no reply set\"}");
            var bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    public void Dispose() => listener.Close();
}
