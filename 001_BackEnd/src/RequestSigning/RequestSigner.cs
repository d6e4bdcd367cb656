/*
 * Builds request signatures as lowercased HMAC-SHA256 output over an ampersand-joined list of
 * URL-encoded fields. ComputeSignature and ComputeShortSignature key the HMAC with the configured
 * signatureKey. The other three methods key it with an access token obtained by decrypting session
 * bytes through the shared AesCipher singleton, so they throw until those bytes can be decrypted.
 * The field order differs between methods and is part of the signed text, so moving any Append or
 * separator changes every signature produced.
 */
namespace RequestSigning
{
    using System;
    using System.Text;
    using BackEnd;
    using Encryption;
    using RequestUtilities;
    using HttpMethods;

    internal static class RequestSigner
    {
        /// <summary>
        /// signature 
        /// </summary>
        internal static string ComputeSignature(string requestDatetime, HttpMethod2 method, string contentBody, string path)
        {
            // ComputeSignature signs these fields in order: path, clientAppID, PackageName,
            // HashString, HTTP method, request datetime and content body, each URL-encoded and
            // joined by '&'.
            StringBuilder data = new StringBuilder();

            string httpMethod = method.ToString();
            // base64RequestDateTime holds the encoded method name from HttpMethod2.ToString(), and
            // base64RequestDateTimeString on the next line holds the encoded datetime.
            string base64RequestDateTime = RequestHelper.UrlEncode(httpMethod);
            string base64RequestDateTimeString = RequestHelper.UrlEncode(requestDatetime);
            data.Append(RequestHelper.UrlEncode(path))
                .Append("&")
                .Append(RequestHelper.UrlEncode(Backend.AppConfig.Config.clientAppID))
                .Append("&")
                .Append(RequestHelper.UrlEncode(Backend.AppConfig.PackageName))
                .Append("&")
                .Append(RequestHelper.UrlEncode(Backend.AppConfig.HashString))
                .Append("&")
                .Append(base64RequestDateTime)
                .Append("&")
                .Append(base64RequestDateTimeString)
                .Append("&")
                .Append(RequestHelper.UrlEncode(contentBody));

            // The HMAC is keyed with the app-wide signatureKey, so this signature does not depend
            // on any login state; ToLower fixes the casing of the returned text.
            string signature = RequestHelper.ComputeHmacSha256(Backend.AppConfig.Config.signatureKey, data.ToString()).ToLower();

            return signature;
        }

        /// <summary>
        /// Uses a shorter field list with no path or PackageName: clientAppID, method, datetime and
        /// contents, with HashString last. It is still keyed with signatureKey.
        /// </summary>
        internal static string ComputeShortSignature(string requestDateTime, HttpMethod2 method, string contents)
        {
            StringBuilder data = new StringBuilder();

            string httpMethod = method.ToString();
            string base64HttpMethod = RequestHelper.UrlEncode(httpMethod);
            string base64RequestDateTime = RequestHelper.UrlEncode(requestDateTime);
            data.Append(RequestHelper.UrlEncode(Backend.AppConfig.Config.clientAppID)).Append("&")
                .Append(base64HttpMethod).Append("&")
                .Append(base64RequestDateTime).Append("&")
                .Append(RequestHelper.UrlEncode(contents)).Append("&")
                .Append(RequestHelper.UrlEncode(Backend.AppConfig.HashString));

            string signature = RequestHelper.ComputeHmacSha256(Backend.AppConfig.Config.signatureKey, data.ToString()).ToLower();

            return signature;
        }

        /// <summary>
        /// Builds the same field list in the same order as ComputeSignature, but keys the HMAC with
        /// the decrypted session token, so the same request signs differently for each session.
        /// </summary>
        internal static string ComputeSignatureWithToken(string requestDatetime, HttpMethod2 method, string contentBody, string path)
        {
            StringBuilder data = new StringBuilder();

            string httpMethod = method.ToString();
            string base64RequestDateTime = RequestHelper.UrlEncode(httpMethod);
            string base64RequestDateTimeString = RequestHelper.UrlEncode(requestDatetime);

            string accessToken = string.Empty;
            // Any failure while reading or decrypting the session key is rethrown as a plain
            // Exception asking the caller to log in, with the original exception text appended.
            try
            {
                accessToken = BackEnd.Utils.Singleton<AesCipher>.GetInstance.Decrypt(RequestHelper.GetSessionKey());
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("The client not login yet. Please login first (0)\n{0}", ex.ToString()));
            }

