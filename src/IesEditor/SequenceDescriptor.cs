/*
 * Holds a sequence's first and last flags, read from one byte: the top bit is FirstFlag, the next
 * is LastFlag, and the low 6 bits are discarded.
 */
using System.ComponentModel;
using Muxer.ObjectEditorAttributes;
using System.Xml.Serialization;

namespace IesEditor
{
    [TypeConverter(typeof(PropertySorter))]
    public class SequenceDescriptor : FilterablePropertyBase
    {
        private bool m_FirstFlag;

        public SequenceDescriptor Demux(BitReader br)
        {
            FirstFlag = br.GetBits(1) == 1;
            LastFlag = br.GetBits(1) == 1;
            br.GetBits(6);

            return this;
        }


        [PropertyOrder(10)]
        public bool FirstFlag
        {
            get { return m_FirstFlag; }
            set { m_FirstFlag = value; }
        }

        private bool m_LastFlag;

        [PropertyOrder(20)]
        public bool LastFlag
        {
            get { return m_LastFlag; }
            set { m_LastFlag = value; }
        }
    }
}
