/*
 * Builds HMAC-SHA256 request signatures. Each Sign method URL-encodes the HTTP method and UTC
 * time, flattens the parameters into one string, joins these with constants from
 * ApiConstants.SignatureKeys using '&', and hashes the result. SignRequest and
 * SignRequestWithPrefix key the hash with the SK constant. The session variants first decrypt the
 * session id through the shared AesCipher instance and use that plaintext as the key. UrlEncode,
 * CreateNonEncUri and ComputeHmacSha256 are the shared helpers, and any change to part order or
 * separators changes the digest.
 */
using System.Collections;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using CipherService;
using fw6JJjjFndsrlQZleNF;
using vvtdelrgaIX7D9Xl833;
using Yq18vgqoXiVQSSLyF8o;

namespace BydrMOqArZr110wfw23
{
	internal class RequestSigner
	{
		internal static string SignRequest(string httpMothod, string utcTime, SortedList sortedlist)
		{
			StringBuilder sb = new StringBuilder();

			string inputStringSortedQueryString = string.Empty;
			string temp1 = UrlEncode(httpMothod);
			string temp2 = UrlEncode(utcTime);

			// Parameters are flattened here without encoding, and the whole string is encoded once
			// below, so '&' and '=' inside it become %26 and %3D and stay distinct from the outer
			// separators.
			inputStringSortedQueryString = CreateNonEncUri(inputStringSortedQueryString, sortedlist);

			// The order here is PAYLOAD, method, time, query, ENC, unlike the prefixed variants,
			// which put the URI and constants first.
			sb.Append(UrlEncode(ApiConstants.SignatureKeys.PAYLOAD)).Append("&")

			  .Append(temp1).Append("&")

			  .Append(temp2).Append("&")

			  .Append(UrlEncode(inputStringSortedQueryString)).Append("&")

			  .Append(UrlEncode(ApiConstants.SignatureKeys.ENC));


			// ByteToString yields uppercase hex, so ToLower turns the 32-byte digest into 64
			// lowercase hex characters.
			return ComputeHmacSha256(ApiConstants.SignatureKeys.SK, sb.ToString()).ToLower();
		}

		/// <summary>
		/// 주어진 인자를 바탕으로 검증 스트링을 생성해 주는 함수
		/// </summary>
		/// <param name="sortedlist">입력될 인자</param>
		internal static string SignRequestWithPrefix(string httpMothod, string utcTime, SortedList sortedlist, string str_uri)
		{
			StringBuilder sb = new StringBuilder();

			string inputStringSortedQueryString = string.Empty;
			string temp1 = UrlEncode(httpMothod);
			string temp2 = UrlEncode(utcTime);

			inputStringSortedQueryString = CreateNonEncUri(inputStringSortedQueryString, sortedlist);


			// The order is URI, PAYLOAD, TAGGING, ENC, method, time, query; the session variants
			// reuse this layout and differ in the key and in how the query part is built.
			sb.Append(UrlEncode(str_uri)).Append("&")

			  .Append(UrlEncode(ApiConstants.SignatureKeys.PAYLOAD)).Append("&")

			  .Append(UrlEncode(ApiConstants.SignatureKeys.TAGGING)).Append("&")

			  .Append(UrlEncode(ApiConstants.SignatureKeys.ENC)).Append("&")

			  .Append(temp1).Append("&")

			  .Append(temp2).Append("&")

			  .Append(UrlEncode(inputStringSortedQueryString));


			return ComputeHmacSha256(ApiConstants.SignatureKeys.SK, sb.ToString()).ToLower();
		}

		internal static string SignSessionRequest(byte[] sess_id, string httpMothod, string utcTime, SortedList sortedlist, string str_uri)
		{
			StringBuilder sb = new StringBuilder();

			string inputStringSortedQueryString = string.Empty;
			string temp1 = UrlEncode(httpMothod);
			string temp2 = UrlEncode(utcTime);  // time

			string decrytSessId = String.Empty;
			try {
				// The stored session id is ciphertext, and its decrypted text becomes the HMAC key
				// below; any decryption failure, including null or empty input, is rethrown as a
				// plain Exception asking the client to log in.
				decrytSessId = AesCipher.GetInstance.Decrypt (sess_id); // session_id
			} catch (Exception exception) {
				throw new Exception (string.Format ("The client not login yet. Please login first (0)\n{0}", exception.ToString()));
			} 

			inputStringSortedQueryString = CreateNonEncUri(inputStringSortedQueryString, sortedlist);

			sb.Append(UrlEncode(str_uri)).Append("&")

			  .Append(UrlEncode(ApiConstants.SignatureKeys.PAYLOAD)).Append("&")

			  .Append(UrlEncode(ApiConstants.SignatureKeys.TAGGING)).Append("&")

			  .Append(UrlEncode(ApiConstants.SignatureKeys.ENC)).Append("&")

			  .Append(temp1).Append("&")

			  .Append(temp2).Append("&")

			  .Append(UrlEncode(inputStringSortedQueryString));


			return ComputeHmacSha256(decrytSessId, sb.ToString()).ToLower();
		}

