/*
 * Interactive Graphics segments: demux of a stream built with BitWriter, the FormatException
 * paths, palette/object insertion with ID renumbering and ref remapping, deletion, object order
 * correction, PaletteFinder, and the XML project save/load with the original images.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Muxer.Utils;
using Xunit;

namespace IesEditor.Tests
{
    /// <summary>
    /// Builds Interactive Graphics streams byte by byte with BitWriter and checks what Ies reads
    /// from them and how display sets are edited. Segment, Interactive, Palette and Object write
    /// segment headers and payloads. Composition and Stream put together one stream of two display
    /// sets, and Load feeds it to Ies.LoadFromFile through a temporary file. The other tests build
    /// display sets in memory with SetWithPage, AddEffect and AddButton. They check ID insertion
    /// and reference remapping, deletion, object ordering, colour matching and the XML save and
    /// load.
    /// </summary>
    public class SegmentTests
    {
        /// <summary>
        /// A segment is a type byte and a 16-bit length, most significant byte first, followed by
        /// the payload, so the length field holds at most 65535.
        /// </summary>
        internal static void Segment(BitWriter w, int type, byte[] payload)
        {
            w.SetBits(type, 8);
            w.SetBits(payload.Length, 16);
            w.AddBuffer(payload);
        }

        /// <summary>
        /// Builds on a fresh writer and returns its bytes, so a payload is complete, and its length
        /// known, before an outer writer adds its header.
        /// </summary>
        static byte[] Bytes(Action<BitWriter> build)
        {
            BitWriter w = new BitWriter();
            build(w);
            return w.GetBuffer();
        }

        /// <summary>
        /// Interactive composition data with one page: an in-effect with one composition object of
        /// object 9, palette ref 1, and one BOG with one button whose normal objects are 0..0.
        /// </summary>
        internal static byte[] Composition()
        {
            byte[] body = Bytes(w =>
            {
                w.SetBits(1, 1); w.SetBits(1, 1); w.SetBits(0, 6);    // non-multiplexed, pop-up
                w.SetBits(300, 24);                                    // user time-out
                w.SetBits(1, 8);                                       // pages
                w.SetBits(7, 8); w.SetBits(2, 8);                      // page id, version
                w.SetBits(0, 64);                                      // UOP
                w.SetBits(0, 8); w.SetBits(1, 8);                      // in: windows, effects
                w.SetBits(100, 24); w.SetBits(1, 8); w.SetBits(1, 8);  // duration, palette, objects
                // Object ref 9 is the in-effect's only composition object, and the palette ref 1
                // on the line above is what later pairs palette 1 with object 9.
                w.SetBits(9, 16); w.SetBits(0, 8); w.SetBits(0, 8); w.SetBits(10, 16); w.SetBits(20, 16);
                w.SetBits(0, 8); w.SetBits(0, 8);                      // out: windows, effects
                w.SetBits(0, 8); w.SetBits(0x21, 16); w.SetBits(0xFFFF, 16); w.SetBits(1, 8);
                w.SetBits(1, 8);                                       // BOGs
                w.SetBits(0x21, 16); w.SetBits(1, 8);                  // default button, buttons
                // Button 0x21, whose 50 comes back as Button_horisontal_position in the demux
                // test.
                w.SetBits(0x21, 16); w.SetBits(0, 16); w.SetBits(0, 8); w.SetBits(50, 16); w.SetBits(60, 16);
                w.SetBits(0xFFFF, 64);                                 // neighbour refs
                w.SetBits(0, 16); w.SetBits(0, 16); w.SetBits(0, 8);   // normal 0..0
                w.SetBits(0xFF, 8); w.SetBits(0xFFFFFFFFL, 32); w.SetBits(0, 8);
                w.SetBits(0xFF, 8); w.SetBits(0xFFFFFFFFL, 32); w.SetBits(0, 16);
            });
            // The composition data is preceded by its own 24-bit length; the first fragment
            // carries it, and the invalid-stream cases show later fragments are checked against
            // it.
            return Bytes(w => { w.SetBits(body.Length, 24); w.AddBuffer(body); });
        }

        /// <summary>
        /// One interactive segment: video 1920x1080 at 25 fps, composition number and state, the
        /// first/last flags and a slice of the composition data.
        /// </summary>
        internal static void Interactive(BitWriter w, int state, bool first, bool last, byte[] data, int offset, int count)
        {
            // Type 0x18 with a 9-byte header before the data slice: 2 bytes width, 2 height, 1 for
            // the frame-rate nibble, 2 composition number, 1 state and 1 for the two fragment
            // flags.
            Segment(w, 0x18, Bytes(s =>
            {
                s.SetBits(1920, 16); s.SetBits(1080, 16); s.SetBits(3, 4); s.SetBits(0, 4);
                // State 2 reads back as EpochStart and state 0 as Normal in the demux test.
                s.SetBits(5, 16); s.SetBits(state, 2); s.SetBits(0, 6);
                s.SetBits(first ? 1 : 0, 1); s.SetBits(last ? 1 : 0, 1); s.SetBits(0, 6);
                s.AddBuffer(data, offset, count);
            }));
        }

        /// <summary>
        /// Type 0x14: palette id, a zero version byte, then entries of five bytes each, read back
        /// as id, Y, Cr, Cb and T.
        /// </summary>
        internal static void Palette(BitWriter w, int id, params byte[][] entries)
        {
            Segment(w, 0x14, Bytes(s =>
            {
                s.SetBits(id, 8); s.SetBits(0, 8);
                foreach (byte[] e in entries) s.AddBuffer(e);
            }));
        }

        /// <summary>
        /// Type 0x15: 16-bit object id, version byte 1 and a byte of first/last flags, so four
        /// header bytes precede the object data.
        /// </summary>
        internal static void Object(BitWriter w, int id, bool first, bool last, byte[] data)
        {
            Segment(w, 0x15, Bytes(s =>
            {
                s.SetBits(id, 16); s.SetBits(1, 8);
                s.SetBits(first ? 1 : 0, 1); s.SetBits(last ? 1 : 0, 1); s.SetBits(0, 6);
                s.AddBuffer(data);
            }));
        }

        /// <summary>
        /// A 70x2 object: row 0 is one pixel 10, 68 pixels 5 (long coloured run) and one pixel 0
        /// (short run of 0); row 1 is 69 pixels 0 (long run of 0) and one pixel 7 (short coloured
        /// run).
        /// </summary>
        static readonly byte[] Rle = { 0x0A, 0x00, 0xC0, 0x44, 0x05, 0x00, 0x01, 0x00, 0x00, 0x00, 0x40, 0x45, 0x00, 0x81, 0x07, 0x00, 0x00 };

        /// <summary>
        /// The first display set sends its composition in two fragments split after 20 bytes, two
        /// palettes, object 9 in two fragments and an end segment 0x80. The second set is one
        /// composition fragment in state 0 with nothing but its end segment after it.
        /// </summary>
        internal static byte[] Stream()
        {
            byte[] ics = Composition();
            // The object data's own 24-bit length counts the 4 bytes of width and height as well
            // as the RLE bytes: 17 + 4 = 21.
            byte[] obj = Bytes(w => { w.SetBits(Rle.Length + 4, 24); w.SetBits(70, 16); w.SetBits(2, 16); w.AddBuffer(Rle); });
            return Bytes(w =>
            {
                Interactive(w, 2, true, false, ics, 0, 20);
                Interactive(w, 2, false, true, ics, 20, ics.Length - 20);
                Palette(w, 0, new byte[] { 0, 16, 128, 128, 0 }, new byte[] { 1, 235, 128, 128, 255 });
                Palette(w, 1, new byte[] { 3, 63, 240, 102, 255 });
                // Splitting after 10 bytes puts the 3-byte length, width, height and the first
                // three RLE bytes in the first fragment.
                Object(w, 9, true, false, obj, 0, 10);
                Object(w, 9, false, true, obj, 10, obj.Length - 10);
                Segment(w, 0x80, new byte[0]);
                Interactive(w, 0, true, true, ics, 0, ics.Length);
                Segment(w, 0x80, new byte[0]);
            });
        }

        /// <summary>
        /// Copies count bytes from offset into a new array so one fragment can go through the
        /// Object overload above.
        /// </summary>
        static void Object(BitWriter w, int id, bool first, bool last, byte[] data, int offset, int count)
        {
            byte[] part = new byte[count];
            Array.Copy(data, offset, part, 0, count);
            Object(w, id, first, last, part);
        }

        /// <summary>
        /// LoadFromFile takes a path, so the bytes go through a temporary file; finally deletes it
        /// whether loading returns or throws, as the FormatException cases do.
        /// </summary>
        internal static Ies Load(byte[] stream)
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, stream);
            try { return Ies.LoadFromFile(file); }
            finally { File.Delete(file); }
        }

        [Fact]
        public void LoadFromFile_DemuxesTwoDisplaySets()
        {
            Ies ies = Load(Stream());

            Assert.Equal(2, ies.DisplaySets.Length);
            IesDisplaySet ds = ies.DisplaySets[0];
            Assert.Equal("DisplaySet#1", ds.Interactive.Caption);
            Assert.Equal(CompositionState.EpochStart, ds.Interactive.Composition.State);
            Assert.Equal(FrameRate.fr25, ds.Interactive.Video.FrameRate);
            Page page = ds.Interactive.InterData.Pages[0];
            Assert.Equal(7, page.Page_id);
            Assert.Equal(9, page.InEffects.Effects[0].Objects[0].ObjectIdRef);
            Assert.Equal(0x21, page.BOGs[0].Buttons[0].Button_id);
            Assert.Equal(50, page.BOGs[0].Buttons[0].Button_horisontal_position);

            // Captions number palettes and objects from 1 in stream order whatever their IDs, so
            // palettes 0 and 1 are #1 and #2 and object 9 is Object#1.
            Assert.Equal(new[] { "Palette#1", "Palette#2" }, Array.ConvertAll(ds.Palettes, p => p.Caption));
            Assert.Equal(new byte[] { 0, 1 }, Array.ConvertAll(ds.Palettes, p => p.PaletteID));
            Assert.Equal(2, ds.Palettes[0].Entries.Length);
            // Entry 1 was sent as Y 235, Cr 128, Cb 128, T 255 and converts to opaque white.
            Assert.Equal(Color.FromArgb(255, 255, 255, 255), ds.Palettes[0].Entries[1].ARGB);
            PaletteEntry red = ds.Palettes[1].Entries[0];
            // The YCrCb and transparency bytes are kept as sent, beside the converted colour.
            Assert.Equal(new byte[] { 3, 63, 240, 102, 255 }, new[] { red.id, red.Y, red.Cr, red.Cb, red.T });
            Color c = red.ARGB;                     // red, to within the 8-bit rounding
            Assert.True(c.A == 255 && c.R == 255 && c.G <= 1 && c.B <= 1, c.ToString());

            ObjectSegment obj = Assert.Single(ds.Objects);
            Assert.Equal("Object#1", obj.Caption);
            Assert.Equal(9, obj.ObjectID);
            Assert.Equal(70, obj.Width);
            Assert.Equal(2, obj.Height);
            // Pixelmap is indexed [row, column]; these cells check both ends of each run in the
            // two rows described above Rle.
            Assert.Equal(new byte[] { 10, 5, 5, 0 }, new[] { obj.Pixelmap[0, 0], obj.Pixelmap[0, 1], obj.Pixelmap[0, 68], obj.Pixelmap[0, 69] });
            Assert.Equal(new byte[] { 0, 0, 7 }, new[] { obj.Pixelmap[1, 0], obj.Pixelmap[1, 68], obj.Pixelmap[1, 69] });

            Assert.Equal("DisplaySet#2", ies.DisplaySets[1].Interactive.Caption);
            Assert.Equal(CompositionState.Normal, ies.DisplaySets[1].Interactive.Composition.State);
            // The Normal set owns no palettes or objects of its own; lookups through Ies reach
            // back into its epoch.
            Assert.Empty(ies.DisplaySets[1].Palettes);
            // The Normal set finds the palette and object of the epoch before it.
            Assert.Same(ds.Palettes[1], ies.GetPaletteByID(ies.DisplaySets[1], 1));
            Assert.Same(obj, ies.GetObjectByID(ies.DisplaySets[1], 9));
            // Palette 1 is the one the in-effect names beside object 9, so only it counts as used
            // with that object.
            Assert.True(ies.GetUsingObjectAndPalette(ds.Palettes[1], obj));
            Assert.False(ies.GetUsingObjectAndPalette(ds.Palettes[0], obj));
        }

        public static IEnumerable<object[]> InvalidStreams()
        {
            byte[] ics = Composition();
            // Interactive segment shorter than its 9-byte header.
            yield return new object[] { Bytes(w => { w.SetBits(0x18, 8); w.SetBits(5, 16); w.FillByByte(0, 9); }) };
            // Continuation with no first fragment.
            yield return new object[] { Bytes(w => Interactive(w, 2, false, true, ics, 0, ics.Length)) };
            // First fragment longer than its declared size.
            yield return new object[] { Bytes(w => Interactive(w, 2, true, true, Bytes(b => { b.SetBits(2, 24); b.FillByByte(0, 10); }), 0, 13)) };
            // Continuation overrunning the size the first fragment declared.
            yield return new object[] { Bytes(w => { Interactive(w, 2, true, false, ics, 0, 10); Interactive(w, 2, false, true, ics, 0, ics.Length); }) };
            // Object continuation with no first fragment, and an object shorter than its header.
            yield return new object[] { Bytes(w => Object(w, 0, false, true, new byte[4])) };
            // A 3-byte object payload is shorter than the 4-byte id, version and flags header; the
            // byte after it lies outside the segment.
            yield return new object[] { Bytes(w => { Segment(w, 0x15, new byte[] { 0, 0, 0 }); w.SetBits(0, 8); }) };
        }

        [Fact]
        public void GetUsingObjectAndPalette_ObjectInEarlierSetOfTheEpoch()
        {
            Page page;
            // The first set holds the object, and its page's in-effect pairs that object with
            // palette ID 1.
            IesDisplaySet first = SetWithPage(out page);
            ObjectSegment obj = first.AddNewObject();
            AddEffect(page.InEffects, obj.ObjectID).Palette_id_ref = 1;
            IesDisplaySet second = new IesDisplaySet();
            // The second set continues the epoch, so its own palette with ID 1 counts as the one
            // the first set's effect refers to.
            second.Interactive.Composition.State = CompositionState.Normal;
            PaletteSegment palette = second.AddNewPalette();
            palette.PaletteID = 1;
            Ies ies = new Ies { DisplaySets = new[] { first, second } };

            Assert.True(ies.GetUsingObjectAndPalette(palette, obj));
        }

        [Fact]
        public void BitArrayReader_SkipBitsKeepsTheBitOffset()
        {
            BitArrayReader reader = new BitArrayReader(new byte[] { 0xAB, 0xCD });
            reader.GetBits(2);
            // The skip ends inside the first byte, so the next read must start at bit 5 rather
            // than at the following byte.
            reader.SkipBits(3);
            Assert.Equal(3UL, reader.GetBits(3));     // bits 5..7 of 10101011
        }

        [Theory]
        [MemberData(nameof(InvalidStreams))]
        public void LoadFromFile_InvalidSegment_ThrowsFormatException(byte[] stream)
        {
            // Assert.Throws requires exactly FormatException, so a derived or other exception type
            // fails the case.
            Assert.Throws<FormatException>(() => Load(stream));
        }

        /// <summary>
        /// A new display set holding a single empty page; the page comes out so tests can set
        /// references on it.
        /// </summary>
        static IesDisplaySet SetWithPage(out Page page)
        {
            IesDisplaySet ds = new IesDisplaySet();
            ds.Interactive.InterData.Pages = new[] { page = new Page() };
            return ds;
        }

        /// <summary>
        /// Replaces the effect list with one effect listing the given object IDs in order, and
        /// returns it so a palette reference can be set.
        /// </summary>
        static Effect AddEffect(PageEffects effects, params ushort[] objects)
        {
            Effect e = new Effect();
            e.Objects = Array.ConvertAll(objects, id => new CompositionObject { ObjectIdRef = id });
            effects.Effects = new[] { e };
            return e;
        }

        /// <summary>
        /// Replaces the page's groups with one BOG of one button; the selected and activated ranges
        /// each cover a single object.
        /// </summary>
        static Button AddButton(Page page, ushort normalStart, ushort normalEnd, ushort selected, ushort activated)
        {
            Button b = new Button
            {
                Normal_start_object_id_ref = normalStart, Normal_end_object_id_ref = normalEnd,
                Selected_start_object_id_ref = selected, Selected_end_object_id_ref = selected,
                Activated_start_object_id_ref = activated, Activated_end_object_id_ref = activated
            };
            page.BOGs = new[] { new BOG { Buttons = new[] { b } } };
            return b;
        }

        [Fact]
        public void InsertPalette_RenumbersTakenRun_AndChangePaletteRefAppliesTheMap()
        {
            Page page;
            IesDisplaySet ds = SetWithPage(out page);
            // AddNewPalette hands out IDs 0 to 3 here.
            for (int i = 0; i < 4; i++) ds.AddNewPalette();
            ds.DeletePalette(0);                    // IDs 1, 2, 3
            page.Palette_id_ref = 3;
            Effect effect = AddEffect(page.InEffects);
            effect.Palette_id_ref = 2;

            SortedDictionary<byte, byte> changed;
            // ID 2 is taken and 3 follows it, so the run 2..3 moves up to 3..4 and the new palette
            // takes 2; ID 1 below is also taken, so it cannot be used.
            PaletteSegment added = ds.InsertPalette(2, out changed);

            Assert.Equal(new byte[] { 1, 2, 3, 4 }, Array.ConvertAll(ds.Palettes, p => p.PaletteID));
            Assert.Same(added, ds.Palettes[1]);
            // The map holds only the palettes that moved, old ID to new ID.
            Assert.Equal(new Dictionary<byte, byte> { { 2, 3 }, { 3, 4 } }, changed);
            // ChangePaletteRef rewrites every palette reference of the set through the map.
            new Ies().ChangePaletteRef(ds, changed);
            Assert.Equal(4, page.Palette_id_ref);   // 3 -> 4, not cascaded
            // The effect's 2 maps to 3 and stops there, though 3 is itself a key of the map.
            Assert.Equal(3, effect.Palette_id_ref);

            // With the ID below free, the new palette takes it and nothing is renumbered.
            ds.DeletePalette(0);                    // IDs 2, 3, 4
            added = ds.InsertPalette(2, out changed);
            Assert.Empty(changed);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, Array.ConvertAll(ds.Palettes, p => p.PaletteID));
            // The inserted palette is a fresh one with 236 entries, the same count AddNewPalette
            // gives in the PaletteFinder test.
            Assert.Equal(236, added.Entries.Length);
        }

        [Fact]
        public void InsertObject_RenumbersTakenRun_AndChangeObjectRefAppliesTheMap()
        {
            Page page;
            IesDisplaySet ds = SetWithPage(out page);
            foreach (ushort id in new ushort[] { 4, 5, 6, 8 }) ds.AddNewObject().ObjectID = id;
            Button button = AddButton(page, 5, 6, 8, 0xFFFF);
            Effect effect = AddEffect(page.OutEffects, 6, 4);

            SortedDictionary<ushort, ushort> changed;
            // 5 and 6 are taken and 7 is free, so only 5..6 shift to 6..7 and 8 keeps its ID; the
            // new object takes 5 and, with objects kept in ID order, index 1.
            ObjectSegment added = ds.InsertObject(5, out changed);

            Assert.Equal(new ushort[] { 4, 5, 6, 7, 8 }, Array.ConvertAll(ds.Objects, o => o.ObjectID));
            Assert.Same(added, ds.Objects[1]);
            Assert.Equal(new Dictionary<ushort, ushort> { { 5, 6 }, { 6, 7 } }, changed);
            new Ies().ChangeObjectRef(ds, changed);
            // Both ends of the normal range move; the selected ref 8 lay outside the shifted run
            // and stays.
            Assert.Equal(new ushort[] { 6, 7, 8 }, new[] { button.Normal_start_object_id_ref, button.Normal_end_object_id_ref, button.Selected_start_object_id_ref });
            // Effect object refs are rewritten in place and keep their order.
            Assert.Equal(new ushort[] { 7, 4 }, Array.ConvertAll(effect.Objects, o => o.ObjectIdRef));
        }

        [Fact]
        public void DeletePalettesAndObjects_IgnoreInvalidAndRepeatedIndexes()
        {
            IesDisplaySet ds = new IesDisplaySet();
            for (int i = 0; i < 4; i++) { ds.AddNewPalette(); ds.AddNewObject(); }

            // Indexes name positions before any deletion: 0 and 2 go, -1 and 9 are ignored and the
            // repeated 2 removes only one palette, leaving IDs 1 and 3.
            ds.DeletePalettes(new[] { 2, -1, 0, 2, 9 });
            ds.DeleteObjects(new[] { 3 });

            Assert.Equal(new byte[] { 1, 3 }, Array.ConvertAll(ds.Palettes, p => p.PaletteID));
            Assert.Equal(new ushort[] { 0, 1, 2 }, Array.ConvertAll(ds.Objects, o => o.ObjectID));
            // An index past the end removes nothing.
            ds.DeleteObjects(new[] { 5 });
            Assert.Equal(3, ds.Objects.Length);
        }

        [Fact]
        public void CorrectObjectsOrder_GroupsObjectsByFirstPageUse()
        {
            Page page;
            IesDisplaySet ds = SetWithPage(out page);
            foreach (ushort id in new ushort[] { 1, 7, 3, 9, 4, 20 }) ds.AddNewObject().ObjectID = id;
            AddEffect(page.InEffects, 9);
            AddButton(page, 4, 3, 7, 0xFFFF);       // reversed normal range
            AddEffect(page.OutEffects, 1, 9);

            // The range given as 4..3 still places 3 before 4, 9 is placed once at its first use
            // though the out-effect names it again, and 20, used nowhere, goes last.
            ds.CorrectObjectsOrder();

            // In-effects, normal, selected, out-effects, then the unused object.
            Assert.Equal(new ushort[] { 9, 3, 4, 7, 1, 20 }, Array.ConvertAll(ds.Objects, o => o.ObjectID));
        }

        [Fact]
        public void PaletteFinder_MapsBitmapToNearestEntries()
        {
            IesDisplaySet ds = new IesDisplaySet();
            // A new palette fills entries 0 to 235; red is appended as entry 236 so a near-red
            // pixel has a close match.
            PaletteEntry[] entries = ds.AddNewPalette().Entries;
            Array.Resize(ref entries, entries.Length + 1);
            entries[236] = new PaletteEntry { id = 236, ARGB = Color.Red };
            PaletteFinder finder = new PaletteFinder { Palette = entries };

            Bitmap bmp = new Bitmap(3, 1);
            bmp.SetPixel(0, 0, Color.FromArgb(255, 250, 10, 5));
            bmp.SetPixel(1, 0, Color.White);
            bmp.SetPixel(2, 0, Color.Transparent);
            bool identical;
            // (250, 10, 5) is nearest the red entry 236 and white maps to entry 235. A fully
            // transparent pixel maps to 255, which is no entry of this palette, and identical is
            // false with the near-red pixel in the image.
            byte[,] map = finder.GetPixelMapDithering(bmp, 0, out identical);

            Assert.Equal(new byte[] { 236, 235, 255 }, new[] { map[0, 0], map[0, 1], map[0, 2] });
            Assert.False(identical);
            // Only entries the map uses are returned, here 235 then 236, and not the 255 used for
            // transparency.
            Assert.Equal(new byte[] { 235, 236 }, Array.ConvertAll(finder.GetUsedPalette(), e => e.id));
        }

        [Fact]
        public void NeuQuant_LookupStaysInsideASmallerNet()
        {
            // A 255-colour run fills the whole colormap; a 16-colour run after it must still
            // answer with one of its own 16 colours.
            Type nq = typeof(PaletteFinder).Assembly.GetType("IesEditor.NeuQuant");
            // The methods are static and invoked with no instance, so the second initnet and
            // inxbuild run on whatever the first run left behind.
            foreach (int colours in new[] { 255, 16 })
            {
                nq.GetMethod("initnet").Invoke(null, new object[] { new byte[4], 4, colours, 1.0 });
                nq.GetMethod("inxbuild").Invoke(null, null);
            }
            // The answer must be an index below 16; here it is 15.
            Assert.Equal(15, nq.GetMethod("inxsearch").Invoke(null, new object[] { (byte)255, (byte)250, (byte)250, (byte)250 }));
        }

        static Page FirstPage(Ies ies)
        {
            // Page.BackgroundBitmap reaches the Ies through the tree, so a tree is built as a host does.
            TreeEditingTests.BuildTree(ies);
            return ies.DisplaySets[0].Interactive.InterData.Pages[0];
        }

        [Fact]
        public void SaveToXML_LoadFromXML_RoundTripsProjectAndImages()
        {
            Ies ies = Load(Stream());
            Bitmap image = new Bitmap(3, 2);
            image.SetPixel(2, 1, Color.FromArgb(255, 200, 10, 30));
            FirstPage(ies).BackgroundBitmap = image;
            // A new directory under the temp path holds the XML and anything written beside it,
            // and finally removes it recursively.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "menu.xml"), again = Path.Combine(dir, "again.xml");
            try
            {
                ies.SaveToXML(file);
                Ies loaded = Ies.LoadFromXML(file);
                loaded.SaveToXML(again);

                // Saving what was loaded gives the same text, so this project survives save and
                // load unchanged.
                Assert.Equal(File.ReadAllText(file), File.ReadAllText(again));
                ObjectSegment obj = loaded.DisplaySets[0].Objects[0];
                Assert.Equal(new[] { 70, 2, 7 }, new[] { obj.Width, obj.Height, (int)obj.Pixelmap[1, 69] });
                Assert.Equal(255, loaded.DisplaySets[0].Palettes[1].Entries[0].T);
                Bitmap back = FirstPage(loaded).BackgroundBitmap;
                Assert.Equal(image.Size, back.Size);
                Assert.Equal(image.GetPixel(2, 1), back.GetPixel(2, 1));
                // Pixel 0,0 was never set and so is transparent, which checks that alpha survives
                // as well.
                Assert.Equal(image.GetPixel(0, 0), back.GetPixel(0, 0));

                // With an image directory that holds no images, the page loads with no background
                // instead of failing.
                Assert.Null(FirstPage(Ies.LoadFromXML(file, Path.Combine(dir, "none") + "\\")).BackgroundBitmap);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
