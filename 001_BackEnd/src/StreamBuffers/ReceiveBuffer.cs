/*
 * Accumulates incoming bytes in one growable array for later parsing. Unread data lies between
 * m_readPos and m_readPos + DataCount(). Append writes after that data, and Consume advances past
 * it. Space freed at the front is reclaimed only when an Append does not fit at the tail.
 */
using System;

namespace StreamBuffers
{
    internal class ReceiveBuffer
    {
        // data members
        private byte[] m_buffer = null;

        // read pos.
        private int m_readPos = 0;

        // data size
        private int StoredLength { get; set; } = 0;

        public ReceiveBuffer()
        {
            m_buffer = new byte[4096];
        }
        public int Capacity() { return m_buffer.Length; }
        private int WritePosition() { return m_readPos + DataCount(); }
        private int FreeSpace() { return Capacity() - WritePosition(); }

        /// <summary>
        /// Moves the unread bytes to index 0 so that all free space lies at the tail.
        /// </summary>
        private void Compact()
        { 
            if (m_readPos <= 0)
            {
                return;
            }

            if (DataCount() > 0)
            {
                System.Buffer.BlockCopy(m_buffer, m_readPos, m_buffer, 0, DataCount());
            }
            m_readPos = 0;
        }
        public void Append(byte[] data, int offset, int count)
        {
            // Example: capacity 4096, read position 4000, 50 unread bytes and 100 new bytes. The
            // 46 free bytes at the tail are too few, so Compact moves the 50 bytes to 0, and the
            // new data lands at 50 without growing the array.
            if (FreeSpace() >= count) // Bytes of remain for insert.
            {
                System.Buffer.BlockCopy(data, offset, m_buffer, WritePosition(), count);
            }
            else 
            { 
                Compact();

                if (FreeSpace() < (count)) // need to expand
                {
                    // Grows to twice the length plus count, which always fits count after
                    // compaction.
                    System.Array.Resize(ref m_buffer, (m_buffer.Length * 2) + count); // expand 2 times
                }
                System.Buffer.BlockCopy(data, offset, m_buffer, WritePosition(), count);
            }

            SetDataCount(DataCount() + count);
        }

        // Marks the given number of stored bytes as read.
        public int Consume(int count)
        {
            // Clamps to the stored bytes, so an over-large request consumes everything and returns
            // the actual amount.
            count = Math.Min(DataCount(), count);
            m_readPos += count;
            SetDataCount(DataCount() - count);
            return count;
        }
        public int ConsumeAll() { return Consume(Capacity()); }
        public void CopyTo(ref byte[] destination, int offset, int count)
        {
            // Copies from the read position without advancing it, so pair it with Consume to mark
            // the bytes read. count is not checked against DataCount().
            System.Buffer.BlockCopy(m_buffer, m_readPos, destination, offset, count);
        }
        /// <summary>
        /// Returns the live array, which Append replaces when it grows, so fetch it again after
        /// appending. Index it from ReadPosition().
        /// </summary>
        public byte[] Data() { return m_buffer; }
        public int ReadPosition() { return m_readPos; }

        // Size of stored data
        public int DataCount() { return StoredLength; }

        // Setter of size of stored data
        private void SetDataCount(int count) { StoredLength = count; }
    }
}
