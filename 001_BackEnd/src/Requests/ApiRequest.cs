/*
 * Holds one backend API call: its formatted URL, host, secret kind, parameters and signing state.
 * The methods here write parameters only through SetParameter, which keeps the Signature and
 * ClientDate fields in step with them. SetSignatureType or SetAccessToken picks a signing scheme
 * and signs at once. RefreshParameters renews the date and token already present and signs again,
 * so a resent request carries current values.
 */
using BackEnd;
using d6gr9uyhryhnkobcI9Z;
using NRFaU2ILAGvR9HBeI6I;
using oqm3Nryi61d3p3QU5GV;
using qIsCOt3NO0IoUYUYs2u;
using Session;
using System;
using System.Collections.Generic;
using uw7uWlynIwB4pJj0G76;

namespace Requests
{
	internal class ApiRequest
	{
		internal string Url;

		internal string ApiHost;

		internal SecretKind SecretKey;

		internal Dictionary<string, string> Parameters;

		internal string Payload;

		internal DateTime CreatedAt;

		internal BackendReturnObject Result;

		internal string Signature;

		internal string ClientDate;

		internal SignatureKind SignatureType;

		internal string Nonce;

		internal byte[] RawBody;

		internal string AccessToken;

		/// <summary>
		/// Without args, the descriptor's URL text is used as is; with args, it is a string.Format
		/// template, so {0} becomes args[0] and so on.
		/// </summary>
		public ApiRequest(RequestDescriptor message, object[] args = null)
		{
			this.Parameters = new Dictionary<string, string>();
			this.Payload = string.Empty;
			this.Signature = string.Empty;
			this.ClientDate = Timestamps.pgAIE2UG5f();
			this.Nonce = string.Empty;
			this.AccessToken = string.Empty;
			if (args == null)
			{
				this.Url = message.y0uyZwnTwu();
			}
			else
			{
				this.Url = string.Format(message.y0uyZwnTwu(), args);
			}
			this.ApiHost = message.sVkyH6ZP0L;
			this.SecretKey = message.pnZy0IZJhW;
			this.CreatedAt = DateTime.Now;
		}

		public void SetParameter(string key, string value)
		{
			// StartsWith, not equality: setting "signature_v3" also overwrites the Signature
			// field, so after AddSignatures both keys and Signature hold the same value.
			if (key.StartsWith("signature"))
			{
				this.Signature = value;
			}
			if (key.StartsWith("client_date"))
			{
				this.ClientDate = value;
			}
			// Overwrites an existing key, since Dictionary.Add would throw on a duplicate.
			if (this.Parameters.ContainsKey(key))
			{
				this.Parameters[key] = value;
				return;
			}
			this.Parameters.Add(key, value);
		}

		public void SetResult(int status, string errorCode, string message)
		{
			this.Result = new BackendReturnObject
			{
				StatusCode = status,
				ErrorCode = errorCode,
				Message = message
			};
		}

		public void SetSignatureType(SignatureKind type, string nonce)
		{
			this.SignatureType = type;
			this.Nonce = nonce;
			this.ApplySignature();
		}

		public void SetAccessToken(string accessToken, string nonce)
		{
			this.AccessToken = accessToken;
			// The token is stored first because the privateV3clientgametoplayer case signs
			// AccessToken in place of the Url.
			this.SetSignatureType(SignatureKind.privateV3clientgametoplayer, nonce);
		}

		internal void SignRequest(string base62Uuid)
		{
			this.AddSignatures(base62Uuid, this.Url);
		}

		internal void AddSignatures(string base62Uuid, string uri)
		{
			string value = SignatureBuilder.AgtykX2uyW(uri, this.SecretKey, base62Uuid);
			this.SetParameter("signature", value);
			this.SetParameter("signature_v3", value);
		}

		public void ApplySignature()
		{
			// Private, Public and privateV3 write the "signature" key; the user, admin and
			// clientgametoplayer variants write "signature_v3"; None leaves parameters untouched
			// and unlisted values throw.
			switch (this.SignatureType)
			{
			case SignatureKind.Private:
				this.SetParameter("signature", SignatureBuilder.zE0y7UmuBF(this.Url, this.SecretKey, this.Nonce, this.ClientDate));
				break;
			case SignatureKind.Public:
				this.SetParameter("signature", SignatureBuilder.AgtykX2uyW(this.Url, this.SecretKey, this.Nonce));
				break;
			case SignatureKind.privateV3:
				this.SetParameter("signature", SignatureBuilder.HnsyWU06CL(this.Url, this.SecretKey, this.Nonce, this.ClientDate));
				break;
			case SignatureKind.privateV3user:
				this.SetParameter("signature_v3", SignatureBuilder.WCBymAqtEI(Timestamps.JmFIpj2XkD(), this.SecretKey, this.Url, this.Nonce, this.ClientDate));
				break;
			case SignatureKind.privateV3admin:
				this.SetParameter("signature_v3", SignatureBuilder.WCBymAqtEI(Timestamps.gQpIuf0hWt(), this.SecretKey, this.Url, this.Nonce, this.ClientDate));
				break;
			case SignatureKind.privateV3clientgametoplayer:
				this.SetParameter("signature_v3", SignatureBuilder.WCBymAqtEI(Timestamps.JmFIpj2XkD(), this.SecretKey, this.AccessToken, this.Nonce, this.ClientDate));
				break;
			default:
				throw new ArgumentOutOfRangeException("signatureType", this.SignatureType, null);
			case SignatureKind.None:
				break;
			}
		}

		public void RefreshParameters()
		{
			// Only keys already present are renewed; the new client_date reaches the ClientDate
			// field through SetParameter before ApplySignature reads it, so the signature matches
			// the date that is sent.
			if (this.Parameters.ContainsKey("client_date"))
			{
				this.SetParameter("client_date", Timestamps.pgAIE2UG5f());
			}
			if (this.Parameters.ContainsKey("access_token"))
			{
				this.SetParameter("access_token", SessionState.accessToken);
				// Kept apart from the parameter because the client-game-to-player signature reads
				// this field.
				this.AccessToken = SessionState.accessToken;
			}
			this.ApplySignature();
		}
	}
}
