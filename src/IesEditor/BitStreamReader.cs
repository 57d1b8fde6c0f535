/*
 * Reads values of up to 64 bits, most significant bit first, either from a file through a sliding
 * in-memory window or from a byte array, and defines the exceptions these readers raise.
 * BitStreamReader holds 0x10008 bytes of the file, and GetBits slides the window forward by
 * 0x10000 bytes once reading passes that mark. The last 8 bytes are carried over, so reads near
 * the edge still see data. Position, SkipBytes and ReadBytes first drop any partial byte, then
 * either stay inside the window or seek the file and reload. BitArrayReader adds Exp-Golomb
 * decoding and bit skipping.
 */
using System;
using System.IO;

namespace IesEditor
{
    /// <summary>
    /// Both methods return the first bit read as the most significant; NextBits leaves the read
    /// position unchanged.
    /// </summary>
    public abstract class BitReader
    {
        public abstract UInt64 NextBits(byte count);
        public abstract UInt64 GetBits(byte count);
    }

    public class BitStreamReader : BitReader
    {
        /// <summary>
        /// The window slides once bufferPos reaches this offset; the buffer's 8 spare bytes beyond
        /// it let a read of up to 64 bits cross the mark first.
        /// </summary>
        const int resetBufferPos = 0x10000;
        FileStream stream;

        byte[] buffer = new byte[0x10008];
        /// <summary>
        /// The absolute file position is this value plus bufferPos.
        /// </summary>
        long bufferInFileOffset = 0;
        int bufferPos = 0;
        private int maxBufferPos = 0x10008;
        /// <summary>
        /// Bit offset 0..7 inside buffer[bufferPos], counted from the most significant bit.
        /// </summary>
        byte bufferPosAdditional = 0;

        public BitStreamReader(FileStream stream)
        {
            this.stream = stream;
            int read = stream.Read(buffer, 0, 0x10008);
            maxBufferPos = read;
        }

        public long Position
        {
            get { return bufferInFileOffset + bufferPos; }
            set
            {
                // Any partial byte is dropped first, so the new position starts on a byte
                // boundary.
                if (bufferPosAdditional != 0)
                { bufferPosAdditional = 0; bufferPos++; if (bufferPos >= maxBufferPos) throw new UeofException(); if (bufferPos >= resetBufferPos) resetBuffer(); }

                

                // A target inside the current window only moves bufferPos; anything else seeks and
                // reloads a full buffer starting at the target.
                if (value >= bufferInFileOffset && value < bufferInFileOffset + resetBufferPos)
                    bufferPos = (int)(value - bufferInFileOffset);
                else
                {
                    stream.Position = value;
                    bufferInFileOffset = value;
                    int read = stream.Read(buffer, 0, 0x10008);
                    bufferPos = 0;
                    maxBufferPos = read;
                }
            }
        }
        public long Length { get { return stream.Length; } }
        public string FileName { get { return stream.Name; } }
        public bool Eof { get { return bufferPos >= maxBufferPos; } }
        public bool ByteAligned {get { return bufferPosAdditional==0; } }

        private UInt64 GetBufferBits(byte count)
        {
            if (bufferPos >= maxBufferPos ) throw new UeofException();
            UInt64 res = 0;
            // Handles bits that lie within the current byte, e.g. offset 3, count 4, byte
            // 10110110: a byte-wide shift left by 3 gives 10110000, then a shift right by 4 gives
            // 1011 = 11.
            if (count <= 8 - bufferPosAdditional)
            {
                res = (UInt64)((byte)(buffer[bufferPos] << bufferPosAdditional) >> (8 - count));
                bufferPosAdditional += count;
                if (bufferPosAdditional == 8)
                { bufferPos++; bufferPosAdditional = 0; }
            }
            else
            {
                // count becomes the bits still needed after the rest of this byte, and that rest
                // is shifted to sit just above them, e.g. offset 4, count 12: the low nibble ends
                // up multiplied by 256.
                count -= (byte)(8 - bufferPosAdditional);
                res = (byte)(buffer[bufferPos] << bufferPosAdditional);
                if (count >= bufferPosAdditional)
                    res <<= count - bufferPosAdditional;
                else
                    res >>= bufferPosAdditional - count;
                bufferPos++;

                while (count >= 8)
                {
                    if (bufferPos >= maxBufferPos) throw new UeofException();
                    count -= 8;
                    res |= (UInt64)buffer[bufferPos] << count;
                    bufferPos++;
                }

                if (count > 0 && bufferPos >= maxBufferPos) throw new UeofException();
                res |= (UInt64)buffer[bufferPos] >> (8 - count);
                // The final partial byte supplies its top count bits and leaves the bit offset at
                // count.
                bufferPosAdditional = count;
            }
            return res;
        }

