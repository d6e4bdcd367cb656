/*
 * Wraps one RijndaelManaged object for AES-CBC string encryption and is shared through the
 * Singleton base; RequestSigner decrypts stored session ids with it. The parameterless constructor
 * makes a random 256-bit key and IV with PKCS7 padding. The string constructor derives a 128-bit
 * key with zero padding, and Encrypt, Decrypt and the transform factories all use whichever setup
 * was made.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BackEnd.Util;

namespace CipherService
{
	internal class AesCipher : Singleton<AesCipher>
	{
		private RijndaelManaged rijndael;

		public AesCipher ()
		{
			GenerateKeyAndIV ();
		}

		public AesCipher (string key)
		{
			CreateKeyAndIV (key);
		}

		private void GenerateKeyAndIV ()
		{
			// The key and IV exist only in this object's memory, so its ciphertext can be
			// decrypted only through this same instance.
			rijndael = new RijndaelManaged { KeySize = 256, BlockSize = 128, Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 };
			rijndael.GenerateIV ();
			rijndael.GenerateKey ();
		}

		private void CreateKeyAndIV (string key)
		{
			// The key's UTF-8 bytes are cut or zero-filled to 16, so "abc" gives 61 62 63 followed
			// by 13 zeros, and that same array serves as both key and IV.
			byte[] keyArray = Encoding.UTF8.GetBytes (key);
			byte[] newArray = new byte[16];

			var copyLength = keyArray.Length;
			if (copyLength > newArray.Length) {
				copyLength = newArray.Length;
			}

			Array.Copy (keyArray, newArray, copyLength);
			// Zero padding is not stripped on decryption, so Decrypt may return trailing '\0'
			// characters with this constructor.
			rijndael = new RijndaelManaged { KeySize = 128, BlockSize = 128, Key = newArray, IV = newArray, Mode = CipherMode.CBC, Padding = PaddingMode.Zeros };
		}

		internal byte[] Encrypt (string plainText)
		{
			if (plainText == null || plainText.Length <= 0) {
				throw new ArgumentNullException ("origin data");
			}
			if (rijndael.Key == null || rijndael.Key.Length == 0) {
				throw new Exception("fail to load");
			}
			if (rijndael.IV == null || rijndael.IV.Length == 0) {
				throw new Exception("fail to loaded");
			}

			byte[] encrypted = null;
			var encryptor = rijndael.CreateEncryptor ();
			using (MemoryStream memoryStream = new MemoryStream()) {
				using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write)) {
					using (StreamWriter streamWriter = new StreamWriter(cryptoStream)) {
						streamWriter.Write (plainText);
					}
					// ToArray runs after the writer is disposed, which flushes the final padded
					// block through the CryptoStream.
					encrypted = memoryStream.ToArray();
				}
			}

			return encrypted;
		}

		internal String Decrypt (byte[] cipherTextBytes)
		{
			if (cipherTextBytes == null || cipherTextBytes.Length == 0) {
				throw new ArgumentNullException ("origin data");
			}
			if (rijndael.Key == null || rijndael.Key.Length == 0) {
				throw new Exception("fail to load");
			}
			if (rijndael.IV == null || rijndael.IV.Length == 0) {
				throw new Exception("fail to loaded");
			}

			string plaintext = string.Empty;
			var decryptor = rijndael.CreateDecryptor ();
			using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes)) {
				using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read)) {
					using (StreamReader streamReader = new StreamReader(cryptoStream)) {
						plaintext = streamReader.ReadToEnd ();
					}
				}
			}

			return plaintext; 
		}

		internal ICryptoTransform CreateEncryptor ()
		{
			return rijndael.CreateEncryptor ();
		}

		internal ICryptoTransform CreateDecryptor ()
		{
			return rijndael.CreateDecryptor ();
		}
	}
}
