/*
 * Builds one signed backend request by formatting its URL, collecting query parameters and adding
 * a signature. The constructor fills in the URL and method data. Callers then add parameters, and
 * choose a signature kind through SetSignatureType, SignWithBody or SignWithChallenge, each of
 * which signs straight away through ApplySignature. RefreshSignature stamps a new client_date and
 * access_token, when those are present, and signs again with the same kind and nonce.
 * SetErrorResult stores an error result that makes hasExceptionEntry true.
 */
using System.Collections.Generic;
using BackEnd;
using System;
using RequestUtilities;
using RequestOption;
using RequestSigning;
using HttpMethods;
using ApiRequests;
using Authentication;

namespace BackendRequests
{
    internal class SignedRequest
    {
        internal string Url;
        internal string ClientId;
        internal HttpMethod2 SecretKey;
        internal Dictionary<string, string> Parameters;

        internal string Payload;
        internal DateTime CreatedAt;

        internal BackendReturnObject LastResult = null; //< 서버 리턴 정보

        internal string Signature = string.Empty;	// 서명
        /// <summary>
        /// Set when the object is built, so a request signed later still uses its creation time
        /// until client_date is set or refreshed.
        /// </summary>
        internal string ClientDate = RequestHelper.GetUtcTimestamp();	// 클라이언트 시간
        internal RequestKind SignatureType = RequestKind.None;			// 서명 종류
        internal string RequestNonce = string.Empty;
        internal string Challenge = string.Empty;

        internal bool UsesAccessToken = false;

        /// <summary>True when the request was built holding its error result, so it is not sent.</summary>
        internal bool hasExceptionEntry => LastResult != null;

        internal byte[] KeyBytes;
        internal string Body;

        /// <summary>
        /// Used only by the custom-hash-key and guest signatures; UsesAccessToken, and so the key
        /// chosen, changes only after AttachAccessToken.
        /// </summary>
        private byte[] HashKey
        {
            get { return UsesAccessToken ? RequestHelper.GetSecretKey() : RequestHelper.GetSessionKey(); }
        }

        public SignedRequest(ApiRequest request, object[] formatArgs = null)
        {
            Parameters = new Dictionary<string, string>();
            Payload = string.Empty;

            KeyBytes = null;
            Body = string.Empty;

            if (formatArgs == null)
            {
				Url = request.Url();
            }
            else
            {
                // The invariant culture keeps formatted numbers the same on every device locale,
                // so the URL being signed does not vary, e.g. "/items/{0}" with 3 gives
                // "/items/3".
                Url = string.Format(System.Globalization.CultureInfo.InvariantCulture, request.Url(), formatArgs);
            }
            ClientId = request.Query;
            SecretKey = request.Method;
            CreatedAt = DateTime.Now;
        }

        public void SetParameter(string key, string value)
        {
            // StartsWith also matches "signature_v3", so Signature holds whichever signature was
            // written last; a null key throws here.
            if (key.StartsWith("signature"))
            {
                Signature = value;
            }
            if (key.StartsWith("client_date"))
            {
                ClientDate = value;
            }
            // Overwriting keeps one value per key, so signing again replaces the earlier signature
            // instead of adding a duplicate.
            if (Parameters.ContainsKey(key))
            {
                Parameters[key] = value;
            }
            else
            {
                Parameters.Add(key, value);
            }
        }

        public void SetErrorResult(int statusCode, string errorCode, string message)
        {
            // A non-null LastResult makes hasExceptionEntry true.
            LastResult = new BackendReturnObject();
            LastResult.ErrorCode = errorCode;
            LastResult.Message = message;
            LastResult.StatusCode = statusCode;
        }

        public void AttachAccessToken()
        {
            // The flag is read only here, so RefreshSignature reuses this choice even if the
            // secret key appears later.
            UsesAccessToken = RequestHelper.HasSecretKey();

            SetParameter("access_token", UsesAccessToken ? TokenStore.GetIdToken() : TokenStore.accessToken);
        }

        public void SetSignatureType(RequestKind kind, string nonce)
        {
            SignatureType = kind;
            RequestNonce = nonce;

            ApplySignature();
        }

        public void SignWithBody(string body, string nonce)
        {
            // Body must be set before signing, because the signature is computed at once from it
            // instead of the URL.
            Body = body;

            SetSignatureType(RequestKind.WithHashDataWithGPGS_EMail, nonce);
        }

        public void SignWithChallenge(string nonce, string challenge)
        {
            Challenge = challenge;

            SetSignatureType(RequestKind.WithHashDataWithGuest, nonce);
        }

        public void ApplySignature()
        {
            // For the guest kind, signature_v3 is written first and then signature, so the
            // Signature field ends up holding the plain one. That plain signature passes Challenge
            // in the nonce's place.
            switch (SignatureType)
            {
                case RequestKind.None:
                {
                    break;
                }
                case RequestKind.Basic:
                {
                    SetParameter("signature", RequestSigner.ComputeSignature(Url, SecretKey, RequestNonce, ClientDate));
                    break;
                }
                case RequestKind.Simple:
                {
                    SetParameter("signature", RequestSigner.ComputeShortSignature(Url, SecretKey, RequestNonce));
                    break;
                }
                case RequestKind.WithDateSaltToken:
                {
                    SetParameter("signature", RequestSigner.ComputeSignatureWithToken(Url, SecretKey, RequestNonce, ClientDate));
                    break;
                }
                case RequestKind.WithHashData:
                {
                    // This kind always uses the session key, while the custom-hash-key kind uses
                    // HashKey.
                    SetParameter("signature_v3",
                        RequestSigner.ComputeExtendedSignature(RequestHelper.GetSessionKey(), SecretKey, Url, RequestNonce,
                            ClientDate));
                    break;
                }
                case RequestKind.WithHashDataWithCustomHashKey:
                {
                    SetParameter("signature_v3",
                        RequestSigner.ComputeExtendedSignature(HashKey, SecretKey, Url, RequestNonce,
                            ClientDate));
                    break;
                }
                case RequestKind.WithHashDataWithGPGS_EMail:
                {
                    SetParameter("signature_v3",
                        RequestSigner.ComputeExtendedSignature(RequestHelper.GetSessionKey(), SecretKey, Body, RequestNonce,
                            ClientDate));
                    break;
                }
                case RequestKind.WithHashDataWithGuest:
                {
                    SetParameter("signature_v3",
                        RequestSigner.ComputeExtendedSignature(HashKey, SecretKey, Url, RequestNonce,
                            ClientDate));
                    SetParameter("signature", RequestSigner.ComputeSignature(Url, SecretKey, Challenge, ClientDate));
                    break;
                }
                default:
                {
                    // An enum value not handled above stops signing with an exception instead of
                    // sending an unsigned request.
                    throw new ArgumentOutOfRangeException("signatureType", SignatureType, null);
                }
            }
        }

        public void RefreshSignature()
        {
            // Only a client_date that was already added as a parameter is renewed. SetParameter
            // also updates ClientDate, so the new signature uses the new time.
            if (Parameters.ContainsKey("client_date"))
            {
                SetParameter("client_date", RequestHelper.GetUtcTimestamp());
            }
            if (Parameters.ContainsKey("access_token"))
            {
                SetParameter("access_token", UsesAccessToken ? TokenStore.GetIdToken() : TokenStore.accessToken);
            }

            ApplySignature();
        }
    }
}
