/*
 * Holds one API call's outcome (status code, JSON body, message and optional headers), with a
 * success check over a fixed set of status codes and a multi-line text dump.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
namespace ApiResponses
{
internal class ApiResponse
{
private const int AlreadyReportedStatusCode = 208;
internal int StatusCode;
internal string JsonValue;
internal string Message;
internal Dictionary<string, string> Headers;
/// <summary>
/// Returns an empty string both when no headers were set and when the key is absent, so callers
/// cannot tell these cases apart.
/// </summary>
public string GetHeader (string key)
{
if (Headers == null)
{
return string.Empty;
}
else if (Headers.ContainsKey(key))
{
return Headers[key];
}
else
{
return string.Empty;
}
}
/// <summary>
/// Only 200, 201, 204 and 208 count as success. Any other code fails, including the constructor's
/// default of 0 and 2xx codes such as 202.
/// </summary>
internal bool IsSuccess ()
{
switch (StatusCode)
{
case (int)HttpStatusCode.OK:
case (int)HttpStatusCode.Created:
case (int)HttpStatusCode.NoContent:
case AlreadyReportedStatusCode:
return true;
default:
return false;
}
}
public override string ToString ()
{
StringBuilder builder = new StringBuilder();
builder.Append("StatusCode : ").Append(StatusCode).AppendLine();
if (!string.IsNullOrEmpty(JsonValue))
{
builder.Append("JsonValue : ").Append(JsonValue).AppendLine();
}
if (!string.IsNullOrEmpty(Message))
{
builder.Append("Message : ").Append(Message).AppendLine();
}
// The constructor leaves Headers null, so it is checked before its keys are enumerated.
if (Headers != null)
{
foreach (string key in Headers.Keys)
{
builder.Append("Header : ").Append(key).Append(" : ").Append(Headers[key]).AppendLine();
}
}
return builder.ToString();
}
public ApiResponse ()
{
this.StatusCode = 0;
this.JsonValue = string.Empty;
this.Message = string.Empty;
this.Headers = null;
}
}
}
