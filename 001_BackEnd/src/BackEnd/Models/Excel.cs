/*
 * Excel holds export parameters. NpoiMemoryStream is a MemoryStream whose closing can be switched
 * off.
 */
using System.IO;

namespace Backend.Models
{
    public class Excel
    {
        public string? build { get; set; }
        public byte kind { get; set; }
        public string? buildname { get; set; }
    }

    public class NpoiMemoryStream : MemoryStream
    {
        public NpoiMemoryStream()
        {
            AllowClose = true;
        }

        public bool AllowClose { get; set; }

        /// <summary>
        /// While AllowClose is false, Close does nothing, so a writer that closes the stream when
        /// it finishes leaves it readable; set AllowClose back to true to release it.
        /// </summary>
        public override void Close()
        {
            if (AllowClose)
                base.Close();
        }
    }
}
