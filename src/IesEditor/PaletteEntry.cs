/*
 * One palette colour as the stream stores it: entry id, Y, Cr, Cb in video range (Y 16..235,
 * Cr/Cb 16..240 around 128) and T, the alpha. ARGB converts with the BT.709 coefficients.
 * Entries compare by colour and alpha only, so sorting puts equal colours next to each other.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace IesEditor
{
    public class PaletteEntry : IComparable
    {
        [XmlAttribute] public byte id;
        [XmlAttribute] public byte Y;
        [XmlAttribute] public byte Cr;
        [XmlAttribute] public byte Cb;
        [XmlAttribute] public byte T;

        const double Kr = 0.2126, Kb = 0.0722, Kg = 1 - Kr - Kb;

        static byte ToByte(double value)
        {
            return (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
        }

        [XmlIgnore]
        public Color ARGB
        {
            get
            {
                double y = (Y - 16) * 255.0 / 219;
                double r = y + (Cr - 128) * 255.0 / 224 * 2 * (1 - Kr);
                double b = y + (Cb - 128) * 255.0 / 224 * 2 * (1 - Kb);
                double g = (y - Kr * r - Kb * b) / Kg;
                return Color.FromArgb(T, ToByte(r), ToByte(g), ToByte(b));
            }
            set
            {
                double y = Kr * value.R + Kg * value.G + Kb * value.B;
                Y = ToByte(16 + y * 219 / 255);
                Cr = ToByte(128 + (value.R - y) / (2 * (1 - Kr)) * 224 / 255);
                Cb = ToByte(128 + (value.B - y) / (2 * (1 - Kb)) * 224 / 255);
                T = value.A;
            }
        }

        public PaletteEntry Clone()
        {
            return (PaletteEntry)MemberwiseClone();
        }

        public int CompareTo(object obj)
        {
            PaletteEntry e = (PaletteEntry)obj;
            return ((uint)Y << 24 | (uint)Cr << 16 | (uint)Cb << 8 | T).CompareTo((uint)e.Y << 24 | (uint)e.Cr << 16 | (uint)e.Cb << 8 | e.T);
        }
    }
}