        private void resetBuffer()
        {
            // stream.Position sits just past the last loaded byte, so subtracting 8 gives the file
            // offset of the carried-over tail now at buffer[0].
            bufferInFileOffset = stream.Position - 8;
            for (var i = 0; i < 8; i++)
                buffer[i] = buffer[resetBufferPos + i];
            int res = stream.Read(buffer, 8, resetBufferPos);
            // bufferPos keeps pointing at the same file byte, e.g. 0x10003 becomes 3.
            bufferPos -= resetBufferPos;
            maxBufferPos = res + 8;
        }

        public override ulong NextBits(byte count)
        {
            int oPos = bufferPos;
            byte oPosAdd = bufferPosAdditional;
            UInt64 res = GetBufferBits(count);
            bufferPos = oPos;
            bufferPosAdditional = oPosAdd;
            return res;
        }

        public override ulong GetBits(byte count)
        {
            UInt64 res = GetBufferBits(count);
            // Sliding after each read keeps bufferPos under 0x10000 between calls, so the next
            // read of up to 8 bytes fits the buffer.
            if (bufferPos >= resetBufferPos)
                resetBuffer();
            return res;
        }

        public void Close()
        {
            stream.Close();
        }

        public void SkipBytes(long Length)
        {
            if (bufferPosAdditional != 0)
            { bufferPosAdditional = 0; bufferPos++; if (bufferPos >= maxBufferPos) throw new UeofException(); if (bufferPos >= resetBufferPos) resetBuffer(); }

            // Length is in bytes; a skip beyond the window seeks the file to the absolute target
            // and reloads.
            if (bufferPos + Length < resetBufferPos)
                bufferPos += (int)Length;
            else
            {
                bufferInFileOffset += bufferPos + Length;
                stream.Position = bufferInFileOffset;
                maxBufferPos = stream.Read(buffer, 0, 0x10008);
                bufferPos = 0;
                bufferPosAdditional = 0;
            }
        }

        public void ReadBytes(byte[] array, int offset, int count)
        {
            if (bufferPosAdditional != 0)
            { bufferPosAdditional = 0; bufferPos++; if (bufferPos >= maxBufferPos) throw new UeofException(); if (bufferPos >= resetBufferPos) resetBuffer(); }

            // Reads that would cross the window go straight to the file from the current absolute
            // position, then the buffer is refilled from just after them.
            if (bufferPos + count < resetBufferPos)
            {
                Array.Copy(buffer, bufferPos, array, offset, count);
                bufferPos += count;
            }
            else
            {
                stream.Position = bufferInFileOffset + bufferPos;
                if (stream.Read(array, offset, count) < count) throw new UeofException();
                bufferInFileOffset = stream.Position;
                maxBufferPos = stream.Read(buffer, 0, 0x10008);
                bufferPos = 0;
                bufferPosAdditional = 0;
            }
        }
    }

    public class BitArrayReader : BitReader
    {
        public byte[] buffer;
        private int bufferPos = 0;
        private byte bufferPosAdditional = 0;

        public BitArrayReader(byte[] buffer)
        {
            this.buffer = buffer;
        }

