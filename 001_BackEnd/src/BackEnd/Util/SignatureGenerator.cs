/*
 * Builds HMAC-SHA256 request signatures as lowercase hex strings. Each Make method percent-encodes
 * the method and URL with sEscape and flattens the parameters into one string, through
 * createParameters or a serializer. It escapes that string as well, joins all fields with '&' in a
 * fixed order and hands the message to Base64Signature. MakeSignature and MakeVersionSignature key
 * the HMAC with WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.KCwMwhMmTr. The session variants first
 * look up their key from the AfnafRUaL72ThADVN0h singleton using sessionId, and fail if that
 * lookup throws. DecodeUnicodeEscapes is a separate helper that turns backslash-u sequences back
 * into characters.
 */
using System.Security.Cryptography;
using System;
using System.Collections;
using System.Reflection.Emit;
using System.Text;

namespace BackEnd.Util
{
    internal class SignatureGenerator
    {
        /// <summary>
        /// The message is escaped SuHMfYn7Nl, method, URL, escaped parameters and escaped
        /// TCRMFxiMC7. There is no version field, and TCRMFxiMC7 comes last, so this layout differs
        /// from every other builder here.
        /// </summary>
        internal static string MakeSignature(string url, string method, SortedList table)
        {
            StringBuilder Signature = new StringBuilder();
            string tmpParameter = string.Empty;
            string sMethod = sEscape(method);
            string sUrl = sEscape(url);

            // tmpParameter is empty, so no leading '&' is added. A table {b=true, a="x"} yields
            // "a=x&b=true", sorted by key.
            tmpParameter = createParameters(tmpParameter, table);

            // The parameter string is escaped as a whole, so its inner '=' and '&' become %3D and
            // %26. Only the separators added here stay literal. Method and URL were already
            // escaped above.
            Signature.Append(sEscape(WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.SuHMfYn7Nl)).Append("&").Append(sMethod).Append("&").Append(sUrl)
                                        .Append("&").Append(sEscape(tmpParameter))
                                        .Append("&").Append(sEscape(WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.TCRMFxiMC7));

            // Base64Signature returns uppercase hex, so ToLower gives 64 lowercase hex characters
            // for the 32-byte HMAC.
            return Base64Signature(WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.KCwMwhMmTr, Signature.ToString()).ToLower();
        }

        /// <summary>
        /// Takes the same inputs as MakeSignature plus debugProjectVersion, which leads the
        /// message. WquM8KaB0o is added, TCRMFxiMC7 moves ahead of the method, and the HMAC key is
        /// still KCwMwhMmTr.
        /// </summary>
        internal static string MakeVersionSignature(string url, string method, SortedList table, string debugProjectVersion)
        {
            StringBuilder Signature = new StringBuilder();
            string tmpParameter = string.Empty;
            string sMethod = sEscape(method);
            string sUrl = sEscape(url);

            tmpParameter = createParameters(tmpParameter, table);

            Signature.Append(sEscape(debugProjectVersion))
                                         .Append("&").Append(sEscape(WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.SuHMfYn7Nl))
                                         .Append("&").Append(sEscape(WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.WquM8KaB0o))
                                         .Append("&").Append(sEscape(WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.TCRMFxiMC7))
                                         .Append("&").Append(sMethod).Append("&").Append(sUrl)
                                         .Append("&").Append(sEscape(tmpParameter));


            return Base64Signature(WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.KCwMwhMmTr, Signature.ToString()).ToLower();
        }


        internal static string MakeSessionSignature(byte[] sessionId, string url, string method, SortedList table, string debugProjectVersion)
        {
            StringBuilder Signature = new StringBuilder();
            string tmpParameter = string.Empty;
            string sMethod = sEscape(method);
            string sUrl = sEscape(url);

            string key = string.Empty;

            // The key lookup runs before the parameters are built, so a failed lookup stops the
            // call early. Any exception it throws is rethrown as a plain Exception whose text
            // includes the original.
            try
            {
                key = Singleton<L11PTYUZqh6uXlqDrFn.AfnafRUaL72ThADVN0h>.GetInstance.d9bUNut7L4(sessionId);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("The client not login yet. Please login first (0)\n{0}", ex.ToString()));
            }

