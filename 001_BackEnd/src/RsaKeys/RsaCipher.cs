/*
 * Holds one 2048-bit RSA key pair made at construction and uses it to publish the public key as
 * PEM text and to encrypt or decrypt Base64 data with OAEP padding. The pair is kept only as
 * exported RSAParameters, and each encrypt or decrypt call builds a fresh provider and imports the
 * half it needs. ExportPublicKeyPem hand-encodes the public key as DER through WriteInteger and
 * WriteLength, Base64-wraps it, and caches the text in privateKey.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BackEnd.Utils;

namespace RsaKeys
{
    internal class RsaCipher : Singleton<RsaCipher>
    {
        private int rsaKeySize;
        private string privateKey;
        private RSAParameters PublicKey;
        private RSAParameters PrivateKey;
        public RsaCipher()
        {
            rsaKeySize = 2048;
            privateKey = string.Empty;
            Reset();
        }

        private void Reset()
        {
            var rsa = new RSACryptoServiceProvider(rsaKeySize);
            PrivateKey = rsa.ExportParameters(true);
            PublicKey = rsa.ExportParameters(false);
        }

        public string ExportPublicKeyPem()
        {
            // The PEM text is cached in privateKey after the first build, so later calls skip
            // re-encoding and return identical text.
            if (string.IsNullOrEmpty(privateKey) == false)
            {
                return privateKey;
            }

            StringWriter sWrite = new StringWriter();

            // Built inside out: each DER element needs its length before its content, so each
            // nested part goes to its own MemoryStream and is copied with a length prefix into the
            // enclosing one. GetBuffer can hold more bytes than were written, so each copy passes
            // Length.
            using (MemoryStream mem = new MemoryStream())
            {
                BinaryWriter binr = new BinaryWriter(mem);  //wrap a Memory Stream with a Binary Writer
                binr.Write((byte)0x30); // DER sequence.
                char[] base64;

                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryWriter writer = new BinaryWriter(ms); // Wrap a Memory Stream with a Binary Writer.

                    writer.Write((byte)0x30); // DER sequence.
                    // 13 is the byte count of what follows up to the null: OID tag and length, the
                    // nine OID bytes, then the null tag and its zero length.
                    WriteLength(writer, 13); // Length.

                    writer.Write((byte)0x06); // DER OID.
                    byte[] RSAEncryption = new byte[] { 42, 134, 72, 134, 247, 13, 1, 1, 1 };
                    WriteLength(writer, RSAEncryption.Length);
                    writer.Write(RSAEncryption);
                    writer.Write((byte)0x05); // DER ASN null.
                    WriteLength(writer, 0x00);
                    writer.Write((byte)0x03); // DER bit string.

                    using (MemoryStream pk = new MemoryStream())
                    {
                        BinaryWriter pkw = new BinaryWriter(pk); // wrap Memory Stream with a Binary Writer

                        pkw.Write((byte)0x00); // DER unused bit count.
                        pkw.Write((byte)0x30); // DER sequence.

                        using (MemoryStream key = new MemoryStream())
                        {
                            BinaryWriter keyw = new BinaryWriter(key); // Wrap
                            WriteInteger(keyw, PublicKey.Modulus, true);
                            WriteInteger(keyw, PublicKey.Exponent, true);

                            int keyStreamLength = (int)key.Length;

                            WriteLength(pkw, keyStreamLength); // Length.
                            pkw.Write(key.GetBuffer(), 0, keyStreamLength); // key data.
                        }
                        int pkLength = (int)pk.Length;

                        WriteLength(writer, pkLength);
                        writer.Write(pk.GetBuffer(), 0, pkLength);
                    }

                    int streamLength = (int)ms.Length;

                    WriteLength(binr, streamLength);
                    binr.Write(ms.GetBuffer(), 0, streamLength);
                }
                base64 = Convert.ToBase64String(mem.GetBuffer(), 0, (int)mem.Length).ToCharArray();

                sWrite.Write("-----BEGIN PUBLIC KEY-----\n");

                for (int i = 0; i < base64.Length; i += 64)
                {
                    sWrite.Write(base64, i, Math.Min(64, base64.Length - i));
                    sWrite.Write("\n");
                }
                sWrite.Write("-----END PUBLIC KEY-----");
            }
            privateKey = sWrite.ToString();
            return privateKey;
        }

        /// <summary>
        /// Writes a DER length: below 0x80 as one byte, otherwise as a byte of 0x80 plus the count
        /// of length bytes, then those bytes big-endian. For 270, the loop shifts 270 to 1 and then
        /// to 0, so two bytes are needed and 0x82 0x01 0x0E is written.
        /// </summary>
        void WriteLength(BinaryWriter writer, int length)
        {
            if (length < 0) throw new ArgumentOutOfRangeException("length", "Length must be non-negative");

            if (length < 0x80)
            {
                writer.Write((byte)length);
            }
            else
            {
                int temp = length;
                int bytesRequired = 0;

                while (temp > 0)
                {
                    temp >>= 8;
                    bytesRequired++;
                }
                writer.Write((byte)(bytesRequired | 0x80));

                for (int i = bytesRequired - 1; i >= 0; i--)
                {
                    writer.Write((byte)((length >> (8 * i)) & 0xff));
                }
            }
        }

        /// <summary>
        /// Writes the INTEGER tag and the value with leading zero bytes dropped, and an all-zero or
        /// empty value becomes the single byte 0x00. With forceUnsigned, a top-bit-set first byte
        /// gets a 0x00 in front so it is not read as negative. A 256-byte modulus starting with
        /// 0xC3 therefore gets length 257, written as 0x82 0x01 0x01.
        /// </summary>
        void WriteInteger(BinaryWriter writer, byte[] value, bool forceUnsigned = true)
        {
            writer.Write((byte)0x02);

            int dataStart = 0;
            for (int i = 0; i < value.Length; ++i)
            {
                if (value[i] != 0)
                {
                    break;
                }
                ++dataStart;
            }

            if ((value.Length - dataStart) == 0)
            {
                WriteLength(writer, 1);
                writer.Write((byte)0x00);
            }
            else
            {
                if (forceUnsigned && value[dataStart] > 0x7f)
                {
                    WriteLength(writer, value.Length - dataStart + 1);
                    writer.Write((byte)0x00);
                }
                else
                {
                    WriteLength(writer, value.Length - dataStart);
                }
                for (int i = dataStart; i < value.Length; ++i)
                {
                    writer.Write(value[i]);
                }
            }
        }

        /// <summary>
        /// The input must be Base64; it is decoded, encrypted with the public half using OAEP (the
        /// true argument), and returned as Base64.
        /// </summary>
        internal string EncryptWithPublicKey(string data)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(rsaKeySize);
            rsa.ImportParameters(PublicKey);
            byte[] inputbyte = Convert.FromBase64String(data);
            byte[] encryptbyte = rsa.Encrypt(inputbyte, true);

            return Convert.ToBase64String(encryptbyte);
        }

        internal string DecryptWithPrivateKey(string data)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(rsaKeySize);
            rsa.ImportParameters(PrivateKey);
            byte[] inputbyte = Convert.FromBase64String(data);
            byte[] decryptbyte = rsa.Decrypt(inputbyte, true);

            // Unlike the encrypt side, the plaintext comes back as a string decoded with
            // Encoding.Default rather than as Base64.
            return Encoding.Default.GetString(decryptbyte);
        }
    }
}
