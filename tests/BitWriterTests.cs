/*
 * Tests of Muxer.Utils.BitWriter: bit fields, size and address fields filled in later, and the
 * MPEG-2 CRC-32 that WriteCRC appends.
 */
using Muxer.Utils;
using Xunit;

namespace IesEditor.Tests
{
    /// <summary>
    /// Checks the bytes BitWriter leaves in GetBuffer after mixed calls. Bit fields are packed most
    /// significant bit first across byte boundaries: 3, 6 and 7 bits of 101, 111111 and 1111111
    /// give 0xBF 0xFF. A reserved size field is filled later with the count of bytes written after
    /// it: "AB" (2), the address byte (1) and two fill bytes (2) make 5. A reserved address
    /// receives the buffer length at WriteAddress, here 9. A size field reserved after a pending
    /// bit starts in that partly filled byte. WriteCRC appends four bytes that leave the leading
    /// 0x47 out of the sum.
    /// </summary>
    public class BitWriterTests
    {
        [Fact]
        public void WritesBitFieldsSizeAndAddress()
        {
            BitWriter writer = new BitWriter();
            writer.SetBits(5, 3);
            writer.SetBits(0x3F, 6);
            writer.SetBits(0x7F, 7);
            writer.ReserveSize("len", 2);
            writer.WriteASCIIString("AB");
            writer.ReserveAddress("addr", 1);
            writer.FillByByte(0xEE, 2);
            writer.WriteAddress("addr");
            Assert.Equal(5, writer.WriteSize("len"));

            Assert.Equal(new byte[] { 0xBF, 0xFF, 0x00, 0x05, 0x41, 0x42, 0x09, 0xEE, 0xEE }, writer.GetBuffer());
        }

        [Fact]
        public void SizeFieldSharesPendingByte()
        {
            BitWriter writer = new BitWriter();
            writer.SetBits(1, 1);
            writer.ReserveSize("len", 2);
            writer.AddBuffer(new byte[] { 1, 2, 3 });
            writer.WriteSize("len");

            Assert.Equal(new byte[] { 0x80, 0x03, 1, 2, 3 }, writer.GetBuffer());
        }

        [Fact]
        public void WriteCRCSkipsFirstByte()
        {
            BitWriter writer = new BitWriter();
            writer.FillByByte(0x47, 1);
            writer.WriteASCIIString("123456789");
            writer.WriteCRC();

            byte[] buffer = writer.GetBuffer();
            Assert.Equal(14, buffer.Length);
            Assert.Equal(new byte[] { 0x03, 0x76, 0xE6, 0xE7 }, new[] { buffer[10], buffer[11], buffer[12], buffer[13] });
        }
    }
}
