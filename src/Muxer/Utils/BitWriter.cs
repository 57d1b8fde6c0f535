/*
 * Builds a byte buffer bit by bit. Bits are packed from the most significant end into a pending
 * byte, which goes to a memory stream once it is full, and bitCount counts every bit written,
 * including the pending ones. Methods that add whole bytes first pad the pending byte to a byte
 * boundary. Size and address fields can be reserved as zeroed bytes and filled in later, and the
 * finished buffer can be copied to a file or stream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Muxer.Utils
{
    public class BitWriter
    {
        private MemoryStream memStream;
        private byte bufferByte;
        private int bitCount;
        private Stack<SizeStackItem> sizeStack;

        private struct SizeStackItem
        {
            public byte size;
            public long position;
        }

        /// <summary>
        /// Number of bits already held in the pending byte, 0 to 7.
        /// </summary>
        protected byte bufferByteFullBits
        {
            get
            {
                return (byte)(bitCount & 7);
            }
        }
        /// <summary>
        /// Adds the low count bits of value, most significant first. Example: with an empty buffer,
        /// 0b101 with count 3 leaves 10100000. Then 0x3F with count 6 fills the 5 free bits, writes
        /// 10111111, leaves 10000000 pending, and bitCount becomes 9.
        /// </summary>
        protected void AddBitsFromByte(byte value, byte count)
        {
            if (count > 8)
                count = 8;
            value &= (byte)(0xFF >> (8 - count));
            byte usedBits = bufferByteFullBits;
            byte freeBits = (byte)(8 - usedBits);
            if (count < freeBits)
            {
                bufferByte |= (byte)(value << (freeBits - count));
            }
            else
            {
                bufferByte |= (byte)(value >> (count - freeBits));
                memStream.WriteByte(bufferByte);
                // When count equals the free bits, the shift by 8 truncates to 0, so the new
                // pending byte starts empty.
                bufferByte = (byte)(value << (8 - (count - freeBits)));
            }
            bitCount += count;
        }
        public BitWriter()
        {
            memStream = new MemoryStream();
            sizeStack = new Stack<SizeStackItem>();
        }
        public int LengthInBits
        {
            get
            {
                return bitCount;
            }
        }
        /// <summary>
        /// Pads the pending byte first, so reading Length moves the writer to a byte boundary.
        /// </summary>
        public int Length
        {
            get
            {
                Compensate();
                return LengthInBits / 8;
            }
        }
        /// <summary>
        /// Fills the rest of the pending byte with zero bits, writes it, and rounds bitCount up to
        /// a multiple of 8. Does nothing when already aligned.
        /// </summary>
        public void Compensate()
        {
            if (bufferByteFullBits > 0)
            {
                memStream.WriteByte(bufferByte);
                bitCount += 8 - bufferByteFullBits;
                bufferByte = 0;
            }
        }
        private void WriteOrAppendToFile(string fileName, bool append)
        {
            Compensate();
            FileStream fStream = new FileStream(fileName, append ? FileMode.Append : FileMode.Create);
            memStream.WriteTo(fStream);
            fStream.Close();
        }
        public void WriteToFile(string fileName)
        {
            WriteOrAppendToFile(fileName, false);
        }
        public void AppendToFile(string fileName)
        {
            WriteOrAppendToFile(fileName, true);
        }
        public void AppendToStream(Stream stream)
        {
            Compensate();
            memStream.WriteTo(stream);
        }
        /// <summary>
        /// Writes the low Count bits of Bits, most significant first, taking them byte by byte from
        /// the top with BitConverter's byte order. Example: Count 12 takes the low 4 bits of byte
        /// 1, then all 8 bits of byte 0. Returns 0 in every case.
        /// </summary>
        public int SetBits(Int64 Bits, int Count)
        {
            byte[] values = BitConverter.GetBytes(Bits);
            for (int i = 7; i >= 0; i--)
            {
                byte firstBits = (byte)(i * 8);
                if (Count > firstBits)
                {
                    AddBitsFromByte(values[i], (byte)(Count - firstBits));
                    Count = firstBits;
                }
            }
	        return 0;
        }
        public void AddBuffer(byte[] buffer, int offset, int count)
        {
            Compensate();
            memStream.Write(buffer, offset, count);
            bitCount += count * 8;
        }
        public void AddBuffer(byte[] buffer)
        {
            AddBuffer(buffer, 0, buffer.Length);
        }
        public void FillByByte(byte value, int count)
        {
            Compensate();
            for (int i = 0; i < count; i++)
                memStream.WriteByte(value);
            bitCount += count * 8;
        }
        public byte[] GetBuffer()
        {
            Compensate();
            return memStream.ToArray();
        }
        public int GetResultBuffer(out byte[] Buffer)
        {
            Buffer = GetBuffer();
            return 0;
        }
        [Obsolete]
        public void ReserveSize(byte length)
        {
            // The recorded position is where the pending byte will land. If bits are pending, that
            // byte becomes the first byte of the field, and one fewer zero byte is added.
            SizeStackItem sizeStackItem = new SizeStackItem();
            sizeStackItem.size = length;
            sizeStackItem.position = memStream.Position;
            sizeStack.Push(sizeStackItem);
            if (bufferByteFullBits > 0)
            {
                Compensate();
                length--;
            }
            for (byte i = 0; i < length; i++)
                memStream.WriteByte(0);
            bitCount += length * 8;
        }
        [Obsolete]
        public int WriteSize(int addition)
        {
            Compensate();
            long savePosition = memStream.Position;
            SizeStackItem sizeStackItem = sizeStack.Pop();
            // Counts the bytes written after the field, plus addition. Example: a 2-byte field at
            // position 10 with the stream now at 30 gives 18, stored as 0x00 0x12. If the value
            // does not fit in the field, it is returned without writing anything.
            int size = (int)(memStream.Position - (sizeStackItem.position + sizeStackItem.size) + addition);
            if (size > (1L << sizeStackItem.size * 8) - 1)
                return size;
            memStream.Position = sizeStackItem.position;
            byte[] writeBuffer = BitConverter.GetBytes(size);
            byte readByte;
            // Writes the int's bytes with the highest first, ORing each with the byte already
            // there so that bits sharing the field's first byte are kept. The field can be at most
            // 4 bytes wide.
            for (int i = sizeStackItem.size - 1; i >= 0; i--)
            {
                readByte = (byte)memStream.ReadByte();
                memStream.Seek(-1, SeekOrigin.Current);
                memStream.WriteByte((byte)(writeBuffer[i] | readByte));
            }
            memStream.Position = savePosition;
            return size;
        }
        [Obsolete]
        public int WriteSize()
        {
            return WriteSize(0);
        }



        /// <summary>
        /// Keyed placeholders can be filled in any order. Dictionary.Add throws if a key is
        /// reserved twice before it is written.
        /// </summary>
        private Dictionary<string, SizeStackItem> sizeDictionary = new Dictionary<string, SizeStackItem>();
        public void ReserveSize(string key, byte length)
        {
            SizeStackItem sizeStackItem = new SizeStackItem();
            sizeStackItem.size = length;
            sizeStackItem.position = memStream.Position;
            sizeDictionary.Add(key, sizeStackItem);
            if (bufferByteFullBits > 0)
            {
                Compensate();
                length--;
            }
            for (byte i = 0; i < length; i++)
                memStream.WriteByte(0);
            bitCount += length * 8;
        }
        public int WriteSize(string key, int addition)
        {
            Compensate();
            long savePosition = memStream.Position;
            // Throws KeyNotFoundException for a key that was never reserved. The entry is removed,
            // so the key can be reserved again.
            SizeStackItem sizeStackItem = sizeDictionary[key];
            sizeDictionary.Remove(key);
            int size = (int)(memStream.Position - (sizeStackItem.position + sizeStackItem.size) + addition);
            if (size > (1L << sizeStackItem.size * 8) - 1)
                return size;
            memStream.Position = sizeStackItem.position;
            byte[] writeBuffer = BitConverter.GetBytes(size);
            byte readByte;
            for (int i = sizeStackItem.size - 1; i >= 0; i--)
            {
                readByte = (byte)memStream.ReadByte();
                memStream.Seek(-1, SeekOrigin.Current);
                memStream.WriteByte((byte)(writeBuffer[i] | readByte));
            }
            memStream.Position = savePosition;
            return size;
        }
        public int WriteSize(string key)
        {
            return WriteSize(key, 0);
        }





        private Dictionary<string, SizeStackItem> addressDictionary = new Dictionary<string, SizeStackItem>();
        public void ReserveAddress(string key, byte length)
        {
            SizeStackItem sizeStackItem = new SizeStackItem();
            sizeStackItem.size = length;
            sizeStackItem.position = memStream.Position;
            addressDictionary.Add(key, sizeStackItem);
            if (bufferByteFullBits > 0)
            {
                Compensate();
                length--;
            }
            for (byte i = 0; i < length; i++)
                memStream.WriteByte(0);
            bitCount += length * 8;
        }
        public int WriteAddress(string key, int addition)
        {
            Compensate();
            long savePosition = memStream.Position;
            SizeStackItem sizeStackItem = addressDictionary[key];
            addressDictionary.Remove(key);
            // Stores the current absolute byte offset from the start of the buffer, plus addition,
            // rather than a length.
            int size = (int)(memStream.Position + addition);
            if (size > (1L << sizeStackItem.size * 8) - 1)
                return size;
            memStream.Position = sizeStackItem.position;
            byte[] writeBuffer = BitConverter.GetBytes(size);
            byte readByte;
            for (int i = sizeStackItem.size - 1; i >= 0; i--)
            {
                readByte = (byte)memStream.ReadByte();
                memStream.Seek(-1, SeekOrigin.Current);
                memStream.WriteByte((byte)(writeBuffer[i] | readByte));
            }
            memStream.Position = savePosition;
            return size;
        }
        public int WriteAddress(string key)
        {
            return WriteAddress(key, 0);
        }
        public void WriteASCIIString(string value)
        {
            Compensate();
            foreach (char ch in value)
            {
                // Keeps only the low 8 bits of each UTF-16 code unit.
                memStream.WriteByte((byte)ch);
                bitCount += 8;
            }
        }

        private long CalcCRC()
        {
            byte[] buff = memStream.ToArray();
            return CRC_32.compute_crc(buff, buff.Length - 1, 1);
        }
        /// <summary>
        /// Writes the low 32 bits of CalcCRC's result through SetBits.
        /// </summary>
        public void WriteCRC()
        {
            this.SetBits(CalcCRC(), 32);
        }
    }
}