		internal static string SignSessionTypedRequest<TInsertDataType>(byte[] sess_id, string httpMethod, string utcTime, TInsertDataType insertData, string str_uri)
		{
			StringBuilder sb = new StringBuilder();

			string inputStringSortedQueryString = string.Empty;
			string temp1 = UrlEncode(httpMethod);
			string temp2 = UrlEncode(utcTime);  // time

			string decrytSessId = string.Empty;
			try {
				decrytSessId = AesCipher.GetInstance.Decrypt (sess_id); // session_id
			} catch (Exception exception) {
				throw new Exception (string.Format ("The client not login yet. Please login first (0)\n{0}", exception.ToString()));
			}

			Type type = typeof(TInsertDataType);
			// The type test is exact: only a type argument of SortedList or IList itself passes,
			// so List<T> or ArrayList fails even though it implements IList.
			if (type == typeof(SortedList) || type == typeof(IList)) {
				// Unlike the flexible variant, the whole object is JSON-serialized as the query
				// part instead of being written as key=value pairs.
				inputStringSortedQueryString = JsonSerializer.ToJson (insertData); // input json param...
			} else {
				throw new Exception (string.Format ("param interaction fail : {0}", type));
			}

			sb.Append(UrlEncode(str_uri)).Append("&")

			  .Append(UrlEncode(ApiConstants.SignatureKeys.PAYLOAD)).Append("&")

			  .Append(UrlEncode(ApiConstants.SignatureKeys.TAGGING)).Append("&")

			  .Append(UrlEncode(ApiConstants.SignatureKeys.ENC)).Append("&")

			  .Append(temp1).Append("&")

			  .Append(temp2).Append("&")

			  .Append(UrlEncode(inputStringSortedQueryString));


			return ComputeHmacSha256(decrytSessId, sb.ToString()).ToLower();
		}

		internal static string SignSessionWithEmptyMap(byte[] sess_id, string httpMethod, string utcTime, string str_uri)
		{
			// The empty map goes through the JSON path, so the signed query part is whatever
			// ToJson produces for an empty SortedList.
			SortedList sortedList = new SortedList ();
			return SignSessionTypedRequest<SortedList> (sess_id, httpMethod, utcTime, sortedList, str_uri);
		}

		internal static string SignSessionFlexibleRequest<TInsertDataType>(byte[] sess_id, string httpMethod, string utcTime, TInsertDataType insertData, string str_uri)
		{
			StringBuilder sb = new StringBuilder();

			string inputStringSortedQueryString = string.Empty;
			string temp1 = UrlEncode(httpMethod);
			string temp2 = UrlEncode(utcTime);  // time

			string decrytSessId = string.Empty;
			try {
				decrytSessId = AesCipher.GetInstance.Decrypt (sess_id); // session_id
			} catch (Exception exception) {
				throw new Exception (string.Format ("The client not login yet. Please login first (0)\n{0}", exception.ToString()));
			}

			Type type = typeof(TInsertDataType);
			// SortedList goes to the key=value overload and IList to the index=value overload,
			// again matched on the exact type argument.
			if (type == typeof(SortedList)) {
				inputStringSortedQueryString = CreateNonEncUri (inputStringSortedQueryString, insertData as SortedList);
			} else if (type == typeof(IList)) {
				inputStringSortedQueryString = CreateNonEncUri (inputStringSortedQueryString, insertData as IList);
			} else {
				throw new Exception (string.Format ("param interaction fail : {0}", type));
			}

			sb.Append(UrlEncode(str_uri)).Append("&")

			  .Append(UrlEncode(ApiConstants.SignatureKeys.PAYLOAD)).Append("&")

			  .Append(UrlEncode(ApiConstants.SignatureKeys.TAGGING)).Append("&")

			  .Append(UrlEncode(ApiConstants.SignatureKeys.ENC)).Append("&")

			  .Append(temp1).Append("&")

			  .Append(temp2).Append("&")

			  .Append(UrlEncode(inputStringSortedQueryString));


			return ComputeHmacSha256(decrytSessId, sb.ToString()).ToLower();
		}

		internal static string SignSessionWithEmptyList(byte[] sess_id, string httpMethod, string utcTime, string str_uri)
		{
			// An empty SortedList makes CreateNonEncUri return an empty string, so the signed text
			// ends with the encoded time followed by '&'.
			SortedList sortedList = new SortedList ();
			return SignSessionFlexibleRequest<SortedList> (sess_id, httpMethod, utcTime, sortedList, str_uri);
		}

