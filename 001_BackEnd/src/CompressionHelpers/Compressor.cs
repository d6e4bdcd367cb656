using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace CompressionHelpers
{
    /// <summary>
    /// Packs the text of a player-table column for storage and unpacks it again: UTF-8, GZip,
    /// then Base64, so the packed value is itself plain text.
    /// </summary>
    internal sealed class Compressor
    {
        internal static readonly Compressor Instance = new Compressor();

        internal string Compress(string text)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionLevel.Optimal, true))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        internal string Decompress(string packed)
        {
            using (var input = new MemoryStream(Convert.FromBase64String(packed)))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
