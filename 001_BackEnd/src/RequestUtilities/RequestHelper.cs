/*
 * Static helpers for building backend requests: session and secret key bytes stored after login,
 * UTC timestamps, HMAC-SHA256 hex signatures, JSON serialization of parameters, query strings from
 * a SortedList or an IList, and percent-encoding. Each key getter throws until its setter has
 * stored a non-null value. Query values that are not bool or string are serialized to JSON with
 * the project's converters, and a bare JSON string result is unescaped back to raw text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using BackEnd;
using Newtonsoft.Json;
using BackendRequests;
using Serialization.Converters;

namespace RequestUtilities
{
    internal static class RequestHelper
    {
        static object timestampLock;

        /// <summary>
        /// The static constructor creates the lock before any call to GetUtcTimestamp can use it.
        /// </summary>
        static RequestHelper()
        {
            timestampLock = new object();
        }

        static byte[] sessionKey;

        internal static byte[] GetSessionKey()
        {
            if (sessionKey == null)
            {
                throw new Exception("Login is yet");
            }

            return sessionKey;
        }

        internal static void SetSessionKey(byte[] value) => sessionKey = value;

        static byte[] secretKey;

        internal static byte[] GetSecretKey()
        {
            if (secretKey == null)
            {
                throw new Exception("Login is yet");
            }

            return secretKey;
        }

        internal static void SetSecretKey(byte[] value) => secretKey = value;

        internal static bool HasSecretKey() => secretKey != null;

        /// <summary>
        /// Builds a T with only the status code, error code and message filled in.
        /// </summary>
        internal static T CreateReturnObject<T>(SignedRequest request, int statusCode, string errorCode, string message) where T : BackendReturnObject, new()
        {
            var returnObject = new T();
            returnObject.StatusCode = statusCode;
            returnObject.ErrorCode = errorCode;
            returnObject.Message = message;
            return returnObject;
        }

        internal static string GetUtcTimestamp()
        {
            lock (timestampLock)
            {
                // The lock plus a one-millisecond sleep puts successive calls at least one
                // millisecond apart. FFF drops trailing zeros, so 12:00:00.120 is formatted as
                // 12:00:00.12Z.
                System.Threading.Thread.Sleep(1);
                var now = DateTime.UtcNow;
                return now.ToString("yyyy-MM-ddTHH:mm:ss.FFFZ", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        internal static string UnescapeUnicode(string value)
        {
            var builder = new StringBuilder();

            int toHex;
            char letter;
            char[] chars = value.ToCharArray();

            for (var i = 0; i < value.Length; i++)
            {
                letter = chars[i];
                if ((letter == '\\') && (chars[i + 1] == 'u'))
                {
                    toHex = Convert.ToInt32(value.Substring(i + 2, 4), 16);
                    builder.Append((char)toHex);
                    i += 5;
                }
                else
                    builder.Append(letter);
            }

            return builder.ToString();
        }

        static string ToHexString(byte[] bytes)
        {
            string hex = string.Empty;
            for (int i = 0; i < bytes.Length; i++)
            {
                hex += bytes[i].ToString("X2");
            }
            return hex;
        }

        /// <summary>
        /// Both key and message are encoded as ASCII, so any non-ASCII character becomes '?' before
        /// hashing. The result is 64 uppercase hex characters.
        /// </summary>
        internal static string ComputeHmacSha256(string key, string message)
        {
            var encoding = new System.Text.ASCIIEncoding();
            var keyBytes = encoding.GetBytes(key);
            var messageBytes = encoding.GetBytes(message);

            using (var hmac = new HMACSHA256(keyBytes))
            {
                byte[] hash = hmac.ComputeHash(messageBytes);
                return ToHexString(hash);
            }
        }

        /// <summary>
        /// The switch uses the static type T, not the runtime type: passing a List&lt;int&gt; typed
        /// as List&lt;int&gt; throws, but the same list typed as IList is serialized.
        /// </summary>
        internal static string SerializeParam<T>(T param)
        {
            switch (typeof(T).ToString())
            {
                case "System.Collections.SortedList":
                case "System.Collections.IList":
                    return JsonConvert.SerializeObject(param);

                default:
                    throw new Exception(string.Format("param interaction fail : {0}", typeof(T)));
            }
        }

        /// <summary>
        /// Keys come out in the SortedList's sorted order, and values are not URL-encoded here. For
        /// example, {b: "x", a: true} gives "a=true&amp;b=x", because bool.ToString() gives "True"
        /// and it is lowercased.
        /// </summary>
        internal static string BuildQueryString(SortedList parameters)
        {
            var builder = new StringBuilder();
            ICollection keys = parameters.Keys;
            foreach (string key in keys)
            {
                if (builder.Length > 0)
                {
                    builder.Append("&");
                }

                if (parameters[key] is bool)
                {
                    builder.Append(key).Append("=").Append(parameters[key].ToString().ToLower());
                }
                else if (parameters[key] is string)
                {
                    builder.Append(key).Append("=").Append(parameters[key].ToString());
                }
                else
                {
                    var controlJSON = JsonConvert.SerializeObject(parameters[key], new JsonConverter[]{new FloatingNumberConverter(),new NumericKeyFirstConverter() });
                    // A value that serializes to a quoted JSON string loses its quotes and
                    // escapes, so the JSON "x\ny" becomes x, a real newline, then y.
                    if ((controlJSON.Length >= 2) && (controlJSON[0] == '"') && (controlJSON[controlJSON.Length - 1] == '"'))
                        controlJSON = UnescapeJsonString(controlJSON);
                    builder.Append(key).Append("=").Append(controlJSON);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Keys are the element indices, and every element is JSON-serialized, so strings keep
        /// their quotes: ["a", 2] gives 0="a"&amp;1=2.
        /// </summary>
        internal static string BuildListQueryString(IList list)
        {
            var builder = new StringBuilder();

            for (var c = 0; c < list.Count; c++)
            {
                if (c > 0) builder.Append("&");
                builder.Append(c).Append("=").Append(JsonConvert.SerializeObject(list[c], new JsonConverter[]{ new FloatingNumberConverter(),new NumericKeyFirstConverter() }));
            }

            return builder.ToString();
        }


        /// <summary>
        /// The caller has already checked that json starts and ends with a quote, so the loop reads
        /// only the characters between them.
        /// </summary>
        private static string UnescapeJsonString(string json)
        {
            var builder = new StringBuilder(json.Length - 2);
            int index;
            char current;
            for (index = 1; index < json.Length - 1; index++)
            {
                current = json[index];
                if (current != '\\')
                {
                    builder.Append(current);
                    continue;
                }
                // Pre-increment moves past the backslash to the escape letter.
                current = json[++index];
                switch (current)
                {
                    case '"':
                    case '/':
                    case '\\':
                        builder.Append(current);
                        break;
                    case 'b':
                        builder.Append('\b');
                        break;
                    case 'f':
                        builder.Append('\f');
                        break;
                    case 'n':
                        builder.Append('\n');
                        break;
                    case 'r':
                        builder.Append('\r');
                        break;
                    case 't':
                        builder.Append('\t');
                        break;
                    case 'u':
                        builder.Append((char)Convert.ToInt32(json.Substring(index + 1, 4), 16));
                        // Together with the loop increment, this moves past the four hex digits.
                        index += 4;
                        break;
                    default:
                        builder.Append(current);
                        break;
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Percent-encodes each UTF-8 byte outside the RFC 3986 unreserved set, so a space becomes
        /// %20 and "é" becomes %C3%A9.
        /// </summary>
        internal static string UrlEncode(string value)
        {
            var builder = new StringBuilder();
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            foreach (byte b in bytes)
            {
                if (NeedsEncoding((char)b))
                {
                    builder.Append('%');
                    builder.Append(ToHex(b));
                }
                else
                    builder.Append((char)b);
            }
            return builder.ToString();
        }

        private static bool NeedsEncoding(char c)
        {
            return !((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~');
        }

        private static string ToHex(byte b)
        {
            // Hex digits are uppercase, so byte 0x2f is written as 2F.
            return b.ToString("x2").ToUpper();
        }
    }
}
