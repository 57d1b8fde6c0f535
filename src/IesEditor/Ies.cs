/*
 * Holds a menu graphics stream as an array of display sets. Demux reads the sets one after another
 * from a bit stream, and the tree interface adds, inserts, deletes and pastes them. The project is
 * saved as XML, and the original images go into a folder next to the XML file. Palette and object
 * lookups by ID search a display set and then earlier Normal-state sets, back to the nearest set
 * whose state is not Normal. Other methods remap palette and object references or lock every
 * button and effect object. A static event carries object-ID lookups from the property grid to
 * whatever subscribes.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Muxer.Utils;
using Muxer.ObjectEditorAttributes;

namespace IesEditor
{
    /// <summary>
    /// PropertySorter arranges this type's properties in the grid by their PropertyOrder values.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    public class Ies : FilterablePropertyBase, ITreeNode
    {
        public delegate void OnFindObjectIDEventHandler(UInt16 objectID,object Owner);
        private static event OnFindObjectIDEventHandler findObjectIDHandlers;
        /// <summary>
        /// The accessors are Synchronized, so on these static members adding and removing handlers
        /// take a lock on the Ies type. The handler list is shared by every instance.
        /// </summary>
        public static event OnFindObjectIDEventHandler OnFindObjectIDEvent {
	        [MethodImpl(MethodImplOptions.Synchronized)] add {findObjectIDHandlers += value;}
	        [MethodImpl(MethodImplOptions.Synchronized)] remove {findObjectIDHandlers -= value;}
        }
        /// <summary>
        /// Does nothing when no handler is subscribed. ObjectIDEditor calls it with the edited ID
        /// and the object whose property is being edited.
        /// </summary>
        internal static void OnFindObjectIDEventCall(UInt16 objectID, object Owner) {if (findObjectIDHandlers != null) findObjectIDHandlers(objectID, Owner);}
        #region Правильный ObjectID
        /// <summary>
        /// Returns false when no display set holds a palette segment with this palette's guid, or
        /// none an object segment with this object's guid. Otherwise it scans a run of display sets
        /// starting at the earlier of the two sets for a page or effect that uses the palette's ID
        /// together with the object's ID.
        /// </summary>
        public bool GetUsingObjectAndPalette(PaletteSegment Palette, ObjectSegment Object)
        {
            Guid PaletteGuid = Palette.guid;
            Guid ObjectGuid = Object.guid;
            //Вычисляем DisplaySeder для обоих кадров
            int PaletteBegin = -1;
            // Stops at the first display set whose Palettes contain the guid; the break only
            // leaves the inner loop, and the outer loop's condition then ends the search.
            for (int i = 0; i < DisplaySets.Length && PaletteBegin == -1; i++)
                for (int j= 0; j < DisplaySets[i].Palettes.Length; j++)
                    if (DisplaySets[i].Palettes[j].guid == PaletteGuid)
                    {
                        PaletteBegin = i;
                        break;
                    }
            if (PaletteBegin == -1)
                return false;
            int ObjectBegin = -1;
            for (int i = 0; i < DisplaySets.Length && ObjectBegin == -1; i++)
                for (int j = 0; j < DisplaySets[i].Objects.Length; j++)
                    if (DisplaySets[i].Objects[j].guid == ObjectGuid)
                    {
                        ObjectBegin = i;
                        break;
                    }
            if (ObjectBegin == -1)
                return false;
            int Begin = Math.Min(PaletteBegin, ObjectBegin);
            int End = Math.Max(PaletteBegin, ObjectBegin);
            //Если между кадрами есть кадры, до конечного кадра включительно
            for (int i = Begin + 1; i <= End; i++)
                if (DisplaySets[i].Interactive.Composition.State != CompositionState.Normal)
                    return false;
            // Extends End forward over the following Normal-state display sets and stops before
            // the first set that is not Normal, or at the last set. Example: states [Epoch,
            // Normal, Normal, Acquire] with End 0 give End 2.
            for (int i = End + 1; i < DisplaySets.Length; i++)
                if (DisplaySets[i].Interactive.Composition.State != CompositionState.Normal)
                {
                    End = i-1;
                    break;
                }
                else if (i == DisplaySets.Length - 1)
                    End = i;
            //Здесь всё правильно
            //И объекты и палитра
            byte PaletteNum = Palette.PaletteID;
            UInt16 ObjectNum = Object.ObjectID;
            // A page counts only if its palette ref equals PaletteID. A button then matches when
            // the object ID falls inside any of its normal, selected or activated ranges, both
            // ends included. Example: normal range 5..8 matches object 7.
            for (int i = Begin; i <= End; i++)
                foreach (Page Page in DisplaySets[i].Interactive.InterData.Pages)
                {
                    if (Page.Palette_id_ref == PaletteNum)
                        foreach (BOG BOG in Page.BOGs)
                            foreach (Button Button in BOG.Buttons)
                                if ((Button.Activated_start_object_id_ref <= ObjectNum && Button.Activated_end_object_id_ref >= ObjectNum) ||
                                    (Button.Selected_start_object_id_ref <= ObjectNum && Button.Selected_end_object_id_ref >= ObjectNum) ||
                                    (Button.Normal_start_object_id_ref <= ObjectNum && Button.Normal_end_object_id_ref >= ObjectNum))
                                {
                                    return true;
                                }
                    // Effects are checked on every page in the range, whatever the page's own
                    // palette. An effect matches when its palette ref equals PaletteID and one of
                    // its composition objects refers to exactly this object ID.
                    foreach (Effect Effect in Page.InEffects.Effects)
                        if (Effect.Palette_id_ref == PaletteNum)
                            foreach (CompositionObject COB in Effect.Objects)
                                if (COB.ObjectIdRef == ObjectNum)
                                {
                                    return true;
                                }
                    foreach (Effect Effect in Page.OutEffects.Effects)
                        if (Effect.Palette_id_ref == PaletteNum)
                            foreach (CompositionObject COB in Effect.Objects)
                                if (COB.ObjectIdRef == ObjectNum)
                                {
                                    return true;
                                }
                }
            return false;
        }        
        #endregion
        #region Demux/Mux

        /// <summary>
        /// Reads display sets until the reader reports end of stream and replaces the current array
        /// with them. Captions are numbered from 1 in read order: DisplaySet#1, DisplaySet#2 and so
        /// on.
        /// </summary>
        public Ies Demux(BitStreamReader br)
        {
            List<IesDisplaySet> IesDS = new List<IesDisplaySet>();
            int i = 1;
            while (!br.Eof)
            {
                IesDS.Add(new IesDisplaySet().Demux(br));
                IesDS[IesDS.Count - 1].Interactive.Caption = "DisplaySet#" + i.ToString();
                i++;
            }
            DisplaySets = IesDS.ToArray();
            return this;
        }
        public static Ies LoadFromFile(string fileName)
        {
            // The stream is opened read-only with FileMode.Open, so a missing file throws before
            // any parsing starts.
            BitStreamReader br = new BitStreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read));
            try
            {
                Ies Ies = new Ies().Demux(br);
                Ies.Caption = Path.GetFileName(fileName);
                return Ies;
            }
            finally
            {
                // Runs even when Demux throws, so the file handle is released on malformed input.
                br.Close();
            }
        }
        #endregion
        /// <summary>
        /// Sets Locked on every button of every BOG on every page, in all display sets.
        /// </summary>
        public void LockAllButtons()
        {
            //Обход всех сегментно
            foreach (IesDisplaySet DisplaySet in DisplaySets)
            {
                foreach (Page Page in DisplaySet.Interactive.InterData.Pages)
                    foreach (BOG BOG in Page.BOGs)
                        foreach (Button Button in BOG.Buttons)
                            Button.Locked = true;
            }
        }
        /// <summary>
        /// Sets Locked on every composition object in both the in-effects and out-effects of every
        /// page.
        /// </summary>
        public void LockAllEffects()
        {
            //Обход всех сегментно
            foreach (IesDisplaySet DisplaySet in DisplaySets)
            {
                foreach (Page Page in DisplaySet.Interactive.InterData.Pages)
                {
                    foreach (Effect Effect in Page.InEffects.Effects)
                        foreach (CompositionObject COB in Effect.Objects)
                            COB.Locked = true;
                    foreach (Effect Effect in Page.OutEffects.Effects)
                        foreach (CompositionObject COB in Effect.Objects)
                            COB.Locked = true;
                }
            }
        }
        #region Prperties
        /// <summary>
        /// The getter returns a constant and the setter discards its value. XmlSerializer writes
        /// only read/write properties, so the value is saved, but on load the stored value is
        /// ignored.
        /// </summary>
        [XmlAttribute, Browsable(false)]
        public string ProgramName { get { return "AldaRex IGEditor"; } set { } }
        [XmlAttribute, Browsable(false)]
        public string ProjectFormatVersion { get { return "1.0.1.315"; } set { } }
        [Browsable(false)]
        public string PESFileName { get; set; }
        #endregion
        #region ITreeNode Members
        /// <summary>
        /// Gives one tree node per display set, captioned with its Interactive caption and passing
        /// the Interactive segment as both of the last two arguments. Returns null rather than an
        /// empty array when there are no sets.
        /// </summary>
        [Browsable(false)]
        public TreeNodeClass[] ChildNodes
        {
            get
            {
                if (DisplaySets == null || DisplaySets.Length == 0)
                    return null;
                TreeNodeClass[] r = new TreeNodeClass[DisplaySets.Length];
                for (int i = 0; i < DisplaySets.Length; i++)
                    r[i] = new TreeNodeClass(DisplaySets[i].Interactive.Caption, 0, DisplaySets[i].Interactive, DisplaySets[i].Interactive);
                return r;
            }
        }
        #region Add/Delete
        public AddItem[] AddList()
        {
            AddItem[] ret = new AddItem[1];
            ret[0] = new AddItem("DisplaySet", 0);
            return ret;
        }
        /// <summary>
        /// Only index 0, the single entry offered by AddList, is accepted; any other index returns
        /// -1. The new set is appended at the end.
        /// </summary>
        public override int Add(int index)
        {
            if (index != 0) return -1;
            Array.Resize(ref m_DisplaySets, m_DisplaySets.Length + 1);
            m_DisplaySets[m_DisplaySets.Length - 1] = new IesDisplaySet();
            int j = 1;
            for (int i = 0; i < m_DisplaySets.Length - 1; i++)
            {
                // j starts at 1 and goes by reference through TestNextId for each existing
                // caption. The final j numbers the new set's caption.
                TestNextId(m_DisplaySets[i].Interactive.Caption, "DisplaySet#", ref j);
            }
            m_DisplaySets[m_DisplaySets.Length - 1].Interactive.Caption = "DisplaySet#" + j.ToString();
            return m_DisplaySets.Length - 1;
        }
        public override int Insert(TreeNode node, int index)
        {
            if (node.Tag == null || !(node.Tag is IesDisplaySet))
                return -1;
            // index may equal Length, which appends after the last set.
            if (index < 0 || index > m_DisplaySets.Length)
                return -1;
            Array.Resize(ref m_DisplaySets, m_DisplaySets.Length + 1);
            for (int i = m_DisplaySets.Length - 1; i > index; i--)
                m_DisplaySets[i] = m_DisplaySets[i - 1];
            m_DisplaySets[index] = (node.Tag as IesDisplaySet);
            // The node's tag changes from the display set to its Interactive segment, matching the
            // tags ChildNodes gives. Delete turns it back.
            node.Tag = (node.Tag as IesDisplaySet).Interactive;
            treeNode.Nodes.Insert(index, node);
            return index;
        }
        [Browsable(false)]
        public bool CanDelete
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Finds the child by comparing it with each set's Interactive segment; child is typed
        /// object, so this is a reference comparison. Returns false when nothing matches.
        /// </summary>
        public bool Delete(object child)
        {
            int k = -1;
            for (int i = 0; i < m_DisplaySets.Length; i++)
                if (m_DisplaySets[i].Interactive == child)
                {
                    k = i;
                    break;
                }
            if (k > -1)
            {
                // Puts the whole display set back on the matching tree node's tag, the reverse of
                // Insert. The node itself stays in treeNode.Nodes.
                treeNode.Nodes[k].Tag = m_DisplaySets[k];
                for (int i = k + 1; i < m_DisplaySets.Length; i++)
                    m_DisplaySets[i - 1] = m_DisplaySets[i];
                Array.Resize(ref m_DisplaySets, m_DisplaySets.Length - 1);
                return true;
            }
            return false;
        }
        #endregion
        #region Copy/Cut/Paste
        [Browsable(false)]
        public bool CanCopy
        {
            get
            {
                return false;
            }
        }
        public string CopyText()
        {
            return "";
        }
        public bool CanPaste(string text)
        {
            return false;
        }
        /// <summary>
        /// Appends the set built from the XML and renames it so it can be told apart from the
        /// source caption.
        /// </summary>
        public int Paste(string xml)
        {
            IesDisplaySet pasted = InteractiveSegment.PasteNew(xml);
            if (pasted == null) return -1;
            Array.Resize(ref m_DisplaySets, m_DisplaySets.Length + 1);
            m_DisplaySets[m_DisplaySets.Length - 1] = pasted;
            // k starts at 2 and goes by reference through TestNextPasteId with the pasted caption
            // plus "(" as prefix. The final k is appended in parentheses, as in "Name(2)".
            int k = 2;
            for (int i = 0; i < m_DisplaySets.Length - 1; i++)
            {
                TestNextPasteId(m_DisplaySets[i].Interactive.Caption, m_DisplaySets[m_DisplaySets.Length - 1].Interactive.Caption + "(", ref k);
            }
            m_DisplaySets[m_DisplaySets.Length - 1].Interactive.Caption = m_DisplaySets[m_DisplaySets.Length - 1].Interactive.Caption + "(" + k.ToString() + ")";
            return m_DisplaySets.Length - 1;
        }
        #endregion
        #endregion
        #region Properties
        /// <summary>
        /// Starts empty rather than null, so Add, Insert and Paste can resize it before any stream
        /// is loaded.
        /// </summary>
        IesDisplaySet[] m_DisplaySets = new IesDisplaySet[0];
        [Browsable(false)]
        [PropertyOrder(10)]
        public IesDisplaySet[] DisplaySets
        {
            get { return m_DisplaySets; }
            set { m_DisplaySets = value; }
        }
        /// <summary>
        /// Left out of the XML. SaveToXML and LoadFromXML store it separately in a folder named
        /// after the project file.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        [PropertyOrder(20)]
        public OriginalImagesCollector OriginalImages
        {
            get { return m_OriginalImages; }
            set { m_OriginalImages = value; }
        }
        OriginalImagesCollector m_OriginalImages = new OriginalImagesCollector();
        #endregion
        #region Сериализация в XML
        /// <summary>
        /// Built once per type and shared by every load and save.
        /// </summary>
        static XmlSerializer xmlSerializer = new XmlSerializer(typeof(Ies));

        /// <summary>
        /// Takes the images folder from the project path with ".images\" appended. Example:
        /// "menu.xml" gives "menu.xml.images\".
        /// </summary>
        public static Ies LoadFromXML(string fileName)
        {
            return LoadFromXML(fileName, fileName + ".images\\");
        }

        /// <summary>
        /// Deserializes the project first, then loads the images into the new instance's collector
        /// from the given folder.
        /// </summary>
        public static Ies LoadFromXML(string fileName, string originalImages)
        {
            XmlReader reader = new XmlTextReader(fileName);
            Ies ies;
            try { ies = (Ies)xmlSerializer.Deserialize(reader); }
            finally { reader.Close(); }
            ies.OriginalImages.Load(originalImages);
            return ies;
        }

        /// <summary>
        /// Writes the XML with tab indentation and UTF-8 encoding through a 64 KiB buffer (1
        /// &lt;&lt; 16 bytes), then saves the images to the folder that the one-argument
        /// LoadFromXML reads.
        /// </summary>
        public void SaveToXML(string fileName)
        {
            XmlWriterSettings WriterSettings = new XmlWriterSettings();
            WriterSettings.Indent = true;
            WriterSettings.IndentChars = "\t";
            WriterSettings.Encoding = new System.Text.UTF8Encoding();
            FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
            try
            {
                BufferedStream bs = new BufferedStream(fs, 1 << 16);
                XmlWriter writer = XmlWriter.Create(bs, WriterSettings);
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace keeps the serializer from adding
                // its default xsi and xsd declarations to the root element.
                ns.Add(string.Empty, string.Empty);
                xmlSerializer.Serialize(writer, this, ns);
                // Closed from the writer outward, so the XML is flushed into the buffer and the
                // buffer into the file before the file is closed; the file is closed even when
                // the write fails.
                writer.Close();
                bs.Close();
            }
            finally { fs.Close(); }
            OriginalImages.Save(fileName + ".images\\");
        }

        #endregion
        #region Миграция
        /// <summary>
        /// Changes only the given display set. Each page palette ref and each in-effect and
        /// out-effect palette ref found as a key is replaced by its value, and refs that are not
        /// keys stay as they are.
        /// </summary>
        public void ChangePaletteRef(IesDisplaySet startDisplaySet, SortedDictionary<byte, byte> changedIds)
        {
            byte NewRef;
            foreach (Page Page in startDisplaySet.Interactive.InterData.Pages)
            {
                // Each ref is looked up once, so chained entries do not cascade. With {1→2, 2→3},
                // a ref of 1 becomes 2, not 3.
                if (changedIds.TryGetValue(Page.Palette_id_ref, out NewRef)) Page.Palette_id_ref = NewRef;
                foreach (Effect Effect in Page.InEffects.Effects)
                    if (changedIds.TryGetValue(Effect.Palette_id_ref, out NewRef)) Effect.Palette_id_ref = NewRef;
                foreach (Effect Effect in Page.OutEffects.Effects)
                    if (changedIds.TryGetValue(Effect.Palette_id_ref, out NewRef)) Effect.Palette_id_ref = NewRef;
            }
        }
        /// <summary>
        /// Same single-lookup remapping as ChangePaletteRef, applied to the six object refs of
        /// every button and to every in-effect and out-effect composition object.
        /// </summary>
        public void ChangeObjectRef(IesDisplaySet startDisplaySet, SortedDictionary<UInt16, UInt16> changedIds)
        {
            UInt16 NewRef;
            foreach (Page Page in startDisplaySet.Interactive.InterData.Pages)
            {
                foreach (BOG BOG in Page.BOGs)
                    foreach (Button Button in BOG.Buttons)
                    {
                        if (changedIds.TryGetValue(Button.Normal_start_object_id_ref, out NewRef)) Button.Normal_start_object_id_ref = NewRef;
                        if (changedIds.TryGetValue(Button.Normal_end_object_id_ref, out NewRef)) Button.Normal_end_object_id_ref = NewRef;
                        if (changedIds.TryGetValue(Button.Selected_start_object_id_ref, out NewRef)) Button.Selected_start_object_id_ref = NewRef;
                        if (changedIds.TryGetValue(Button.Selected_end_object_id_ref, out NewRef)) Button.Selected_end_object_id_ref = NewRef;
                        if (changedIds.TryGetValue(Button.Activated_start_object_id_ref, out NewRef)) Button.Activated_start_object_id_ref = NewRef;
                        if (changedIds.TryGetValue(Button.Activated_end_object_id_ref, out NewRef)) Button.Activated_end_object_id_ref = NewRef;
                    }
                foreach (Effect Effect in Page.InEffects.Effects)
                    foreach (CompositionObject CompositionObject in Effect.Objects)
                        if (changedIds.TryGetValue(CompositionObject.ObjectIdRef, out NewRef)) CompositionObject.ObjectIdRef = NewRef;
                foreach (Effect Effect in Page.OutEffects.Effects)
                    foreach (CompositionObject CompositionObject in Effect.Objects)
                        if (changedIds.TryGetValue(CompositionObject.ObjectIdRef, out NewRef)) CompositionObject.ObjectIdRef = NewRef;
            }
        }
        #endregion
        #region DataBase interfaces
        //Получение последовательности кадров, dispay set's которых должны будут вызываться во время этого dispay set'а
        private IesDisplaySet[] GetDisplaySetsFromNormalCase(IesDisplaySet start)
        {
            // A display set that is not Normal is searched on its own.
            if (start.Interactive.Composition.State != CompositionState.Normal)
                return new IesDisplaySet[] { start };
            //Начало Normal Case.
            List<IesDisplaySet> ret = new List<IesDisplaySet>();
            bool OnceHave = false;
            // Walks backward from the last display set. Once start is found, it is added first,
            // and each earlier set is then added, nearest first. The walk stops after adding the
            // first earlier set that is not Normal.
            for (int i = DisplaySets.Length - 1; i >= 0; i--)
            {
                if (OnceHave)
                {
                    ret.Add(DisplaySets[i]);
                    if (DisplaySets[i].Interactive.Composition.State != CompositionState.Normal)
                        return ret.ToArray();
                }
                // This test comes after the OnceHave block, so start is not added twice in the
                // iteration that finds it.
                if (DisplaySets[i] == start)
                {
                    ret.Add(DisplaySets[i]);
                    OnceHave = true;
                }
            }
            // Reached when start is not in DisplaySets or no earlier set is non-Normal. Callers
            // treat this as nothing found.
            return null;
        }
        //Целая способность интерфейса не обращать внимание на номера сегментов.
        public PaletteSegment GetPaletteByID(IesDisplaySet DisplaySet, byte ID)
        {
            // Searches the set itself first, then earlier ones nearest first, and returns the
            // first palette with this ID. Returns null when no set in the sequence holds it.
            IesDisplaySet[] Sets = GetDisplaySetsFromNormalCase(DisplaySet);
            if (Sets != null)
                foreach (IesDisplaySet DSet in Sets)
                {
                    PaletteSegment Test = DSet.GetPaletteByID(ID);
                    if (Test != null)
                    {
                        return Test;
                    }
                }
            return null;
        }
        //Непосредственная работа с базами данных.
        public ObjectSegment GetObjectByID(IesDisplaySet DisplaySet, UInt16 ID)
        {
            // Same search order as GetPaletteByID, for object segments.
            IesDisplaySet[] Sets = GetDisplaySetsFromNormalCase(DisplaySet);
            if (Sets != null)
                foreach (IesDisplaySet DSet in Sets)
                {
                    ObjectSegment Test = DSet.GetObjectByID(ID);
                    if (Test != null)
                    {
                        return Test;
                    }
                }
            return null;
        }
        #endregion
    }
}
