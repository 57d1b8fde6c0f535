/*
 * An object (image) of a display set: a grid of palette entry ids, Pixelmap[row, column].
 * RLEToPixelmap decodes the object data that follows the object header: 24-bit object_data_length,
 * 16-bit width, 16-bit height, then the run-length code, each line ended by 0x00 0x00. In the XML
 * the sizes are attributes and the pixels the base64 Data element. Objects sort by ObjectID.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace IesEditor
{
    public class ObjectSegment : IComparable
    {
        [XmlAttribute]
        public Guid guid = Guid.NewGuid();
        [XmlAttribute]
        public UInt16 ObjectID;
        [XmlAttribute]
        public byte VersionNumber;
        [XmlAttribute]
        public string Caption;

        byte[,] m_Pixelmap = new byte[0, 0];
        [XmlIgnore]
        public byte[,] Pixelmap
        {
            get { return m_Pixelmap; }
            set { m_Pixelmap = value; }
        }

        /// <summary>
        /// The setters only exist for loading the XML: each makes an empty map of the new size.
        /// </summary>
        [XmlAttribute]
        public int Width
        {
            get { return m_Pixelmap.GetLength(1); }
            set { m_Pixelmap = new byte[Height, value]; }
        }
        [XmlAttribute]
        public int Height
        {
            get { return m_Pixelmap.GetLength(0); }
            set { m_Pixelmap = new byte[value, Width]; }
        }
        /// <summary>
        /// The pixels row by row; XmlSerializer sets it after the Width and Height attributes.
        /// </summary>
        [Browsable(false)]
        public byte[] Data
        {
            get
            {
                byte[] data = new byte[m_Pixelmap.Length];
                Buffer.BlockCopy(m_Pixelmap, 0, data, 0, data.Length);
                return data;
            }
            set { Buffer.BlockCopy(value, 0, m_Pixelmap, 0, value.Length); }
        }

        /// <summary>
        /// A non-zero byte is one pixel of that id. After 0x00 the next byte b ends the line when
        /// it is 0; otherwise its low 6 bits are the run length, with one more length byte below
        /// them when bit 6 is set, and the run is of id 0, or of the id in the byte that follows
        /// when bit 7 is set. Pixels beyond the width or height are dropped.
        /// </summary>
        public static byte[,] RLEToPixelmap(byte[] data)
        {
            int width = (data[3] << 8) | data[4];
            int height = (data[5] << 8) | data[6];
            byte[,] map = new byte[height, width];
            int pos = 7, x = 0, y = 0;
            while (pos < data.Length && y < height)
            {
                byte color = data[pos++];
                int length = 1;
                if (color == 0)
                {
                    byte b = data[pos++];
                    if (b == 0)
                    {
                        x = 0;
                        y++;
                        continue;
                    }
                    length = b & 0x3F;
                    if ((b & 0x40) != 0)
                        length = (length << 8) | data[pos++];
                    if ((b & 0x80) != 0)
                        color = data[pos++];
                }
                for (; length > 0; length--, x++)
                    if (x < width)
                        map[y, x] = color;
            }
            return map;
        }

        public int CompareTo(object obj)
        {
            return ObjectID.CompareTo(((ObjectSegment)obj).ObjectID);
        }
    }
}
