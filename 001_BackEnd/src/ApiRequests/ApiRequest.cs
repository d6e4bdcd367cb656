/*
 * Holds one API call's HTTP method, server options, path and query, all fixed by the constructor;
 * Url() prefixes the path with the server's registered base URL and leaves out Query.
 */
namespace ApiRequests
{
    using HttpMethods;

    class ApiRequest
    {
        internal readonly HttpMethod2 Method;
        internal readonly Api.RequestOptions Server;
        internal readonly string Path;
        internal string Url() => Api.EndpointRegistry.GetServiceBaseUrl(this.Server) + this.Path;
        internal readonly string Query;

        internal ApiRequest(HttpMethod2 method, Api.RequestOptions server, string path, string query)
        {
            this.Method = method;
            this.Server = server;
            this.Path = path;
            this.Query = query;
        }
    }
}