            data.Append(RequestHelper.UrlEncode(path))
                .Append("&")
                .Append(RequestHelper.UrlEncode(Backend.AppConfig.Config.clientAppID))
                .Append("&")
                .Append(RequestHelper.UrlEncode(Backend.AppConfig.PackageName))
                .Append("&")
                .Append(RequestHelper.UrlEncode(Backend.AppConfig.HashString))
                .Append("&")
                .Append(base64RequestDateTime)
                .Append("&")
                .Append(base64RequestDateTimeString)
                .Append("&")
                .Append(RequestHelper.UrlEncode(contentBody));

            string signature = RequestHelper.ComputeHmacSha256(accessToken, data.ToString()).ToLower();

            return signature;
        }

        /// <summary>
        /// Takes already-read encrypted session bytes from the caller. In place of a content body,
        /// it signs an encoded query string as the final field.
        /// </summary>
        internal static string ComputeSortedSignature(byte[] bytes, HttpMethod2 method, string requestDateTime, string requestPath)
        {
            StringBuilder data = new StringBuilder();

            // The SortedList is empty, so headers is whatever BuildQueryString returns for no
            // entries, and no request body plays any part in this signature.
            string headers = RequestHelper.BuildQueryString(new System.Collections.SortedList());
            string httpMethod = method.ToString();
            string base64HttpMethod = RequestHelper.UrlEncode(httpMethod);
            string base64RequestDateTime = RequestHelper.UrlEncode(requestDateTime);

            string accessToken = string.Empty;
            try
            {
                // Decryption failures here are wrapped in the same login-required exception as in
                // ComputeSignatureWithToken.
                accessToken = BackEnd.Utils.Singleton<AesCipher>.GetInstance.Decrypt(bytes);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("The client not login yet. Please login first (0)\n{0}", ex.ToString()));
            }

            data.Append(RequestHelper.UrlEncode(requestPath))
                .Append("&")
                .Append(RequestHelper.UrlEncode(Backend.AppConfig.Config.clientAppID))
                .Append("&")
                .Append(RequestHelper.UrlEncode(Backend.AppConfig.PackageName))
                .Append("&")
                .Append(RequestHelper.UrlEncode(Backend.AppConfig.HashString))
                .Append("&")
                .Append(base64HttpMethod)
                .Append("&")
                .Append(base64RequestDateTime)
                .Append("&")
                .Append(RequestHelper.UrlEncode(headers));

            string signature = RequestHelper.ComputeHmacSha256(accessToken, data.ToString()).ToLower();

            return signature;
        }
        /// <summary>
        /// Matches ComputeSortedSignature field for field, except that the caller supplies the
        /// headers string encoded as the last field.
        /// </summary>
        internal static string ComputeExtendedSignature(byte[] bytes, HttpMethod2 method, string requestDateTime, string headers, string requestPath)
        {
            StringBuilder data = new StringBuilder();
            string httpMethod = method.ToString();
            string base64HttpMethod = RequestHelper.UrlEncode(httpMethod);
            string base64RequestDateTime = RequestHelper.UrlEncode(requestDateTime);

            string accessToken = string.Empty;
            try
            {
                // The bytes are decrypted on every call; nothing in this method caches the token.
                accessToken = BackEnd.Utils.Singleton<AesCipher>.GetInstance.Decrypt(bytes);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("The client not login yet. Please login first (0)\n{0}", ex.ToString()));
            }

            data.Append(RequestHelper.UrlEncode(requestPath))
                .Append("&")
                .Append(RequestHelper.UrlEncode(Backend.AppConfig.Config.clientAppID))
                .Append("&")
                .Append(RequestHelper.UrlEncode(Backend.AppConfig.PackageName))
                .Append("&")
                .Append(RequestHelper.UrlEncode(Backend.AppConfig.HashString))
                .Append("&")
                .Append(base64HttpMethod)
                .Append("&")
                .Append(base64RequestDateTime)
                .Append("&")
                .Append(RequestHelper.UrlEncode(headers));

            // Changing headers by a single character changes the signed text and therefore the
            // signature.
            string signature = RequestHelper.ComputeHmacSha256(accessToken, data.ToString()).ToLower();

            return signature;
        }
    }
}