            tmpParameter = createParameters(tmpParameter, table);

            Signature.Append(sEscape(debugProjectVersion))
                                        .Append("&").Append(sEscape(WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.SuHMfYn7Nl))
                                        .Append("&").Append(sEscape(WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.WquM8KaB0o))
                                        .Append("&").Append(sEscape(WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.TCRMFxiMC7))
                                        .Append("&").Append(sMethod).Append("&").Append(sUrl)
                                        .Append("&").Append(sEscape(tmpParameter));

            // The HMAC is keyed with the value looked up for sessionId rather than KCwMwhMmTr,
            // over the same field layout as MakeVersionSignature.
            return Base64Signature(key, Signature.ToString()).ToLower();
        }

        internal static string MakeSessionJsonSignature<T>(byte[] sessionId, string url, string method, T parameter, string debugProjectVersion)
        {
            StringBuilder Signature = new StringBuilder();
            string tmpParameter = string.Empty;
            string sMethod = sEscape(method);
            string sUrl = sEscape(url);
            string key = string.Empty;
            Type paramCheckType = typeof(T);

            try
            {
                key = Singleton<L11PTYUZqh6uXlqDrFn.AfnafRUaL72ThADVN0h>.GetInstance.d9bUNut7L4(sessionId);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("The client not login yet. Please login first (0)\n{0}", ex.ToString()));
            }

            // typeof(T) is compared exactly, so T must be SortedList or IList itself. A call whose
            // T is inferred as ArrayList or List<string> throws here, even though the object
            // implements IList.
            if(paramCheckType == typeof(SortedList) || paramCheckType == typeof(IList))
            {
                // The whole parameter object goes to
                // wmZTx9jLmYaDNOOuyvAQ.zh7DXZjLIe41tNLPACMA.KBAjLCDe27k instead of
                // createParameters. Its output is escaped as the last field of the message.
                tmpParameter = wmZTx9jLmYaDNOOuyvAQ.zh7DXZjLIe41tNLPACMA.KBAjLCDe27k(parameter);
            }
            else
            {
                throw new Exception(string.Format("param interaction fail : {0}", paramCheckType));
            }                       

            Signature.Append(sEscape(debugProjectVersion))
                                         .Append("&").Append(sEscape(WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.SuHMfYn7Nl))
                                         .Append("&").Append(sEscape(WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.WquM8KaB0o))
                                         .Append("&").Append(sEscape(WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.TCRMFxiMC7))
                                         .Append("&").Append(sMethod).Append("&").Append(sUrl)
                                         .Append("&").Append(sEscape(tmpParameter));

