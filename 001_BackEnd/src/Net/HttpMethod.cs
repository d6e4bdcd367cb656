/*
 * Lists request kinds: the four standard HTTP verbs plus STREAM.
 */
namespace Net
{
	internal enum HttpMethod
	{
		GET,
		POST,
		PUT,
		DELETE,
		STREAM
	}
}
