/*
 * Defines the wire encoding for messages. PacketBuffer is a growable byte buffer that writes
 * values in sequence and reads them back through a cursor, and PacketEnvelope wraps a received
 * byte range as a read-only PacketBuffer. A built buffer owns a 1024-byte array starting at offset
 * zero and grows on demand. A received view shares the caller's array from a given offset and
 * rejects writes. Integers use BitConverter byte order, strings carry a ushort UTF-8 byte count,
 * enums travel as a byte, ushort or uint, and lists as a ushort count followed by the items.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BackEnd.Tcp;

namespace Messaging
{
    /// <summary>
    /// Pairs a packet kind, left at zero here, with a read-only view of size bytes at offset in
    /// buffer. The bytes are not copied.
    /// </summary>
    internal class PacketEnvelope
    {
        public PacketId Kind; 
        public MessageSerialization.PacketBuffer Payload;
		
        public PacketEnvelope(byte[] buffer, int offset, int size) 
        { 
            Kind = 0; Payload = null; Payload = new MessageSerialization.PacketBuffer(buffer, offset, size); 
        }
    }
}

namespace MessageSerialization
{
    /// <summary>
    /// Read positions are relative to m_offset, so position 0 is m_buffer[m_offset]. m_size counts
    /// the valid bytes from there, and m_readPos stays within 0..m_size.
    /// </summary>
    internal class PacketBuffer : ICloneable
    {
        // data members
        private byte[] m_buffer = null;

        // read pos.
        private int m_readPos = 0;

        // data size
        private int m_size = 0;

        /// <summary>
        /// Scratch space for fixed-size reads. Its 16 bytes cover the largest primitive read, which
        /// is 8.
        /// </summary>
        private byte[] m_scratch = new byte[16];

        // Work info
        private readonly int m_offset = 0;
        /// <summary>
        /// Set only by the view constructor. Write throws while it is true.
        /// </summary>
        private readonly bool m_readOnly = false;
		
        public PacketBuffer()
        {
            m_buffer = new byte[1024];
            m_readOnly = false;
        }
        public PacketBuffer(byte[] buffer, int offset, int size)
        {
            m_buffer = buffer;
            m_readPos = 0;
            m_size = size;
            m_offset = offset;
            m_readOnly = true;
        }

        /// <summary>
        /// Copies the view's bytes, starting at m_offset.
        /// </summary>
        public byte[] ToArray()
        {
            // The copy covers all Length() bytes and ignores the read cursor.
            byte[] ret = new byte[Length()];
            System.Buffer.BlockCopy(m_buffer, m_offset, ret, 0, Length());
            return ret;
        }
        public object Clone()
        {
            // The clone shares the same array and starts reading at position 0. It is always
            // read-only, even when cloned from a writable buffer.
            return new PacketBuffer(m_buffer, m_offset, m_size);
        }

        private void ReadToScratch(int numBytes) { 
            // Rejects counts that would overrun the scratch array before any byte is consumed.
            if (m_scratch != null && (numBytes < 0 || numBytes > m_scratch.Length))
            {
                throw new System.ArgumentOutOfRangeException("numBytes"); 
            }
            Read(m_scratch, 0, numBytes); 
        }
        private void Read(byte[] dst, int dstOffset, int size) {
            // Checked against the bytes left after the cursor, so a short packet throws
            // OverflowException and the cursor does not move.
            if (Remaining() < size)
            {
                throw new OverflowException("Stream length less then numBytes.");
            }
            System.Buffer.BlockCopy(m_buffer, m_readPos + m_offset, dst, dstOffset, size);
            m_readPos += size;
        }

        // Data size
        public int Length() { return m_size; }
        // Current position
        public int Position() { return m_readPos; }

        public void SetPosition(int position) 
        {
            // Clamps into 0..m_size. For example, SetPosition(-3) gives 0, and SetPosition(500) on
            // a 100-byte buffer gives 100.
            m_readPos = Math.Max(0, Math.Min(m_size, position));
        }

        public int Remaining() { return Math.Max(m_size - m_readPos, 0); }
        /// <summary>
        /// Room left after the data in a writable buffer, whose offset is always zero.
        /// </summary>
        private int FreeSpace() { return Math.Max(m_buffer.Length - m_size, 0); }
        /// <summary>
        /// Wraps the data bytes without copying them and ignores the read cursor.
        /// </summary>
        public System.ArraySegment<byte> AsSegment() { return new System.ArraySegment<byte>(m_buffer, m_offset, m_size); }

        public byte[] Read(int size)
        {
            if (size > Remaining())
            {
                throw new OverflowException("Stream length less then numBytes.");
            }
            byte[] ret = new byte[size];
            Read(ret, 0, size);
            return ret;
        }

        public byte ReadByte()      { ReadToScratch(1); return m_scratch[0]; }
        public sbyte ReadSByte()    { ReadToScratch(1); return (sbyte)m_scratch[0]; }
        /// <summary>
        /// BitConverter.ToBoolean yields true for any nonzero byte.
        /// </summary>
        public bool ReadBool()      { ReadToScratch(1); return BitConverter.ToBoolean(m_scratch, 0); } // 1
        public short ReadInt16()    { ReadToScratch(2); return BitConverter.ToInt16(m_scratch, 0); }   // 2
        public ushort ReadUInt16()  { ReadToScratch(2); return BitConverter.ToUInt16(m_scratch, 0); }  // 2

        public int ReadInt32()      { ReadToScratch(4); return BitConverter.ToInt32(m_scratch, 0); }   // 4
        public uint ReadUInt32()    { ReadToScratch(4); return BitConverter.ToUInt32(m_scratch, 0); }  // 4
        public long ReadInt64()     { ReadToScratch(8); return BitConverter.ToInt64(m_scratch, 0); }   // 8
        public ulong ReadUInt64()   { ReadToScratch(8); return BitConverter.ToUInt64(m_scratch, 0); }  // 8

        public string ReadString()
        {
            // The ushort prefix is a count of UTF-8 bytes, not characters. Zero returns an empty
            // string without reading further.
            ushort length = ReadUInt16();
            if (length == 0)
            {
                return string.Empty;
            }
            byte[] buffer = Read(length);
            return System.Text.Encoding.UTF8.GetString(buffer);
        }

        public BackEnd.Tcp.ChannelType ReadChannelType() { return (BackEnd.Tcp.ChannelType)ReadByte(); }
        public Messaging.PacketId ReadServerKind() { return (Messaging.PacketId)ReadByte(); }
        public Messaging.MessageKind ReadStatusCode() { return (Messaging.MessageKind)ReadByte(); }
        public Messaging.AuthProvider ReadAuthProvider() { return (Messaging.AuthProvider)ReadByte(); }
        /// <summary>
        /// Identifiers are read as 4-byte unsigned values and then cast to their types.
        /// </summary>
        public BackEnd.Tcp.SessionId ReadSessionId() { return (BackEnd.Tcp.SessionId)ReadUInt32(); }
        public BackEnd.Tcp.ChannelId ReadChannelId() { return (BackEnd.Tcp.ChannelId)ReadUInt32(); }
        /// <summary>
        /// Error codes take two bytes, unlike the one-byte enum reads around them.
        /// </summary>
        public BackEnd.Tcp.ErrorCode ReadErrorCode() { return (BackEnd.Tcp.ErrorCode)ReadUInt16(); }
        public BackEnd.Tcp.SystemNotificationType ReadSystemNotificationType() { return (BackEnd.Tcp.SystemNotificationType)ReadByte(); }
        /// <summary>
        /// Reads a ushort count and then that many records. Each record holds the channel type,
        /// four strings, then port, joined count and maximum count as ints.
        /// </summary>
        public System.Collections.Generic.List<BackEnd.Tcp.ChatChannelInfo> ReadChatChannelInfoList() 
        { 
            // Size
            ushort size = ReadUInt16();
            var list = new System.Collections.Generic.List<BackEnd.Tcp.ChatChannelInfo>();
            if (size == 0) return list;

            // Contents
            for(int i = 0; i < size; ++i)
            {
                var e = new BackEnd.Tcp.ChatChannelInfo();
                e.m_channelType = ReadChannelType();
                e.m_uuid = ReadString();
                e.m_alias = ReadString();
                e.m_registrationDate = ReadString();
                e.m_serverHostName = ReadString();
                e.m_serverPort = ReadInt32();
                e.m_joinedUserCount = ReadInt32();
                e.m_maxUserCount = ReadInt32();
                list.Add(e);
            }
            return list;
        }    
        public Messaging.ChatCommand ReadRoomType() { return (Messaging.ChatCommand)ReadByte(); }
        public BackEnd.Tcp.MatchChatModeType ReadMatchChatModeType() { return (BackEnd.Tcp.MatchChatModeType)ReadByte(); }
        /// <summary>
        /// The field order must match the sender's byte layout: session id, nickname, flag, team
        /// byte, then seven ints.
        /// </summary>
        public BackEnd.Tcp.MatchUserGameRecord ReadMatchUserGameRecord()
        {
            var e = new BackEnd.Tcp.MatchUserGameRecord();
            e.m_sessionId = ReadSessionId();
            e.m_nickname = ReadString();
            e.m_isSuperGamer = ReadBool();
            e.m_teamNumber = ReadByte();
            e.m_numberOfMatches = ReadInt32();
            e.m_numberOfWin = ReadInt32();
            e.m_numberOfDraw = ReadInt32();
            e.m_numberOfDefeats = ReadInt32();
            e.m_numberOfChampionship = ReadInt32();
            e.m_points = ReadInt32();
            e.m_mmr = ReadInt32();
            return e;
        }

        public System.Collections.Generic.List<BackEnd.Tcp.MatchUserGameRecord> ReadMatchUserGameRecordList() { 

            // Size
            ushort size = ReadUInt16();

            // Empty
            if (size == 0)
            {
                return new System.Collections.Generic.List<BackEnd.Tcp.MatchUserGameRecord>();
            }

            // Contents
            var list = new System.Collections.Generic.List<BackEnd.Tcp.MatchUserGameRecord>((int)size);
            for (int i = 0; i < size; ++i)
            {
                list.Add(ReadMatchUserGameRecord());
            }
            return list;
        }

        /// <summary>
        /// An endpoint is a string host followed by a 2-byte port.
        /// </summary>
        public BackEnd.Tcp.TcpEndPoint ReadTcpEndPoint()
        {
            var e = new BackEnd.Tcp.TcpEndPoint();
            e.m_address = ReadString();
            e.m_port = ReadUInt16();
            return e;
        }

        /// <summary>
        /// Reads the nested endpoint first, then the room token, then the sandbox flag.
        /// </summary>
        public BackEnd.Tcp.MatchInGameRoomInfo ReadMatchInGameRoomInfo()
        {
            var e = new BackEnd.Tcp.MatchInGameRoomInfo();
            e.m_inGameServerEndPoint = ReadTcpEndPoint();
            e.m_inGameRoomToken = ReadString();
            e.m_enableSandbox = ReadBool();
            return e;
        }

        public BackEnd.Tcp.MatchMakingUserInfo ReadMatchMakingUserInfo()
        {
            var e = new BackEnd.Tcp.MatchMakingUserInfo();
            e.m_sessionId = ReadSessionId();
            e.m_nickName = ReadString();
            return e;
        }

        public System.Collections.Generic.List<BackEnd.Tcp.MatchMakingUserInfo> ReadMatchMakingUserInfoList() { 
            
            // Size
            ushort size  = ReadUInt16();
            var list = new System.Collections.Generic.List<BackEnd.Tcp.MatchMakingUserInfo>();
            if (size == 0) return list;

            // Contents
            for(int i = 0; i < size; ++i)
            {
                list.Add(ReadMatchMakingUserInfo());
            }
            return list;
        }

        /// <summary>
        /// Puts the current body size in front of the body as 4 BitConverter bytes. The prefix does
        /// not count itself, so a 20-byte body gives a prefix of 20 and a 24-byte buffer. Calling
        /// this twice adds a second prefix.
        /// </summary>
        public void WriteLength() 
        {
            var lengthBytes = System.BitConverter.GetBytes(m_size);
            var headerSize = 4;
            Write(lengthBytes, 0, headerSize, true);
        }

        public void Write(byte[] rhs, int offset, int size, bool isPushFront = false)
        {
            if (m_readOnly)
            {
                throw new System.InvalidOperationException("This message class can only read.");
            }
            // Grows to twice the array length plus size. For example, 1024 bytes with 1000 used
            // and a 100-byte write become 2148. Because the used part never exceeds the old
            // length, the new array always has room for size.
            if (FreeSpace() <= 0 || FreeSpace() < size)
            {
                System.Array.Resize(ref m_buffer, m_buffer.Length * 2 + size); // expand 2 times
            }

            // Appends at m_size. With isPushFront, it instead shifts the existing m_size bytes
            // back by size and writes the new bytes at index 0.
            if (!isPushFront)
            {
                System.Buffer.BlockCopy(rhs, offset, m_buffer, m_size, size);
            }
            else
            {
                // HeaderSize만큼 뒤로 밀기
                System.Buffer.BlockCopy(m_buffer, 0, m_buffer, size, m_size);
                System.Buffer.BlockCopy(rhs, offset, m_buffer, 0, size);
            }

            m_size += size;
        }   
        public void Write(byte[] rhs) { Write(rhs, 0, rhs.Length, false); }
        public void Write(bool      rhs) { var bytes =  BitConverter.GetBytes(rhs); Write(bytes, 0, 1, false); }  // 1
        /// <summary>
        /// Only the first byte of the two-byte short encoding is written, and on a little-endian
        /// platform that byte holds rhs.
        /// </summary>
        public void Write(byte rhs) { var bytes =  BitConverter.GetBytes((short)rhs); Write(bytes, 0, 1, false); }  // 1
        public void Write(sbyte     rhs) { var bytes =  BitConverter.GetBytes((short)rhs); Write(bytes, 0, 1, false); }  // 1
        public void Write(short     rhs) { var bytes =  BitConverter.GetBytes(rhs); Write(bytes, 0, 2, false); }  // 2
        public void Write(ushort    rhs) { var bytes =  BitConverter.GetBytes(rhs); Write(bytes, 0, 2, false); }   // 2
        public void Write(int       rhs) { var bytes =  BitConverter.GetBytes(rhs); Write(bytes, 0, 4, false); }  // 4
        public void Write(uint      rhs) { var bytes =  BitConverter.GetBytes(rhs); Write(bytes, 0, 4, false); }  // 4
        public void Write(long      rhs) { var bytes =  BitConverter.GetBytes(rhs); Write(bytes, 0, 8, false); }  // 8
        public void Write(ulong     rhs) { var bytes =  BitConverter.GetBytes(rhs); Write(bytes, 0, 8, false); }  // 8
        public void Write(string rhs)
        {
            // Only the empty string takes this branch. Other text is prefixed with its UTF-8 byte
            // count, and Convert.ToUInt16 throws OverflowException above 65535 bytes.
            if (rhs == string.Empty)
            {
                Write((ushort)0);
            }
            else
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(rhs);
                Write(System.Convert.ToUInt16(bytes.Length));
                Write(bytes, 0, bytes.Length, false);
            }
        }
        /// <summary>
        /// Copies the other buffer's bytes, starting at its offset.
        /// </summary>
        public void Write(PacketBuffer rhs) { Write(rhs.m_buffer, rhs.m_offset, rhs.Length(), false); }
        /// <summary>
        /// Enums are written as one byte. Convert.ToByte throws OverflowException for underlying
        /// values above 255.
        /// </summary>
        public void Write(BackEnd.Tcp.ChannelType rhs) { Write(System.Convert.ToByte(rhs)); }
        public void Write(Messaging.PacketId rhs) { Write(System.Convert.ToByte(rhs)); }
        public void Write(Messaging.MessageKind rhs) { Write(System.Convert.ToByte(rhs)); }

        public void Write(Messaging.ChatCommand rhs) { Write(System.Convert.ToByte(rhs)); }
        /// <summary>
        /// Written as 4 bytes, matching ReadSessionId and ReadChannelId.
        /// </summary>
        public void Write(BackEnd.Tcp.SessionId rhs)
        {
            Write(System.Convert.ToUInt32(rhs));
        }
        public void Write(BackEnd.Tcp.ChannelId rhs)
        {
            Write(System.Convert.ToUInt32(rhs));
        }
        
        /// <summary>
        /// Writes seven fields in this order, each through the overload that matches its type.
        /// </summary>
        public void Write(BackEnd.Tcp.AuthClientInfo rhs)
        {
            Write(rhs.ClientAppId);
            Write(rhs.AccessToken);
            Write(rhs.OsVersion);
            Write(rhs.Device);
            Write(rhs.ClientDate);
            Write(rhs.Signature);
            Write(rhs.SDKVersion);
        }
        public void Write(Messaging.AuthProvider rhs) { Write(System.Convert.ToByte(rhs)); }
        public void Write(BackEnd.Tcp.MatchType rhs) { Write(System.Convert.ToByte(rhs)); }  
        public void Write(BackEnd.Tcp.MatchModeType rhs) { Write(System.Convert.ToByte(rhs)); }
        public void Write(BackEnd.Tcp.MatchChatModeType rhs) { Write(System.Convert.ToByte(rhs)); }
        /// <summary>
        /// Writes the team number and then seven int counters, in this order.
        /// </summary>
        public void Write(BackEnd.Tcp.MatchUserGameRecord rhs) {
            Write(rhs.m_teamNumber);
            Write(rhs.m_numberOfMatches);
            Write(rhs.m_numberOfWin);
            Write(rhs.m_numberOfDraw);
            Write(rhs.m_numberOfDefeats);
            Write(rhs.m_numberOfChampionship);
            Write(rhs.m_points);
            Write(rhs.m_mmr);
        }

        public void Write(System.Collections.Generic.List<BackEnd.Tcp.MatchUserGameRecord> rhs) {
            // An empty list writes just a zero count. A null list throws on Count.
            if (!(rhs.Count > 0))
            {
                Write((ushort)0);
                return;
            }

            Write((ushort)rhs.Count);
            foreach (var e in rhs)
            {
                Write(e);
            }
        }

        /// <summary>
        /// Writes three sections in the order winners, losers, draws. Each section is a ushort
        /// count followed by its records, and a null list is written as count zero.
        /// </summary>
        public void Write(BackEnd.Tcp.MatchGameResult result)
        {
            // winners
            if (result.m_winners != null)
            {
                int size = result.m_winners.Count;
                if (size <= 0)
                {
                    size = 0;
                }

                Write((ushort)size); // 중복체크 하지 않기 위해 Count()가 아닌 Count를 사용함.
                foreach (var e in result.m_winners)
                {
                    Write(e);
                }
            }
            else
            {
                Write((ushort)0);
            }

            // losers
            if (result.m_losers != null)
            {
                int size = result.m_losers.Count;
                if (size <= 0)
                {
                    size = 0;
                }

                Write((ushort)size); // 중복체크 하지 않기 위해 Count()가 아닌 Count를 사용함.
                foreach (var e in result.m_losers)
                {
                    Write(e);
                }
            }
            else
            {
                Write((ushort)0);
            }

            // draws
            if (result.m_draws != null)
            {
                int size = result.m_draws.Count;
                if (size <= 0)
                {
                    size = 0;
                }

                Write((ushort)size); // 중복체크 하지 않기 위해 Count()가 아닌 Count를 사용함.
                foreach (var e in result.m_draws)
                {
                    Write(e);
                }
            }
            else
            {
                Write((ushort)0); 
            }
        }

        /// <summary>
        /// Writes the reconnect flag as one byte, then the previous session id as 4 bytes.
        /// </summary>
        public void Write(RarsInfo rarsInfo)
        {
            Write(rarsInfo.IsReconnect);
            Write(rarsInfo.OldSessionId);
        }
    }
}
