/*
 * Provides reversible and one-way text transforms keyed by the constants below.
 * GetSHA256Encryption returns a Base64 HMAC-SHA256 digest that cannot be turned back into text.
 * The DES and AES pairs encrypt to Base64 and decrypt back, and each decrypt only reverses output
 * from its own encrypt method, since the pairs differ in text encoding and key derivation. The
 * four cipher methods catch every exception and return the input text unchanged.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Backend.Models
{
    public class EDFunction
    {
        private const string SHA256_KEY = "<SHA256_KEY>";
        private const string DES_KEY = "<DESKEY>";
        private const string DES_IV = "<DES_IV>";
        private const string AES_KEY = "<AES_KEY>";
        private const string AES_IV = "<AES_IV>";

        /// <summary>
        /// The HMAC digest is always 32 bytes, so the result is always a 44-character Base64
        /// string, and equal inputs give equal outputs.
        /// </summary>
        public string GetSHA256Encryption(string text)
        {

            string sSignature = string.Empty;

            // Encoding.Default depends on the runtime: UTF-8 on .NET Core and the system ANSI code
            // page on .NET Framework. Key and text bytes, and thus the digest, can differ between
            // them for non-ASCII text.
            byte[] KeyBytes2 = System.Text.Encoding.Default.GetBytes(SHA256_KEY);

            using (var hmacsha256 = new HMACSHA256(KeyBytes2))
            {
                byte[] signatureBytes = System.Text.Encoding.Default.GetBytes(text);
                byte[] signatureHash = hmacsha256.ComputeHash(signatureBytes);
                sSignature = Convert.ToBase64String(signatureHash);
            }

            return sSignature;
        }

        /// <summary>
        /// DES requires an 8-byte key and IV; if the ASCII bytes of DES_KEY or DES_IV have another
        /// length, CreateEncryptor throws and the catch returns the plaintext.
        /// </summary>
        public string DESEncrypt(string text)
        {
            try
            {
                var key = Encoding.ASCII.GetBytes(DES_KEY);
                var IV = Encoding.ASCII.GetBytes(DES_IV);
                // Text is encoded as UTF-16, two bytes per char: "abc" becomes 6 bytes, padded to
                // one 8-byte block, giving a 12-character Base64 result.
                byte[] inputByteArray = Encoding.Unicode.GetBytes(text);
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock writes the final padded block; reading ms before this call would
                // lose that block.
                cs.FlushFinalBlock();
                byte[] ret = ms.ToArray();
                cs.Close();
                ms.Close();
                return Convert.ToBase64String(ret);
            }
            catch
            {
                // Any failure, including null text, returns the input as is, so the return value
                // alone does not show whether encryption happened.
                return text;
            }

        }

        public string DESDecrypt(string text)
        {
            try
            {
                var key = Encoding.ASCII.GetBytes(DES_KEY);
                var IV = Encoding.ASCII.GetBytes(DES_IV);
                // Input that is not valid Base64 throws here, and wrong padding after decryption
                // throws at FlushFinalBlock; both end in the catch.
                byte[] inputByteArray = Convert.FromBase64String(text);
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                byte[] ret = ms.ToArray();
                cs.Close();
                ms.Close();
                // Decoded as UTF-16 to match the encoding used by DESEncrypt.
                return System.Text.Encoding.Unicode.GetString(ret);
            }
            catch
            {
                return text;
            }
        }

        public string AESEncrypt(string text)
        {
            string EncryptString = "";
            try
            {
                AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
                // SHA-256 of the key text always gives 32 bytes, so AES runs with a 256-bit key
                // whatever the length of AES_KEY.
                byte[] key = sha256.ComputeHash(Encoding.UTF8.GetBytes(AES_KEY));
                // MD5 gives 16 bytes, exactly the AES block size that the IV must have.
                byte[] iv = md5.ComputeHash(Encoding.UTF8.GetBytes(AES_IV));
                // Default mode is CBC with PKCS7 padding, so the 5 UTF-8 bytes of "hello" pad to
                // one 16-byte block and encode to 24 Base64 characters.
                byte[] dataToEncrypt = Encoding.UTF8.GetBytes(text);
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(key, iv), CryptoStreamMode.Write))
                    {
                        cs.Write(dataToEncrypt, 0, dataToEncrypt.Length);
                        cs.FlushFinalBlock();
                        // ToArray is read after FlushFinalBlock and before the streams are
                        // disposed, so the padded final block is included.
                        EncryptString = Convert.ToBase64String(ms.ToArray());
                    }
                }
                return EncryptString;

            }
            catch
            {
                return text;
            }
        }

        public string AESDecrypt(string text)
        {
            string DecryptString = "";
            try
            {
                SymmetricAlgorithm aes = new AesCryptoServiceProvider();
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
                // The same key and IV are rebuilt from the same constants, which is why this only
                // reverses AESEncrypt output.
                byte[] key = sha256.ComputeHash(Encoding.UTF8.GetBytes(AES_KEY));
                byte[] iv = md5.ComputeHash(Encoding.UTF8.GetBytes(AES_IV));
                byte[] dataToDecrypt = Convert.FromBase64String(text);
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, aes.CreateDecryptor(key, iv), CryptoStreamMode.Write))
                    {
                        cs.Write(dataToDecrypt, 0, dataToDecrypt.Length);
                        cs.FlushFinalBlock();
                        DecryptString = Encoding.UTF8.GetString(ms.ToArray());
                    }
                }
                return DecryptString;
            }
            catch
            {
                return text;
            }
        }
    }
}
