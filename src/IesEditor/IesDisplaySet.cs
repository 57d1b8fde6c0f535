/*
 * Parses one display set from a bit stream into an interactive composition, a palette array and an
 * object (image) array, then edits those two arrays in place. Demux dispatches on each segment
 * descriptor's type. Fragmented interactive and object data are gathered across segments and
 * decoded when the last fragment arrives, and the arrays are replaced at the end segment or at end
 * of stream. The add and insert methods pick free IDs and may renumber existing IDs, reporting
 * each old-to-new change to the caller. CorrectObjectsOrder regroups objects by how the first menu
 * page uses them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IesEditor
{
    /// <summary>
    /// Holds the parsed display set. All editing methods replace m_Palettes or m_Objects with new
    /// arrays rather than growing them, so callers must re-read Palettes or Objects after any
    /// change instead of keeping an old array reference.
    /// </summary>
    [TypeConverter(typeof(Muxer.ObjectEditorAttributes.PropertySorter))]
    public class IesDisplaySet : Muxer.ObjectEditorAttributes.FilterablePropertyBase
    {
        #region Demux
        /// <summary>
        /// Reads segments until the end segment (type 0x80) or end of stream and returns this same
        /// instance. Palettes and Objects are replaced, not appended, and each gets a 1-based
        /// caption from its parse order. Interactive data is only set once a fragment marked last
        /// is seen. Segment types not handled here are skipped by their declared length.
        /// </summary>
        public IesDisplaySet Demux(BitStreamReader br)
        {
            // Interactive reassembly buffer and its fill count persist across loop iterations,
            // because one composition can span several segments.
            byte[] buf = null;
            int dataReaded = 0;

            // Objects are gathered the same way as interactive data, but into a growing byte
            // array. Palettes arrive whole.
            List<PaletteSegment> tmpPalettes = new List<PaletteSegment>();
            byte[] tmpObject = null;
            int tmpObjDataRead = 0;
            List<ObjectSegment> tmpObjects = new List<ObjectSegment>();


            while (!br.Eof)
            {
                SegmentDescriptor sd = SegmentDescriptor.Read(br);

                switch (sd.Type)
                {
                    case 0x18: 
                        #region Interactive segment

                        InteractiveHeader iheader = new InteractiveHeader().Demux(br);
                        // The payload is the segment length minus the sub-header. For example, a
                        // length of 100 with a 10-byte header leaves 90 bytes of composition data.
                        int interLength = sd.Length - iheader.Size;
                        if (interLength < 0)
                            throw new FormatException("Invalid interactive segment length.");

                        if (iheader.SequenceDescriptor.FirstFlag)
                        {
                            // The first fragment carries a 24-bit total size, and the buffer is
                            // allocated three bytes larger than that value. Later fragments must
                            // fit in what remains of it.
                            uint bssize = (uint)br.NextBits(24);
                            buf = new byte[bssize + 3];
                            if (interLength > buf.Length)
                                throw new FormatException("Interactive segment data exceeds the declared size.");
                            br.ReadBytes(buf, 0, interLength);
                            dataReaded = interLength;
                        }
                        else
                        {
                            if (buf == null)
                                throw new FormatException("Interactive segment continuation without a first segment.");
                            // Rejects continuation data that would overrun the buffer sized by the
                            // first fragment, for example 40 bytes arriving when only 30 remain.
                            if (interLength > buf.Length - dataReaded)
                                throw new FormatException("Interactive segment data exceeds the declared size.");
                            br.ReadBytes(buf, dataReaded, interLength);
                            dataReaded += interLength;
                        }

                        // The buffer is decoded only after the last fragment, so a set whose last
                        // fragment never arrives leaves Interactive unchanged.
                        if (iheader.SequenceDescriptor.LastFlag)
                        {
                            Interactive.InterData = new InteractiveComposition().Demux(new BitArrayReader(buf));
                            Interactive.Composition = iheader.CompositionDescriptor;
                            Interactive.Video = iheader.VideoDescriptor;
                        }

                        #endregion
                        break;

                    // A palette segment is parsed whole, and its caption number is its 1-based
                    // position among the palettes read so far.
                    case 0x14: 
                        #region Palette segment

                        PaletteSegment palette = new PaletteSegment().Demux(br, sd);
                        palette.Caption = "Palette#" + (tmpPalettes.Count + 1);
                        tmpPalettes.Add(palette);

                        #endregion
                        break;

                    case 0x15: 
                        #region Object segment
                        
                        ObjectHeader oheader = new ObjectHeader().Demux(br);
                        int objLength = sd.Length - oheader.Size;
                        if (objLength < 0)
                            throw new FormatException("Invalid object segment length.");
                        // The first fragment allocates exactly its own payload. Each continuation
                        // enlarges the array by its payload and appends it, so after fragments of
                        // 100 and 50 bytes the array holds 150.
                        if (oheader.SequenceDescriptor.FirstFlag)
                        {
                            tmpObject = new byte[objLength];
                            br.ReadBytes(tmpObject, 0, objLength);
                            tmpObjDataRead = objLength;
                        }
                        else
                        {
                            if (tmpObject == null)
                                throw new FormatException("Object segment continuation without a first segment.");
                            Array.Resize<byte>(ref tmpObject, tmpObjDataRead + objLength);
                            br.ReadBytes(tmpObject, tmpObjDataRead, objLength);
                            tmpObjDataRead += objLength;
                        }
                        // Only a completed object is decoded from run-length data and kept. Its
                        // caption counts completed objects, so the third finished object becomes
                        // Object#3.
                        if (oheader.SequenceDescriptor.LastFlag)
                        {
                            ObjectSegment obj = new ObjectSegment();
                            obj.Caption = "Object#" + (tmpObjects.Count + 1);
                            obj.ObjectID = oheader.ObjectID;
                            obj.VersionNumber = oheader.VersionNumber;
                            obj.Pixelmap = ObjectSegment.RLEToPixelmap(tmpObject);
                            tmpObjects.Add(obj);
                        }
                        #endregion
                        break;

                    case 0x80: 
                        #region End Of Display Set segment
                        // Both temporary lists replace the current arrays even when empty, so
                        // earlier contents are discarded.
                        Palettes = tmpPalettes.ToArray();
                        Objects = tmpObjects.ToArray();
                        return this;
                        #endregion

                    default: br.SkipBytes(sd.Length); break;
                }
            }

            // Same replacement when the stream ends without an end segment, so a truncated set
            // still yields what was complete.
            Palettes = tmpPalettes.ToArray();
            Objects = tmpObjects.ToArray();
            return this;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Starts as an empty segment and the arrays start empty, so Length checks and lookups work
        /// before Demux runs.
        /// </summary>
        private InteractiveSegment m_Interactive = new InteractiveSegment();

        private PaletteSegment[] m_Palettes = new PaletteSegment[0];

        private ObjectSegment[] m_Objects = new ObjectSegment[0];

        [Muxer.ObjectEditorAttributes.PropertyOrder(10)]
        [Browsable(false)]
        public InteractiveSegment Interactive
        {
            get { return m_Interactive; }
            set { m_Interactive = value; }
        }

        [Muxer.ObjectEditorAttributes.PropertyOrder(20)]
        [Browsable(false)]
        public PaletteSegment[] Palettes { get { return m_Palettes; } set { m_Palettes = value; } }

        /// <summary>
        /// Uses the default comparison of PaletteSegment, so the resulting order depends on how
        /// that type compares. IDs are not changed.
        /// </summary>
        public void SortPalettes()
        {
            Array.Sort<PaletteSegment>(m_Palettes);
        }

        
        [Browsable(false)]
        [Muxer.ObjectEditorAttributes.PropertyOrder(30)]
        public ObjectSegment[] Objects { get { return m_Objects; } set { m_Objects = value; } }

        /// <summary>
        /// Appends the given objects after the existing ones in their given order, without checking
        /// for duplicate IDs. A null argument throws when its Length is read.
        /// </summary>
        public void AddObjectSegments(ObjectSegment[] value)
        {
            int index = m_Objects.Length;
            Array.Resize<ObjectSegment>(ref m_Objects, m_Objects.Length + value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                m_Objects[index + i] = value[i];
            }
        }

        /// <summary>
        /// Reorders the array with the default comparison of ObjectSegment. CorrectObjectsOrder
        /// applies a different, menu-based order.
        /// </summary>
        public void SortObjects()
        {
            Array.Sort<ObjectSegment>(m_Objects);
        }

        #endregion

        #region General functions


        /// <summary>
        /// Linear search that returns the first palette with the ID, or null when none matches.
        /// </summary>
        internal PaletteSegment GetPaletteByID(byte ID)
        {
            foreach (var item in m_Palettes)
            {
                if (item.PaletteID == ID)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Same first-match linear search for objects, returning null when the ID is absent.
        /// </summary>
        internal ObjectSegment GetObjectByID(UInt16 ID)
        {
            foreach(var item in m_Objects)
            {
                if (item.ObjectID == ID)
                    return item;
            }
            return null;
        }

        #region Object & Palettes creating

        /// <summary>
        /// Appends a blank object and returns it. The new ID is one past the highest existing ID,
        /// for example IDs {0,1,5} give 6, and an empty array gives 0.
        /// </summary>
        public ObjectSegment AddNewObject()
        {
            // Bith new ID first

            int id = -1;
            for (int i = 0; i < Objects.Length; i++)
            {
                if (Objects[i].ObjectID > id)
                    id = Objects[i].ObjectID;
            }
            
            id++;

            // If the new ID is out of range, then find first free

            if (id > 65535)
            {
                for (int i = 0; i <= 65535; i++)
                {
                    bool used = false;
                    for (int j = 0; j < Objects.Length; j++)
                    {
                        if (Objects[j].ObjectID == i)
                        {
                            used = true;
                            break;
                        }
                    }
                    if (!used)
                    {
                        id = i;
                        break;
                    }
                }
            }

            // Reached only when all 65536 IDs are in use.
            if (id > 65535)
            {
                throw new Exception("The object can not be added, becouse it is not found free ID from 0 to 65535.");
            }

            // The caption number starts at the ID and is passed by reference to TestNextId against
            // every existing object caption with the same prefix, which may change it.
            int caption = id;
            for (int i = 0; i < Objects.Length; i++)
            {
                TestNextId(Objects[i].Caption, "Object#", ref caption);
            }

            ObjectSegment value = new ObjectSegment();
            value.Caption = "Object#" + caption;
            value.ObjectID = (ushort)id;
            Array.Resize<ObjectSegment>(ref m_Objects, m_Objects.Length + 1);
            m_Objects[m_Objects.Length - 1] = value;
            return value;
        }

        /// <summary>
        /// Appends a palette with the highest ID plus one, or the lowest free ID if that would pass
        /// 255. Its 236 entries are filled with defaults: entries 0 to 15 are black (Y 16, neutral
        /// Cr and Cb of 128) with transparency rising in steps of 16 from 0 to 240, and entries 16
        /// to 235 are opaque greys whose Y equals the entry index.
        /// </summary>
        public PaletteSegment AddNewPalette()
        {
            // Bith new ID first
            
            int id = -1;

            for (int i = 0; i < Palettes.Length; i++)
            {
                if (Palettes[i].PaletteID > id)
                    id = Palettes[i].PaletteID;
            }
            
            id++;

            // If the new ID is out of range, then find first free

            if (id > 255) 
            {
                for (int i = 0; i < 256; i++)
                {
                    bool used = false;
                    for (int j = 0; j < Palettes.Length; j++)
                    {
                        if (Palettes[j].PaletteID == i)
                        {
                            used = true;
                            break;
                        }
                    }
                    if (!used)
                    {
                        id = i;
                        break;
                    }
                }
            }

            if (id > 255)
            {
                throw new Exception("The palette can not be added, becouse it is not found free ID from 0 to 255.");
            }

            int caption = id;
            for (int i = 0; i < Palettes.Length; i++)
            {
                TestNextId(Palettes[i].Caption, "Palette#", ref caption);
            }

            PaletteSegment value = new PaletteSegment();
            value.Caption = "Palette#" + caption;
            value.PaletteID = (byte)id;
            // Entry i is stored at index i, so the entry id and the array position match, from 0
            // through 235.
            value.Entries = new PaletteEntry[236];
            for (byte i = 0; i <= 15; i++)
            {
                value.Entries[i] = new PaletteEntry();
                value.Entries[i].id = i;
                value.Entries[i].Cr = 128;
                value.Entries[i].Cb = 128;
                value.Entries[i].Y = 16;
                // Transparency values run 0, 16, 32 up to 240 for i = 15, which still fits a byte.
                value.Entries[i].T = (byte)(16 * i);
            }
            for (byte i = 16; i <= 235; i++)
            {

                value.Entries[i] = new PaletteEntry();
                value.Entries[i].id = i;
                value.Entries[i].Cr = 128;
                value.Entries[i].Cb = 128;
                value.Entries[i].Y = i;
                value.Entries[i].T = 0xff;
            }
            Array.Resize<PaletteSegment>(ref m_Palettes, m_Palettes.Length + 1);
            m_Palettes[m_Palettes.Length - 1] = value;
            return value;
        }

        /// <summary>
        /// Places an existing palette at an array position, from 0 to Length inclusive, so Length
        /// appends it. Later entries move one place right, and IDs are left as they are.
        /// </summary>
        public void InsertPalette(PaletteSegment palette, int index)
        {
            if (index < 0 || index > m_Palettes.Length)
                throw new ArgumentOutOfRangeException();

            Array.Resize<PaletteSegment>(ref m_Palettes, m_Palettes.Length + 1);
            for (int i = m_Palettes.Length - 1; i > index; i--)
            {
                m_Palettes[i] = m_Palettes[i - 1];
            }
            m_Palettes[index] = palette;
        }

        /// <summary>
        /// Creates a palette taking the array position of the palette whose ID is id, and returns
        /// it. When id is absent it just appends through AddNewPalette and changedIds stays empty.
        /// When id-1 is free, the new palette takes id-1 and nothing is renumbered. Otherwise the
        /// new palette takes id and the run of IDs from id up to the next free ID moves up by one,
        /// with each old-to-new pair recorded in changedIds.
        /// </summary>
        public PaletteSegment InsertPalette(byte id, out SortedDictionary<byte, byte> changedIds)
        {
            changedIds = new SortedDictionary<byte, byte>();

            byte newPalID = id; // First, the new palette ID is set to the needed ID

            int newPalIndex = -1;
            for (int i = 0; i < Palettes.Length; i++) // Find the palette with needed ID
            {
                if (Palettes[i].PaletteID == id)
                {
                    newPalIndex = i;
                    break;
                }
            }

            // If the needed ID is not found, then only add the new palette
            if (newPalIndex == -1)
                return AddNewPalette();

            bool firstTest = true; // Perform the simple test only when the new needed ID is greater than 0
            // For example, with IDs {3} and id 3, ID 2 is free, so no renumbering is needed. With
            // IDs {2,3}, ID 2 is used and renumbering follows.
            if (newPalID > 0) // The firast test, if exist the palette with previous ID (needed - 1)
            {
                for (int i = 0; i < Palettes.Length; i++)
                {
                    if (Palettes[i].PaletteID == id - 1)
                    {
                        firstTest = false;
                        break;
                    }
                }
            }
            else
                firstTest = false;

            int freeIndex = -1;

            if (!firstTest) // If the result of the first test is that need to replace the IDs
            {
                // Then first find the first free ID after the needed

                bool[] IDs = new bool[256];
                for (int i = 0; i < Palettes.Length; i++)
                {
                    IDs[Palettes[i].PaletteID] = true;
                }
                for (int i = newPalID; i < 256; i++)
                {
                    if (!IDs[i])
                    {
                        freeIndex = i;
                        break;
                    }
                }

                if (freeIndex == -1)
                {
                    throw new Exception(string.Format("The palette can not be added, becouse it is not found free ID from {0} to 255.", newPalID));
                }

                // Now shift the IDs of the palletes in the freed space

                for (int i = 0; i < Palettes.Length; i++)
                {
                    if (Palettes[i].PaletteID >= newPalID && Palettes[i].PaletteID < freeIndex)
                    {
                        changedIds.Add(Palettes[i].PaletteID, (byte)(Palettes[i].PaletteID + 1));
                        Palettes[i].PaletteID++;
                    }
                }
            }

            // Uses the free ID just below the one requested, for example 2 when 3 was requested
            // and 2 was unused.
            if (firstTest) // Because the ID has been released, decrement the needed ID
                newPalID--;

            int caption = newPalID; // Create the new caption, as same as the ID
            for (int i = 0; i < Palettes.Length; i++)
            {
                TestNextId(Palettes[i].Caption, "Palette#", ref caption);
            }

            // Palettes reads m_Palettes, so after the resize the loop below shifts within the
            // enlarged array and the last slot receives the old last element.
            Array.Resize<PaletteSegment>(ref m_Palettes, m_Palettes.Length + 1); // Resize the array

            for (int i = Palettes.Length - 1; i > newPalIndex; i--) // Shift the palettes
            {
                Palettes[i] = Palettes[i - 1];
            }

            // Create new palette and insert it to the found free space

            PaletteSegment value = new PaletteSegment();
            value.Caption = "Palette#" + caption;
            value.PaletteID = newPalID;
            value.Entries = new PaletteEntry[236];
            for (byte i = 0; i <= 15; i++)
            {
                value.Entries[i] = new PaletteEntry();
                value.Entries[i].id = i;
                value.Entries[i].Cr = 128;
                value.Entries[i].Cb = 128;
                value.Entries[i].Y = 16;
                value.Entries[i].T = (byte)(16 * i);
            }
            for (byte i = 16; i <= 235; i++)
            {
                value.Entries[i] = new PaletteEntry();
                value.Entries[i].id = i;
                value.Entries[i].Cr = 128;
                value.Entries[i].Cb = 128;
                value.Entries[i].Y = i;
                value.Entries[i].T = 0xff;
            }
            // The new palette goes where the palette with the requested ID was found, and that
            // palette and all after it move one position right.
            m_Palettes[newPalIndex] = value;
            return value;
        }

        /// <summary>
        /// Object counterpart of the positional palette insert. Index may be 0 to Length, and IDs
        /// are not touched.
        /// </summary>
        public void InsertObject(ObjectSegment objectSegment, int index)
        {
            if (index < 0 || index > m_Objects.Length)
                throw new ArgumentOutOfRangeException();

            Array.Resize<ObjectSegment>(ref m_Objects, m_Objects.Length + 1);
            for (int i = m_Objects.Length - 1; i > index; i--)
            {
                m_Objects[i] = m_Objects[i - 1];
            }
            m_Objects[index] = objectSegment;
        }

        /// <summary>
        /// Same procedure as the ID-based palette insert over the 0 to 65535 object ID range. The
        /// new object is blank apart from its caption and ID, and changedIds maps every renumbered
        /// old ID to its new one.
        /// </summary>
        public ObjectSegment InsertObject(ushort id, out SortedDictionary<ushort, ushort> changedIds)
        {
            changedIds = new SortedDictionary<ushort, ushort>();

            ushort newId = id; // First, the new object ID is set to the needed ID

            int newObjIndex = -1;
            for (int i = 0; i < Objects.Length; i++) // Find the object with needed ID
            {
                if (Objects[i].ObjectID == id)
                {
                    newObjIndex = i;
                    break;
                }
            }
            // If the needed ID is not found, then only add the new object
            if (newObjIndex == -1)
                return AddNewObject();


            bool firstTest = true; // Perform the simple test only when the new needed ID is greater than 0
            if (newId > 0) // The firast test, if exist the object with previous ID (needed - 1)
            {
                for (int i = 0; i < Objects.Length; i++)
                {
                    if (Objects[i].ObjectID == id - 1)
                    {
                        firstTest = false;
                        break;
                    }
                }
            }
            else
                firstTest = false;

            int freeIndex = -1;

            if (!firstTest) // If the result of the first test is that need to replace the IDs
            {
                // Then first find the first free ID after the needed

                bool[] IDs = new bool[65536];
                for (int i = 0; i < Objects.Length; i++)
                {
                    IDs[Objects[i].ObjectID] = true;
                }
                for (int i = newId; i <= 65535; i++)
                {
                    if (!IDs[i])
                    {
                        freeIndex = i;
                        break;
                    }
                }

                if (freeIndex == -1)
                {
                    throw new Exception(string.Format("The object can not be added, becouse it is not found free ID from {0} to 65535.", newId));
                }

                // Now shift the IDs of the objects in the freed space

                for (int i = 0; i < Objects.Length; i++)
                {
                    // IDs from newId up to, but not including, the first free ID move up by one.
                    // For example, IDs {5,6,8} with newId 5 become {6,7,8}, and the new object
                    // takes 5.
                    if (Objects[i].ObjectID >= newId && Objects[i].ObjectID < freeIndex)
                    {
                        changedIds.Add(Objects[i].ObjectID, (ushort)(Objects[i].ObjectID + 1));
                        Objects[i].ObjectID++;
                    }
                }
            }

            if (firstTest) // Because the ID has been released, decrement the needed ID
                newId--;

            int caption = newId; // Create the new caption, as same as the ID
            for (int i = 0; i < Objects.Length; i++)
            {
                TestNextId(Objects[i].Caption, "Object#", ref caption);
            }

            // The array grows by one, and elements from newObjIndex onward shift right to open the
            // slot for the new object.
            Array.Resize<ObjectSegment>(ref m_Objects, m_Objects.Length + 1); // Resize the array

            for (int i = Objects.Length - 1; i > newObjIndex; i--) // Shift the objects
            {
                Objects[i] = Objects[i - 1];
            }

            // Create new image object and insert it to the found free space

            ObjectSegment value = new ObjectSegment();
            value.Caption = "Object#" + caption;
            value.ObjectID = newId;
            m_Objects[newObjIndex] = value;
            return value;
        }

        #endregion

        #region Deleting functions

        /// <summary>
        /// Removes one object by position, closing the gap while keeping the order of the rest.
        /// Positions outside the array throw.
        /// </summary>
        public void DeleteObject(int index)
        {
            if (index < 0 || index >= m_Objects.Length)
                throw new ArgumentOutOfRangeException();

            for (int i = index; i < m_Objects.Length - 1; i++)
            {
                m_Objects[i] = m_Objects[i + 1];
            }
            Array.Resize<ObjectSegment>(ref m_Objects, m_Objects.Length - 1);
        }

        /// <summary>
        /// Deletes several positions at once by nulling them first and then compacting, so indexes
        /// refer to the original positions regardless of their order. Out-of-range and repeated
        /// indexes are ignored. When no valid index is given, the array is left as is.
        /// </summary>
        public void DeleteObjects(int[] indexes)
        {
            bool changed = false;
            for (int i = 0; i < indexes.Length; i++)
            {
                if (indexes[i] >= 0 && indexes[i] < m_Objects.Length)
                {
                    changed = true;
                    m_Objects[indexes[i]] = null;
                }
            }

            if (!changed)
                return;

            // Compaction keeps the original order, and any null already in the array is also
            // dropped here.
            List<ObjectSegment> segments = new List<ObjectSegment>();
            foreach (ObjectSegment item in m_Objects)
            {
                if (item != null)
                    segments.Add(item);
            }
            m_Objects = segments.ToArray();
        }

        /// <summary>
        /// Palette counterpart of DeleteObjects, using the same null-then-compact pass and ignoring
        /// invalid indexes.
        /// </summary>
        public void DeletePalettes(int[] indexes)
        {
            bool changed = false;
            for (int i = 0; i < indexes.Length; i++)
            {
                if (indexes[i] >= 0 && indexes[i] < m_Palettes.Length)
                {
                    changed = true;
                    m_Palettes[indexes[i]] = null;
                }
            }
            
            if (!changed)
                return;

            List<PaletteSegment> segments = new List<PaletteSegment>();
            foreach (PaletteSegment item in m_Palettes)
            {
                if (item != null)
                    segments.Add(item);
            }
            m_Palettes = segments.ToArray();
        }

        /// <summary>
        /// Removes one palette by position, shifting later palettes left. Positions outside the
        /// array throw.
        /// </summary>
        public void DeletePalette(int index)
        {
            if (index < 0 || index >= m_Palettes.Length)
                throw new ArgumentOutOfRangeException();

            for (int i = index; i < m_Palettes.Length - 1; i++)
            {
                m_Palettes[i] = m_Palettes[i + 1];
            }
            Array.Resize<PaletteSegment>(ref m_Palettes, m_Palettes.Length - 1);
        }

        #endregion

        #region Correct Objects Order
        
        /// <summary>
        /// Builds five ID groups from the first page, in this order: objects used by in-effects,
        /// normal button states, selected button states, activated button states, then out-effects.
        /// Each group leaves out IDs already in an earlier group and holds no repeats, and each is
        /// sorted ascending. 0xffff is treated as no object. When there is no first page, all five
        /// entries stay null.
        /// </summary>
        ushort[][] GetCorrectObjectsOrder()
        {
            ushort[][] ids = new ushort[5][];
            List<ushort> list = new List<ushort>();

            if (Interactive != null && Interactive.InterData != null && Interactive.InterData.Pages != null && Interactive.InterData.Pages.Length > 0 && Interactive.InterData.Pages[0] != null)
            {
                Page firstPage = Interactive.InterData.Pages[0];
                // main objects
                if (firstPage.InEffects != null && firstPage.InEffects.Effects != null)
                {
                    foreach (var item in firstPage.InEffects.Effects)
                    {
                        foreach (CompositionObject cobj in item.Objects)
                        {
                            if (cobj.ObjectIdRef != 0xffff && list.IndexOf(cobj.ObjectIdRef) == -1)
                                list.Add(cobj.ObjectIdRef);
                        }
                    }
                }
                ids[0] = list.ToArray();
                Array.Sort<ushort>(ids[0]);

                // normal_case
                list.Clear();

                if (firstPage.BOGs != null)
                {
                    foreach (BOG item in firstPage.BOGs)
                    {
                        foreach (Button butt in item.Buttons)
                        {
                            // A button's start and end references describe a range. They are
                            // swapped when reversed, so start 7 and end 4 yield IDs 4, 5, 6 and 7.
                            if (butt.Normal_start_object_id_ref != 0xffff || butt.Normal_end_object_id_ref != 0xffff)
                            {
                                ushort startID = butt.Normal_start_object_id_ref;
                                ushort endID = butt.Normal_end_object_id_ref;

                                // A range is used when either end is not 0xffff, so a single
                                // 0xffff end becomes the upper bound of a range ending at 65535.
                                if (startID > endID)
                                {
                                    startID = endID;
                                    endID = butt.Normal_start_object_id_ref;
                                }

                                // The loop counter is an int, so an end of 65535 still lets the
                                // loop finish.
                                for (int i = startID; i <= endID; i++)
                                {
                                    if (Array.IndexOf(ids[0], (ushort)i) < 0 && list.IndexOf((ushort)i) == -1)
                                        list.Add((ushort)i);
                                }
                            }
                        }
                    }
                }
                ids[1] = list.ToArray();
                Array.Sort<ushort>(ids[1]);

                // selected_state
                list.Clear();

                if (firstPage.BOGs != null)
                {
                    foreach (BOG item in firstPage.BOGs)
                    {
                        foreach (Button butt in item.Buttons)
                        {
                            if (butt.Selected_start_object_id_ref != 0xffff || butt.Selected_end_object_id_ref != 0xffff)
                            {
                                ushort startID = butt.Selected_start_object_id_ref;
                                ushort endID = butt.Selected_end_object_id_ref;

                                if (startID > endID)
                                {
                                    startID = endID;
                                    endID = butt.Selected_start_object_id_ref;
                                }

                                for (int i = startID; i <= endID; i++)
                                {
                                    if (Array.IndexOf(ids[0], (ushort)i) < 0 && Array.IndexOf(ids[1], (ushort)i) < 0 && list.IndexOf((ushort)i) == -1)
                                        list.Add((ushort)i);
                                }
                            }
                        }
                    }
                }
                ids[2] = list.ToArray();
                Array.Sort<ushort>(ids[2]);

                // activated_state
                list.Clear();

                if (firstPage.BOGs != null)
                {
                    foreach (BOG item in firstPage.BOGs)
                    {
                        foreach (Button butt in item.Buttons)
                        {
                            if (butt.Activated_start_object_id_ref != 0xffff || butt.Activated_end_object_id_ref != 0xffff)
                            {
                                ushort startID = butt.Activated_start_object_id_ref;
                                ushort endID = butt.Activated_end_object_id_ref;

                                if (startID > endID)
                                {
                                    startID = endID;
                                    endID = butt.Activated_start_object_id_ref;
                                }

                                for (int i = startID; i <= endID; i++)
                                {
                                    if (Array.IndexOf(ids[0], (ushort)i) < 0 && Array.IndexOf(ids[1], (ushort)i) < 0 && Array.IndexOf(ids[2], (ushort)i) < 0 && list.IndexOf((ushort)i) == -1)
                                        list.Add((ushort)i);
                                }
                            }
                        }
                    }
                }
                ids[3] = list.ToArray();
                Array.Sort<ushort>(ids[3]);

                // out objects
                list.Clear();

                if (firstPage.OutEffects != null && firstPage.OutEffects.Effects != null)
                {
                    foreach (var item in firstPage.OutEffects.Effects)
                    {
                        foreach (CompositionObject cobj in item.Objects)
                        {
                            if (cobj.ObjectIdRef != 0xffff && Array.IndexOf(ids[0], cobj.ObjectIdRef) == -1 && Array.IndexOf(ids[1], cobj.ObjectIdRef) == -1 && Array.IndexOf(ids[2], cobj.ObjectIdRef) == -1 && Array.IndexOf(ids[3], cobj.ObjectIdRef) == -1 && list.IndexOf(cobj.ObjectIdRef) == -1)
                                list.Add(cobj.ObjectIdRef);
                        }
                    }
                }
                ids[4] = list.ToArray();
                Array.Sort<ushort>(ids[4]);

            }

            return ids;
        }

        /// <summary>
        /// Reports whether m_Objects already follows the group order: all of one group's IDs, in
        /// any order among themselves, before any of the next non-empty group. Objects after the
        /// last group is exhausted are accepted. This check marks consumed IDs by overwriting them
        /// with 0xffff, which changes the arrays it gets.
        /// </summary>
        bool TestObjectsOrder()
        {
            ushort[][] ids = GetCorrectObjectsOrder();
            // No first page means no required order.
            if (ids[0] == null)
                return true;

            int curr = -1;

            for (int i = 0; i < 5; i++)
            {
                if (ids[i].Length > 0)
                {
                    curr = i;
                    break;
                }
            }

            if (curr == -1)
                return true;
            int pos;
            bool isEnd;

            // An object outside the current group is allowed only once every ID of that group has
            // been seen. For example, groups {1,2} and {5}: order 2,1,5 passes, while 1,5,2 fails
            // at 5 because 2 is still pending.
            foreach (ObjectSegment item in m_Objects)
            {
                pos = Array.IndexOf(ids[curr], item.ObjectID);
                if (pos >= 0)
                    ids[curr][pos] = 0xffff;
                else
                {
                    for (int i = 0; i < ids[curr].Length; i++)
                    {
                        if (ids[curr][i] != 0xffff)
                            return false; 
                    }

                    isEnd = false;
                    for (int i = curr + 1; i < 5; i++)
                    {
                        if (ids[i].Length > 0)
                        {
                            curr = i;
                            isEnd = true;
                            break;
                        }
                    }

                    // No later non-empty group remains, so the remaining objects are
                    // unconstrained.
                    if (!isEnd)
                        return true;

                    // Only the next non-empty group is tried. An object belonging to a later
                    // group, or to none, fails here.
                    pos = Array.IndexOf(ids[curr], item.ObjectID);
                    if (pos >= 0)
                        ids[curr][pos] = 0xffff;
                    else
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Rebuilds m_Objects only when the order check fails. Groups are fetched again because the
        /// check overwrote the first set of arrays.
        /// </summary>
        public void CorrectObjectsOrder()
        {
            if (TestObjectsOrder())
                return;

            ushort[][] ids = GetCorrectObjectsOrder();
            // The copy lets matched objects be nulled so they are taken once. The live array is
            // replaced only at the end.
            ObjectSegment[] copy = new ObjectSegment[m_Objects.Length];
            Array.Copy(m_Objects, copy, m_Objects.Length);

            List<ObjectSegment> list = new List<ObjectSegment>();

            // Objects are placed group by group in ascending ID order within each group. Every
            // object sharing a matched ID is moved, since the scan does not stop at the first
            // match.
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < ids[i].Length; j++)
                {
                    for (int k = 0; k < copy.Length; k++)
                    {
                        if (copy[k] != null && copy[k].ObjectID == ids[i][j])
                        {
                            list.Add(copy[k]);
                            copy[k] = null;
                        }
                    }
                }
            }

            // Objects not referenced by the first page keep their original relative order and
            // follow all grouped objects.
            for (int i = 0; i < copy.Length; i++)
            {
                if (copy[i] != null)
                    list.Add(copy[i]);
            }

            m_Objects = list.ToArray();
        }
        #endregion

        #endregion
    }
}