            return Base64Signature(key, Signature.ToString()).ToLower();
        }                

        /// <summary>
        /// The new SortedList fixes T as SortedList, which passes the exact type check. The
        /// signature then covers whatever KBAjLCDe27k produces for an empty table.
        /// </summary>
        internal static string MakeEmptySessionJsonSignature(byte[] sessionId, string url, string method, string debugProjectVersion)
        {
            SortedList emptyTable = new SortedList();
            return MakeSessionJsonSignature(sessionId, url, method, emptyTable, debugProjectVersion);

        }

        internal static string MakeSessionParameterSignature<T>(byte[] sessionId, string url, string method, T parameter, string debugProjectVersion)
        {
            StringBuilder Signature = new StringBuilder();
            string tmpParameter = string.Empty;
            string sMethod = sEscape(method);
            string sUrl = sEscape(url);
            string key = string.Empty;
            Type paramCheckType = typeof(T);

            try
            {
                key = Singleton<L11PTYUZqh6uXlqDrFn.AfnafRUaL72ThADVN0h>.GetInstance.d9bUNut7L4(sessionId);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("The client not login yet. Please login first (0)\n{0}", ex.ToString()));
            }

            // This is the same exact type check as the JSON variant, but the object is flattened
            // by the createParameters overload that matches T. A null parameter fails inside
            // createParameters when it reads Keys or Count.
            if(paramCheckType == typeof(SortedList))
            {
                tmpParameter = createParameters(tmpParameter, (parameter as SortedList));
            }
            else if(paramCheckType == typeof(IList))
            {
                tmpParameter = createParameters(tmpParameter, (parameter as IList));
            }
            else
            {
                throw new Exception(string.Format("param interaction fail : {0}", paramCheckType));
            }                       

            Signature.Append(sEscape(debugProjectVersion))
                                         .Append("&").Append(sEscape(WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.SuHMfYn7Nl))
                                         .Append("&").Append(sEscape(WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.WquM8KaB0o))
                                         .Append("&").Append(sEscape(WtjefBMklBl7GY4v0Rb.SXZM2eMuYMhD0IcHh0M.TCRMFxiMC7))
                                         .Append("&").Append(sMethod).Append("&").Append(sUrl)
                                         .Append("&").Append(sEscape(tmpParameter));

            return Base64Signature(key, Signature.ToString()).ToLower();
        }

        /// <summary>
        /// An empty SortedList flattens to "", so the message ends with a trailing '&amp;' after
        /// the URL.
        /// </summary>
        internal static string MakeEmptySessionParameterSignature(byte[] sessionId, string url, string method, string debugProjectVersion)
        {
            SortedList emptyTable = new SortedList();
            return MakeSessionParameterSignature(sessionId, url, method, emptyTable, debugProjectVersion);

        }
                
        internal static string DecodeUnicodeEscapes(string source)
        {
            StringBuilder sb = new StringBuilder();
            char c;
            char[] values = source.ToCharArray();
            for(int i = 0; i < source.Length; i++)
            {
                c = values[i];
                // The sequence spans i to i + 5, so this bound ensures all four hex digits exist;
                // a shorter tail is copied as-is. Non-hex digits make Convert.ToInt32 throw
                // FormatException.
                if(c == '\\' && i + 5 < source.Length && values[i + 1] == 'u')
                {
                    int code = Convert.ToInt32(source.Substring(i + 2, 4), 16);

                    sb.Append((char)code);
                    // Skips the 'u' and four digits. The loop's i++ then moves past the last
                    // digit.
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
        /// Each byte becomes two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF" and an empty
        /// array gives "".
        /// </summary>
        private static string toHex(byte[] value)
        {
            string hex = string.Empty;

            for(int i = 0; i < value.Length; i++)
            {
                hex += value[i].ToString("X2");
            }

            return hex;
        }

        /// <summary>
        /// Returns hex. HMAC-SHA256 of message under key gives 32 bytes, which become 64 uppercase
        /// hex characters. ASCIIEncoding turns non-ASCII characters into '?', but messages built
        /// here are all-ASCII because every field is escaped first.
        /// </summary>
        internal static string Base64Signature(string key, string message)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();

            byte[] bKey = encoding.GetBytes(key);
            byte[] bMessage = encoding.GetBytes(message);

            using(HMACSHA256 hmacsha256 = new HMACSHA256(bKey))
            {
                return toHex(hmacsha256.ComputeHash(bMessage));
            }
        }

        /// <summary>
        /// Walks the keys in the SortedList's sorted order, so the result does not depend on
        /// insertion order. Each key must be a string or the foreach cast throws. Values are
        /// written unescaped, with '&amp;' before each pair once the builder is non-empty.
        /// </summary>
        private static string createParameters(string tmpParameter, SortedList table)
        {
            StringBuilder tmp = new StringBuilder(tmpParameter);

            foreach (string key in table.Keys)
            {
                if(tmp.Length > 0)
                {
                    tmp.Append("&");
                }

                if(table[key] is bool)
                {
                    // bool.ToString gives "True" or "False", lowered here to "true" or "false".
                    tmp.Append(key).Append("=").Append(table[key].ToString().ToLower());
                }
                else if(table[key] is string)
                {
                    tmp.Append(key).Append("=").Append(table[key].ToString());
                }
                else
                {
                    // Every other value, including numbers and null, goes through oQ0jLZ4MAQh with
                    // a single p0gIR8tp8WQMJDexTL3 converter.
                    tmp.Append(key).Append("=").Append(wmZTx9jLmYaDNOOuyvAQ.zh7DXZjLIe41tNLPACMA.oQ0jLZ4MAQh(table[key], new mW2c3EjI6vsL9pUIFIM0.TiS3fnjIhlBEs61dqfDK[] { new uIA9HGtdKVeDnW019Qt.p0gIR8tp8WQMJDexTL3() }));
                }
            }

            return tmp.ToString();
        }

        /// <summary>
        /// Flattens a list into index=value pairs in list order: two items give "0=…&amp;1=…".
        /// Every element is serialized by the same call used for non-bool, non-string table values.
        /// </summary>
        private static string createParameters(string tmpParameter, IList list)
        {
            StringBuilder tmp = new StringBuilder(tmpParameter);

            // The separator before the first pair is decided here from tmpParameter. Inside the
            // loop, only pairs after index 0 get one, so '&' is never doubled.
            if(tmp.Length > 0)
            {
                tmp.Append("&");
            }

            for(int i = 0; i < list.Count; i++)
            {
                if(i > 0)
                {
                    tmp.Append("&");
                }

                tmp.Append(i).Append("=").Append(wmZTx9jLmYaDNOOuyvAQ.zh7DXZjLIe41tNLPACMA.oQ0jLZ4MAQh(list[i], new mW2c3EjI6vsL9pUIFIM0.TiS3fnjIhlBEs61dqfDK[] { new uIA9HGtdKVeDnW019Qt.p0gIR8tp8WQMJDexTL3() }));
            }

            return tmp.ToString();
        }

        /// <summary>
        /// 퍼센트(%) 인코딩 처리 (정해진 리소스 규격에 따라 인코딩)
        /// </summary>
        internal static string sEscape(String value)
        {
            StringBuilder convertedValue = new StringBuilder();

            // Works on UTF-8 bytes rather than characters, so a non-ASCII character becomes one
            // escape per byte. For example "a b" becomes "a%20b" and "é" becomes "%C3%A9". A null
            // value makes GetBytes throw ArgumentNullException.
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(value))
            {

                // Bytes 0x80 and above cast to chars outside every allowed range, so they are
                // always escaped and the output stays ASCII.
                if (EscapeCode((char)b))
                {
                    convertedValue.Append('%');
                    convertedValue.Append(CharToHexString(b));
                }
                else
                {
                    convertedValue.Append((char)b);
                }
            }

            return convertedValue.ToString();
        }

        /// <summary>
        /// 정해진 리소스에 따라 변환이 필요한 문자에 true를 반환
        /// </summary>
        /// <param name="charCode">변환 검토 문자</param>
        private static bool EscapeCode(char charCode)
        {
            // Only letters, digits, '-', '_', '.' and '~' pass through. Everything else, including
            // space, '&', '=' and '%', is escaped.
            return !((charCode >= 'a' && charCode <= 'z') ||
                     (charCode >= 'A' && charCode <= 'Z') ||
                     (charCode >= '0' && charCode <= '9') ||
                     charCode == '-' || charCode == '_' || charCode == '.' || charCode == '~');
        }

        /// <summary>
        /// Byte to a 16진수 변환
        /// </summary>
        /// <param name="charCode">변환 해당 아스키코드 값</param>
        private static string CharToHexString(byte charCode)
        {
            // Formats with x2 and then ToUpper, so 0x2F becomes "2F" and every escape is exactly
            // three characters.
            return charCode.ToString("x2").ToUpper();
        }
    }
}
