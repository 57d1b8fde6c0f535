/*
 * Reads a segment header as an 8-bit Type, then a 16-bit Length, most significant bit first,
 * consuming three bytes; Read builds and fills a new instance.
 */
using System;

namespace IesEditor
{
    public class SegmentDescriptor
    {
        private byte m_type;
        private UInt16 m_length;

        public void Demux(BitReader br)
        {
            Type = (byte)br.GetBits(8);
            Length = (ushort)br.GetBits(16);
        }

        public static SegmentDescriptor Read(BitReader br)
        {
            SegmentDescriptor obj = new SegmentDescriptor();
            obj.Demux(br);
            return obj;
        }
        
        public byte Type
        {
            get { return m_type; }
            set { m_type = value; }
        }
        public UInt16 Length
        {
            get { return m_length; }
            set { m_length = value; }
        }
    }
}
