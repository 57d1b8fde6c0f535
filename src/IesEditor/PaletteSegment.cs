/*
 * A palette of a display set. Demux reads palette_id and version, then 5-byte entries (id, Y, Cr,
 * Cb, T) up to the segment length. guid is the serialized identity of the palette. Palettes sort
 * by PaletteID.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IesEditor
{
    public class PaletteSegment : IComparable
    {
        [XmlAttribute]
        public Guid guid = Guid.NewGuid();
        [XmlAttribute]
        public byte PaletteID;
        [XmlAttribute]
        public string Caption;
        public PaletteEntry[] Entries = new PaletteEntry[0];

        public PaletteSegment Demux(BitStreamReader br, SegmentDescriptor sd)
        {
            PaletteID = (byte)br.GetBits(8);
            br.GetBits(8); // palette_version_number
            List<PaletteEntry> entries = new List<PaletteEntry>();
            for (int read = 2; read + 5 <= sd.Length; read += 5)
            {
                PaletteEntry entry = new PaletteEntry();
                entry.id = (byte)br.GetBits(8);
                entry.Y = (byte)br.GetBits(8);
                entry.Cr = (byte)br.GetBits(8);
                entry.Cb = (byte)br.GetBits(8);
                entry.T = (byte)br.GetBits(8);
                entries.Add(entry);
            }
            Entries = entries.ToArray();
            return this;
        }

        public int CompareTo(object obj)
        {
            return PaletteID.CompareTo(((PaletteSegment)obj).PaletteID);
        }
    }
}
