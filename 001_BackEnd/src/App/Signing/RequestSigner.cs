/*
 * Builds request signatures as lowercase hex HMAC-SHA256 digests over an ampersand-joined string
 * of URL-encoded parts. Each signing method percent-encodes the method and URI, serializes the
 * parameters, encodes that serialized text again, and joins these with fields from
 * PCpmpSsK3YGb4X9wquS.AEqVjvnzSvw5ClBAJi8 in a set order before calling ComputeHmacSha256.
 * CreateSignature and CreateSignatureWithPrefix key the HMAC with a fixed field, while the
 * SignWith methods get the key from erhnEPudm4NjkBvOdQU.cefwFZu1FmYLQldVfTq for the given private
 * key and throw if that lookup fails. Part order and encoding must match exactly for the same
 * signature to be produced again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

using BackEnd.Util;

namespace App.Signing
{
    internal class RequestSigner
    {
        /// <summary>
        /// Joins five parts in the order e5Hsqvyrdi, method, URI, query, GpwslrRJRX and keys the
        /// HMAC with c0cs3GO40g. Example: URI "/a b" becomes %2Fa%20b, and {b: true, a: "x"}
        /// serializes to a=x&amp;b=true, which is then encoded as a%3Dx%26b%3Dtrue.
        /// </summary>
        internal static string CreateSignature(string method, string uri, SortedList query)
        {
            StringBuilder genQuery = new StringBuilder();

            string parseQuery = string.Empty;
            string escapedMethod = UrlEncode(method);
            string escapedUri = UrlEncode(uri);
            parseQuery = SerializeSortedList(parseQuery, query);

            // The query is encoded as a whole here, so its own = and & become %3D and %26 and
            // cannot be mistaken for the outer & separators.
            genQuery.Append(UrlEncode(PCpmpSsK3YGb4X9wquS.AEqVjvnzSvw5ClBAJi8.e5Hsqvyrdi))
                    .Append("&")
                    .Append(escapedMethod)
                    .Append("&")
                    .Append(escapedUri)
                    .Append("&")
                    .Append(UrlEncode(parseQuery))
                    .Append("&")
                    .Append(UrlEncode(PCpmpSsK3YGb4X9wquS.AEqVjvnzSvw5ClBAJi8.GpwslrRJRX));

            // ToHexString gives uppercase digits, and ToLower makes the 64-character result
            // lowercase, so byte 0xAB ends up as ab.
            return ComputeHmacSha256(PCpmpSsK3YGb4X9wquS.AEqVjvnzSvw5ClBAJi8.c0cs3GO40g, genQuery.ToString()).ToLower();
        }

        /// <summary>
        /// Takes the same inputs as CreateSignature plus gameVersion, but joins seven parts:
        /// gameVersion, e5Hsqvyrdi, o2nsYndf7X, GpwslrRJRX, method, URI, query, with GpwslrRJRX
        /// placed before the method.
        /// </summary>
        internal static string CreateSignatureWithPrefix(string method, string uri, SortedList query, string gameVersion)
        {
            StringBuilder genQuery = new StringBuilder();

            string parseQuery = string.Empty;
            string escapedMethod = UrlEncode(method);
            string escapedUri = UrlEncode(uri);
            parseQuery = SerializeSortedList(parseQuery, query);

            genQuery.Append(UrlEncode(gameVersion))
                    .Append("&")
                    .Append(UrlEncode(PCpmpSsK3YGb4X9wquS.AEqVjvnzSvw5ClBAJi8.e5Hsqvyrdi))
                    .Append("&")
                    .Append(UrlEncode(PCpmpSsK3YGb4X9wquS.AEqVjvnzSvw5ClBAJi8.o2nsYndf7X))
                    .Append("&")
                    .Append(UrlEncode(PCpmpSsK3YGb4X9wquS.AEqVjvnzSvw5ClBAJi8.GpwslrRJRX))
                    .Append("&")
                    .Append(escapedMethod)
                    .Append("&")
                    .Append(escapedUri)
                    .Append("&")
                    .Append(UrlEncode(parseQuery));

            return ComputeHmacSha256(PCpmpSsK3YGb4X9wquS.AEqVjvnzSvw5ClBAJi8.c0cs3GO40g, genQuery.ToString()).ToLower();
        }


        /// <summary>
        /// Uses the same seven-part order as CreateSignatureWithPrefix, but keys the HMAC with the
        /// string D3wuEI8ZOL returns for privateKey rather than a fixed field.
        /// </summary>
        internal static string SignWithLoginSession(byte[] privateKey, string method, string uri, SortedList query, string gameVersion)
        {
            StringBuilder genQuery = new StringBuilder();

            string parseQuery = string.Empty;
            string escapedMethod = UrlEncode(method);
            string escapedUri = UrlEncode(uri);
            string signKey = string.Empty;

            try
            {
                signKey = Singleton<erhnEPudm4NjkBvOdQU.cefwFZu1FmYLQldVfTq>.GetInstance.D3wuEI8ZOL(privateKey);
            }
            catch (Exception e)
            {
                // Any failure of the key lookup is rethrown as a plain Exception whose message
                // holds the original exception's text; no inner exception is attached, so catching
                // the original type will not work.
                throw new Exception(string.Format("The client not login yet. Please login first (0)\n{0}", e.ToString()));
            }

            parseQuery = SerializeSortedList(parseQuery, query);

            genQuery.Append(UrlEncode(gameVersion))
                    .Append("&")
                    .Append(UrlEncode(PCpmpSsK3YGb4X9wquS.AEqVjvnzSvw5ClBAJi8.e5Hsqvyrdi))
                    .Append("&")
                    .Append(UrlEncode(PCpmpSsK3YGb4X9wquS.AEqVjvnzSvw5ClBAJi8.o2nsYndf7X))
                    .Append("&")
                    .Append(UrlEncode(PCpmpSsK3YGb4X9wquS.AEqVjvnzSvw5ClBAJi8.GpwslrRJRX))
                    .Append("&")
                    .Append(escapedMethod)
                    .Append("&")
                    .Append(escapedUri)
                    .Append("&")
                    .Append(UrlEncode(parseQuery));

            return ComputeHmacSha256(signKey, genQuery.ToString()).ToLower();
        }

        /// <summary>
        /// T is compared as a static type and must be exactly SortedList or IList; a call with T =
        /// List&lt;object&gt; is rejected even though List&lt;object&gt; implements IList.
        /// </summary>
        internal static string SignWithSerializedParams<T>(byte[] privateKey, string method, string uri, T parameters, string gameVersion)
        {
            StringBuilder genQuery = new StringBuilder();

            string serializedParameters = string.Empty;
            string escapedMethod = UrlEncode(method);
            string escapedUri = UrlEncode(uri);
            string signKey = string.Empty;
            Type type;

            try
            {
                signKey = Singleton<erhnEPudm4NjkBvOdQU.cefwFZu1FmYLQldVfTq>.GetInstance.D3wuEI8ZOL(privateKey);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("The client not login yet. Please login first (0)\n{0}", e.ToString()));
            }

            type = typeof(T);

            if (type == typeof(SortedList) || type == typeof(IList))
            {
                // The whole parameter object is serialized by wWqSSTRJkR, not by the key=value
                // code that SignWithTypedParamsDispatch uses.
                serializedParameters = tYjVPlX21FQrw1Uqhjk.E4eCihXem3mHioux3wX.wWqSSTRJkR(parameters);
            }
            else
            {
                throw new Exception(string.Format("param interaction fail : {0}", type));
            }

            genQuery.Append(UrlEncode(gameVersion))
                    .Append("&")
                    .Append(UrlEncode(PCpmpSsK3YGb4X9wquS.AEqVjvnzSvw5ClBAJi8.e5Hsqvyrdi))
                    .Append("&")
                    .Append(UrlEncode(PCpmpSsK3YGb4X9wquS.AEqVjvnzSvw5ClBAJi8.o2nsYndf7X))
                    .Append("&")
                    .Append(UrlEncode(PCpmpSsK3YGb4X9wquS.AEqVjvnzSvw5ClBAJi8.GpwslrRJRX))
                    .Append("&")
                    .Append(escapedMethod)
                    .Append("&")
                    .Append(escapedUri)
                    .Append("&")
                    .Append(UrlEncode(serializedParameters));

            return ComputeHmacSha256(signKey, genQuery.ToString()).ToLower();
        }

        /// <summary>
        /// Signs an empty SortedList through the wWqSSTRJkR path.
        /// </summary>
        internal static string SignWithEmptyParams(byte[] privateKey, string method, string uri, string gameVersion)
        {
            SortedList parameters = new SortedList();

            return SignWithSerializedParams<System.Collections.SortedList>(privateKey, method, uri, parameters, gameVersion);
        }

        /// <summary>
        /// Same key lookup, part order and type check as SignWithSerializedParams, but a SortedList
        /// becomes sorted key=value pairs and an IList becomes index=value pairs.
        /// </summary>
        internal static string SignWithTypedParamsDispatch<T>(byte[] privateKey, string method, string uri, T parameters, string gameVersion)
        {
            StringBuilder genQuery = new StringBuilder();

            string serializedParameters = string.Empty;
            string escapedMethod = UrlEncode(method);
            string escapedUri = UrlEncode(uri);
            string signKey = string.Empty;
            Type type;

            try
            {
                signKey = Singleton<erhnEPudm4NjkBvOdQU.cefwFZu1FmYLQldVfTq>.GetInstance.D3wuEI8ZOL(privateKey);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("The client not login yet. Please login first (0)\n{0}", e.ToString()));
            }

            type = typeof(T);

            if (type == typeof(SortedList))
            {
                serializedParameters = SerializeSortedList(serializedParameters, parameters as SortedList);
            }
            else if (type == typeof(IList))
            {
                serializedParameters = SerializeList(serializedParameters, parameters as IList);
            }
            else
            {
                throw new Exception(string.Format("param interaction fail : {0}", type));
            }

            genQuery.Append(UrlEncode(gameVersion))
                    .Append("&")
                    .Append(UrlEncode(PCpmpSsK3YGb4X9wquS.AEqVjvnzSvw5ClBAJi8.e5Hsqvyrdi))
                    .Append("&")
                    .Append(UrlEncode(PCpmpSsK3YGb4X9wquS.AEqVjvnzSvw5ClBAJi8.o2nsYndf7X))
                    .Append("&")
                    .Append(UrlEncode(PCpmpSsK3YGb4X9wquS.AEqVjvnzSvw5ClBAJi8.GpwslrRJRX))
                    .Append("&")
                    .Append(escapedMethod)
                    .Append("&")
                    .Append(escapedUri)
                    .Append("&")
                    .Append(UrlEncode(serializedParameters));

            return ComputeHmacSha256(signKey, genQuery.ToString()).ToLower();
        }

        /// <summary>
        /// Empty-parameter variant of the key=value path: an empty SortedList serializes to an
        /// empty string, so the signed text ends with a trailing &amp;.
        /// </summary>
        internal static string SignWithEmptyParamsChecked(byte[] privateKey, string method, string uri, string gameVersion)
        {
            SortedList parameters = new SortedList();

            return SignWithTypedParamsDispatch<System.Collections.SortedList>(privateKey, method, uri, parameters, gameVersion);
        }

        internal static string UnescapeUnicode(string equalsHash)
        {
            StringBuilder builder = new StringBuilder();
            char now;
            char[] data = equalsHash.ToCharArray();

            for (int i = 0; i < equalsHash.Length; i++)
            {
                now = data[i];

                if (now == '\\' && data[i + 1] == 'u')
                {
                    // Substring throws if fewer than four characters remain, and base-16
                    // Convert.ToInt32 throws FormatException if they are not hex.
                    int code = Convert.ToInt32(equalsHash.Substring(i + 2, 4), 16);
                    builder.Append((char)code);
                    i += 5;
                    continue;
                }

                builder.Append(now);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte, so a 32-byte HMAC-SHA256 hash gives 64
        /// characters.
        /// </summary>
        private static string ToHexString(byte[] hash)
        {
            string sig = string.Empty;

            for (int i = 0; i < hash.Length; i++)
            {
                sig += hash[i].ToString("X2");
            }

            return sig;
        }

        /// <summary>
        /// ASCII encoding replaces any non-ASCII character with ?. The message the signing methods
        /// pass is URL-encoded and so pure ASCII, but the key string is passed in unencoded.
        /// </summary>
        internal static string ComputeHmacSha256(string signKey, string query)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] sigKeyBytes = encoding.GetBytes(signKey);
            byte[] queryBytes = encoding.GetBytes(query);

            using (HMACSHA256 hmac = new HMACSHA256(sigKeyBytes))
            {
                return ToHexString(hmac.ComputeHash(queryBytes));
            }
        }

        /// <summary>
        /// Appends key=value pairs in the SortedList's key order, with &amp; between them, after
        /// any text already in query. Keys are cast to string, so a non-string key throws
        /// InvalidCastException.
        /// </summary>
        private static string SerializeSortedList(string query, SortedList parameters)
        {
            StringBuilder serializedQuery = new StringBuilder(query);

            foreach (string key in parameters.Keys)
            {
                if (serializedQuery.Length > 0)
                {
                    serializedQuery.Append("&");
                }

                // Booleans are lowercased because bool.ToString gives True or False.
                if (parameters[key] is bool)
                {
                    serializedQuery.Append(key)
                                   .Append("=")
                                   .Append(parameters[key].ToString().ToLower());
                }
                else if (parameters[key] is string)
                {
                    // Strings are written raw, with no quoting or escaping; the caller encodes the
                    // whole query afterwards.
                    serializedQuery.Append(key)
                                   .Append("=")
                                   .Append(parameters[key].ToString());
                }
                else
                {
                    // Any other value, null included, goes through CscSOgQJWg with a
                    // jZMBBnsgOqUICKm6O3Y converter.
                    serializedQuery.Append(key)
                                   .Append("=")
                                   .Append(tYjVPlX21FQrw1Uqhjk.E4eCihXem3mHioux3wX.CscSOgQJWg(parameters[key], new App.Converters.ParamConverter[] { new rlKlXfsEjWPxQtj3356.jZMBBnsgOqUICKm6O3Y() }));
                }
            }

            return serializedQuery.ToString();
        }

        /// <summary>
        /// Writes each element as index=value, so two elements give 0=…&amp;1=…. Unlike
        /// SerializeSortedList, booleans and strings have no special case: every element goes
        /// through CscSOgQJWg.
        /// </summary>
        private static string SerializeList(string query, IList parameters)
        {
            StringBuilder serializedQuery = new StringBuilder(query);

            // The separator is added only when query already holds text; callers pass an empty
            // string, so no leading & appears.
            if (serializedQuery.Length > 0)
            {
                serializedQuery.Append("&");
            }

            for (int i = 0; i < parameters.Count; i++)
            {
                if (i > 0)
                {
                    serializedQuery.Append("&");
                }

                serializedQuery.Append(i)
                               .Append("=")
                               .Append(tYjVPlX21FQrw1Uqhjk.E4eCihXem3mHioux3wX.CscSOgQJWg(parameters[i], new App.Converters.ParamConverter[] { new rlKlXfsEjWPxQtj3356.jZMBBnsgOqUICKm6O3Y() }));
            }

            return serializedQuery.ToString();
        }

        /// <summary>
        /// Percent-encodes the UTF-8 bytes of src. Only A-Z, a-z, 0-9 and - _ . ~ are kept as they
        /// are; every other byte becomes % followed by two uppercase hex digits. For example, é is
        /// the bytes C3 A9 and becomes %C3%A9.
        /// </summary>
        internal static string UrlEncode(string src)
        {
            StringBuilder output = new StringBuilder();

            foreach (byte b in Encoding.UTF8.GetBytes(src))
            {
                // A byte above 0x7F cast to char falls outside every allowed range, so each byte
                // of a multi-byte character is escaped on its own.
                if (NeedsEscape(((char)b)))
                {
                    output.Append('%');
                    output.Append(ToHexByte(b));
                }
                else
                {
                    output.Append((char)b);
                }
            }

            return output.ToString();
        }

        private static bool NeedsEscape(char ch)
        {
            if (ch >= 'a' && ch <= 'z')
            {
                return false;
            }
            else if (ch >= 'A' && ch <= 'Z')
            {
                return false;
            }
            else if (ch >= '0' && ch <= '9')
            {
                return false;
            }
            else
            {
                switch (ch)
                {
                    case '-':
                    case '_':
                    case '.':
                    case '~':
                        return false;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Lowercase x2 formatting followed by ToUpper gives uppercase digits, so the slash byte 47
        /// gives 2F.
        /// </summary>
        private static string ToHexByte(byte b)
        {
            return b.ToString("x2").ToUpper();
        }
    }
}
