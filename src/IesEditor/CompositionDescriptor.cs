/*
 * Holds a composition number and state for a property grid, filled from three bytes: a 16-bit
 * Number, a 2-bit State and 6 discarded bits.
 */
using System;
using System.ComponentModel;
using Muxer.ObjectEditorAttributes;
using System.Xml.Serialization;

namespace IesEditor
{
    [TypeConverter(typeof(PropertySorter))]
    public class CompositionDescriptor : FilterablePropertyBase
    {
        private UInt16 m_Number;
        private CompositionState m_State = CompositionState.EpochStart;

        public CompositionDescriptor Demux(BitReader br)
        {
            Number = (UInt16)br.GetBits(16);
            // Any 2-bit code is stored as is; unlike FrameRate, State has no Enum.IsDefined check.
            State = (CompositionState)br.GetBits(2);
            br.GetBits(6);
            
            return this;
        }

        /// <summary>
        /// Hides Caption from the grid while still reaching the base setter that renames the tree
        /// node.
        /// </summary>
        [Browsable(false)]
        public override string Caption
        {
            get
            {
                return base.Caption;
            }
            set
            {
                base.Caption = value;
            }
        }
        [PropertyOrder(10), XmlAttribute]
        public UInt16 Number
        {
            get { return m_Number; }
            set { m_Number = value; }
        }

        [PropertyOrder(20), XmlAttribute]
        [TypeConverter(typeof(EnumTypeConverter))]
        public CompositionState State
        {
            get { return m_State; }
            set { m_State = value; }
        }
    }
}
