/*
 * Request methods, with GET as 0 and the default; STREAM follows the four verbs.
 */
namespace HttpMethods
{
    internal enum HttpMethod2
    {
        GET,
        POST,
        PUT,
        DELETE,
        STREAM
    }
}