        private UInt64 GetBufferBits(byte count)
        {
            // Bounds are checked in bits before reading, e.g. a 2-byte array has 16 bits, so 8
            // bits from byte 1 at offset 4 needs 20 and throws.
            if ((bufferPos << 3) + bufferPosAdditional + count > (buffer.Length <<3) ) throw new UeofException();
            UInt64 res = 0;
            if (count <= 8 - bufferPosAdditional)
            {
                res = (UInt64)((byte)(buffer[bufferPos] << bufferPosAdditional) >> (8 - count));
                bufferPosAdditional += count;
                if (bufferPosAdditional == 8)
                { bufferPos++; bufferPosAdditional = 0; }
            }
            else
            {
                count -= (byte)(8 - bufferPosAdditional);
                res = (byte)(buffer[bufferPos] << bufferPosAdditional);
                if (count >= bufferPosAdditional)
                    res <<= count - bufferPosAdditional;
                else
                    res >>= bufferPosAdditional - count;
                bufferPos++;

                while (count >= 8)
                {
                    if (bufferPos >= buffer.Length) throw new UeofException();
                    count -= 8;
                    res |= (UInt64)buffer[bufferPos] << count;
                    bufferPos++;
                }

                if (count > 0) res |= (UInt64)buffer[bufferPos] >> (8 - count);
                bufferPosAdditional = count;
            }
            return res;
        }

        public override ulong NextBits(byte count)
        {
            int oPos = bufferPos;
            byte oPosAdd = bufferPosAdditional;
            UInt64 res = GetBufferBits(count);
            bufferPos = oPos;
            bufferPosAdditional = oPosAdd;
            return res;
        }

        public override ulong GetBits(byte count)
        {
            return GetBufferBits(count);
        }
        public bool Eof { get { return bufferPos >= buffer.Length; } }

        /// <summary>
        /// Counts zero bits up to the first 1, then adds 2^zeros - 1 to that many following bits,
        /// e.g. 00101 gives zeros 2, suffix 01, result 3 + 1 = 4.
        /// </summary>
        public UInt64 GetUe()
        {
            int zeros = 0;
            while (GetBits(1) != 1)
                zeros++;
            if (zeros == 0) return 0;
            return (UInt64)(1 << zeros) - 1 + GetBits((byte)zeros);
        }

        public Int64 GetSe()
        {
            UInt64 Ue = GetUe();
            // Odd codes become positive and even codes negative: Ue 1, 2, 3, 4 give 1, -1, 2, -2,
            // since + binds before >>.
            return ((Ue & 1) == 0 ? -1 : 1) * ((Int64)Ue + 1>>1);
        }

        public bool MoreRbspData
        {
            get 
            {
                // Peeks the rest of the current byte and shifts it back to the top; the result is
                // false only for a single 1 followed by zeros, e.g. offset 3 with bits 10000 gives
                // 0x80. Later bytes are not examined.
                byte length = (byte)(8 - bufferPosAdditional);
                return !( (NextBits(length)<<bufferPosAdditional) == 0x80);
            }
        }

        public void SkipBits(int bitsCount)
        {
            int Length = bitsCount / 8;
            int rem = bufferPosAdditional + bitsCount % 8;
            // Carries into the next byte when the new offset overflows, e.g. offset 6 plus 5 bits
            // moves one byte on to offset 3.
            if (rem >= 8)
            {
                Length++;
                rem -= 8;
            }
            if (bufferPos + Length + (rem==0?0:1) > buffer.Length) throw new UeofException();
            bufferPos += Length;
            bufferPosAdditional =(byte)rem;
        }

    }

    class UeofException : Exception
    {
        public UeofException(string message) : base(message) { }
        public UeofException() : base("Unexpected end of file.") { }
    }
    class FerrException : Exception
    {
        public FerrException(string message) : base(message) { }
        public FerrException(long position) : base(String.Format("File error in position {0}.", position)) { }
    }
}