		internal static string UnescapeUnicode(string value)
		{
			StringBuilder sb = new StringBuilder();
			char[] chars = value.ToCharArray();

			for (int i = 0; i < value.Length; i++)
			{
				char c = chars[i];
				if (c == '\\' && i + 5 < value.Length && chars[i + 1] == 'u')
				{
					int code = Convert.ToInt32(value.Substring(i + 2, 4), 16);
					sb.Append((char)code);
					i += 5;
				}
				else
				{
					sb.Append(c);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Each byte becomes two uppercase hex digits; for example, 0x0A becomes "0A".
		/// </summary>
		private static string ByteToString(byte[] buff)
		{
			string sbinary = "";

			for (int i = 0; i < buff.Length; i++)
			{
				sbinary += buff[i].ToString("X2");
			}

			return sbinary;
		}

		/// <summary>
		/// HmacSHA256으로 인코딩
		/// </summary>
		/// <param name="keyString">시크릿키</param>
		internal static string ComputeHmacSha256(string keyString, string text)
		{
			// ASCII encoding maps every character above 0x7F to '?'. The URL-encoded signing
			// strings are already ASCII, but a decrypted session key is used as it is.
			ASCIIEncoding encoding = new ASCIIEncoding();

			Byte[] textBytes = encoding.GetBytes(keyString);
			Byte[] keyBytes = encoding.GetBytes(text);

			// The bytes of keyString are the HMAC key and the bytes of text are the hashed
			// message, whatever the local names suggest.
			using (var hash = new HMACSHA256(textBytes)) {
				return ByteToString (hash.ComputeHash (keyBytes));
			}
		}

		/// <summary>
		/// 원하는 형태로 SortedList를 스트링화 시킴
		/// </summary>
		private static string CreateNonEncUri(string inputStringSortedQueryString, SortedList sortedlist)
		{
			// The prefix is copied in first, and '&' precedes each pair unless the builder is
			// still empty. SortedList yields keys in sorted order, so {b:true, a:"x"} gives
			// a=x&b=true, and a non-string key throws InvalidCastException in the foreach cast.
			StringBuilder sb = new StringBuilder(inputStringSortedQueryString);

			foreach (string key in sortedlist.Keys) {
				if (sb.Length > 0) {
					sb.Append ("&");
				}
				// Booleans are lowercased to true or false, strings pass through, and every other
				// value is written by JsonSerializer.SerializeObject with the date converter.
				if (sortedlist [key] is bool) {
					sb.Append (key).Append ("=").Append (sortedlist [key].ToString ().ToLower ());
				} else if (sortedlist [key] is string) {
					sb.Append (key).Append ("=").Append (sortedlist [key].ToString ());
				} else {
					sb.Append (key).Append ("=").Append (JsonSerializer.SerializeObject (sortedlist [key], new JsonConverter[] { new JsonDateConverter () }));
				}
			}

			return sb.ToString();
		}
		/// <summary>
		/// Pairs are keyed by list index, so a two-item list gives 0=…&amp;1=…; every element,
		/// strings included, goes through SerializeObject, and a leading '&amp;' is added only when
		/// the prefix is non-empty.
		/// </summary>
		private static String CreateNonEncUri(String inputStringSortedQueryString, IList ilist) {
			StringBuilder sb = new StringBuilder(inputStringSortedQueryString);

			if (sb.Length > 0) {
				sb.Append ("&");
			}
			for (int i = 0; i < ilist.Count; ++i) {
				if (i > 0) {
					sb.Append ("&");
				}
				sb.Append (i).Append ("=").Append (JsonSerializer.SerializeObject (ilist [i], new JsonConverter[] { new JsonDateConverter () }));
			}
			return sb.ToString ();
		}

		/// <summary>
		/// Uri Encoding
		/// </summary>
		internal static string UrlEncode(string value)
		{
			// Works on UTF-8 bytes, so each byte of a multi-byte character is escaped separately:
			// "é" becomes %C3%A9, a space becomes %20 and '&' becomes %26.
			StringBuilder result = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(value))
			{
				// IsUnreservedCharacter returns true for bytes outside A–Z, a–z, 0–9 and - _ . ~,
				// and those are the bytes escaped; bytes of 0x80 and above always are.
				if (IsUnreservedCharacter((char)b))
				{
					result.Append('%');
					result.Append(GetHex(b));
				}
				else   
					result.Append((char)b);
			}

			return result.ToString();
		}

		private static bool IsUnreservedCharacter(char c)
		{
			return
				(c >= 'a' && c <= 'z' ||
				 c >= 'A' && c <= 'Z' ||
				 c >= '0' && c <= '9' ||
				 c == '-' || c == '_' ||
				 c == '.' || c == '~')
				 ? false
				 : true;
		}

		private static string GetHex(byte value)
		{
			// Gives two uppercase hex digits; for example, 47 becomes "2F".
			return value.ToString("x2").ToUpper();
		}
	}
}
