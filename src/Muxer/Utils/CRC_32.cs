/*
 * CRC-32 of MPEG-2 sections, used by BitWriter.WriteCRC.
 */
namespace Muxer.Utils
{
    /// <summary>
    /// CRC-32 of MPEG-2 sections: polynomial 0x04C11DB7, initial 0xFFFFFFFF, no reflection, no final xor.
    /// </summary>
    public static class CRC_32
    {
        public static long compute_crc(byte[] buff, int count, int start)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = start; i < start + count; i++)
            {
                crc ^= (uint)buff[i] << 24;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ 0x04C11DB7 : crc << 1;
            }
            return crc;
        }
    }
}
