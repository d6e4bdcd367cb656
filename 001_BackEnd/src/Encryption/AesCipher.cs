/*
 * Wraps one Rijndael cipher with a 128-bit block, used to turn strings into encrypted bytes and
 * back. The parameterless constructor uses a random 256-bit key and IV with PKCS7 padding. The
 * string constructor derives a fixed 128-bit key from text with zero padding, so instances built
 * from the same string can read each other's output. Encrypt and Decrypt push text through a
 * CryptoStream over a MemoryStream. CreateEncryptor and CreateDecryptor give the same key and IV
 * to callers that stream data themselves.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BackEnd;
using BackEnd.Utils;

namespace Encryption
{
    internal class AesCipher : Singleton<AesCipher>
    {
        private RijndaelManaged rijndaelCipher;
        public AesCipher()
        {
            rijndaelCipher = null;
            Reset();
        }
        public AesCipher(string keyString)
        {
            rijndaelCipher = null;
            SetKey(keyString);
        }

        private void Reset()
        {
            rijndaelCipher = new RijndaelManaged
            {
                KeySize = 256,
                BlockSize = 128,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7
            };
            rijndaelCipher.GenerateIV();
            rijndaelCipher.GenerateKey();
        }
        /// <summary>
        /// The key text's UTF-8 bytes are cut or zero-filled to exactly 16 bytes, and that one
        /// array serves as both Key and IV; for example, a 3-byte key string yields those 3 bytes
        /// followed by 13 zeros, while a 20-byte string keeps only its first 16.
        /// </summary>
        private void SetKey(string keyString)
        {
            byte[] keyArray = UTF8Encoding.UTF8.GetBytes(keyString);
            byte[] secretKey = new byte[16];
            int length = keyArray.Length;
            if (length > secretKey.Length) { length = secretKey.Length; }
            Array.Copy(keyArray, secretKey, length);
            rijndaelCipher = new RijndaelManaged()
            {
                KeySize = 128,
                BlockSize = 128,
                Key = secretKey,
                IV = secretKey,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.Zeros
            };
        }

        internal byte[] Encrypt(string plainText)
        {
            // Empty text is rejected like null, with an ArgumentNullException, so no ciphertext is
            // ever produced for an empty string.
            if (plainText == null || plainText.Length <= 0)
            {
                throw new ArgumentNullException("origin data");
            }
            if (rijndaelCipher.Key == null || rijndaelCipher.Key.Length <= 0)
            {
                throw new Exception("fail to load");
            }
            if (rijndaelCipher.IV == null || rijndaelCipher.IV.Length <= 0)
            {
                throw new Exception("fail to loaded");
            }

            byte[] encrypt = null;

            ICryptoTransform encryptTransform = rijndaelCipher.CreateEncryptor();

            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, encryptTransform, CryptoStreamMode.Write))
                {
                    using (StreamWriter sw = new StreamWriter(cs))
                    {
                        sw.Write(plainText);
                    }
                    // The array is read only after the StreamWriter is disposed, because disposing
                    // it also closes the CryptoStream, which writes the final padded block;
                    // reading earlier would miss that last block.
                    encrypt = ms.ToArray();
                }
            }
            return encrypt;
        }

        internal string Decrypt(byte[] cipherText)
        {
            if (cipherText == null || cipherText.Length <= 0)
            {
                throw new ArgumentNullException("origin data");
            }
            if (rijndaelCipher.Key == null || rijndaelCipher.Key.Length <= 0)
            {
                throw new Exception("fail to load");
            }
            if (rijndaelCipher.IV == null || rijndaelCipher.IV.Length <= 0)
            {
                throw new Exception("fail to loaded");
            }

            // result.
            string plaintext = string.Empty;

            // Uses this instance's current key and IV, so the ciphertext must come from an
            // instance with the same key settings.
            ICryptoTransform decryptTransform = rijndaelCipher.CreateDecryptor();

            using (MemoryStream ms = new MemoryStream(cipherText))
            {
                using (CryptoStream cs = new CryptoStream(ms, decryptTransform, CryptoStreamMode.Read))
                {
                    using (StreamReader sr = new StreamReader(cs))
                    {
                        plaintext = sr.ReadToEnd();
                    }
                }
            }
            return plaintext;
        }

        internal ICryptoTransform CreateEncryptor()
        {
            return rijndaelCipher.CreateEncryptor();
        }

        internal ICryptoTransform CreateDecryptor()
        {
            return rijndaelCipher.CreateDecryptor();
        }
    }
}
