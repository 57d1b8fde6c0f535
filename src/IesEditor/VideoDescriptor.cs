/*
 * Holds a video format for editing in a property grid, filled from five bytes: 16-bit width,
 * 16-bit height, a 4-bit frame-rate code and 4 discarded bits. Subscribers to FrameRateChange hear
 * only about real frame-rate changes, whether these come from Demux or from the grid.
 */
using System;
using System.Xml.Serialization;
using System.Reflection;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Muxer.ObjectEditorAttributes;


namespace IesEditor
{
    [TypeConverter(typeof(PropertySorter))]    
    public class VideoDescriptor : FilterablePropertyBase
    {
        private UInt16 m_Width = 1920;
        private UInt16 m_Height = 1080;
        private FrameRate m_FrameRate = FrameRate.fr23_97;

        public VideoDescriptor Demux(BitReader br)
        {
            Width = (UInt16)br.GetBits(16);
            Height = (UInt16)br.GetBits(16);
            FrameRate = (FrameRate)br.GetBits(4);
            // The low 4 bits are read only to keep the reader byte-aligned.
            br.GetBits(4);

            return this;
        }

        /// <summary>
        /// Only the three format fields are compared; Caption is ignored.
        /// </summary>
        public bool IsEquivalent(VideoDescriptor value)
        {
            return ( Width == value.Width && Height == value.Height && FrameRate == value.FrameRate);
        }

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
        public UInt16 Width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        [PropertyOrder(20), XmlAttribute]
        public UInt16 Height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        private EventHandler FrameRateChangeHandler;
        public event EventHandler FrameRateChange
        {
            // The accessors lock on the instance, so subscribing from several threads does not
            // lose handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                FrameRateChangeHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                FrameRateChangeHandler -= value;
            }
        }
        [DisplayName("Frame Rate"), PropertyOrder(30), XmlAttribute]
        [TypeConverter(typeof(EnumTypeConverter))]
        public FrameRate FrameRate
        {
            get { return m_FrameRate; }
            set
            {
                // Undefined codes and unchanged values are ignored without raising the event, so
                // Demux with an unknown code keeps the previous rate, fr23_97 on a new object.
                if (Enum.IsDefined(this.m_FrameRate.GetType(),value)
                    && m_FrameRate != value)
                {
                    m_FrameRate = value; 
                    if (FrameRateChangeHandler != null) FrameRateChangeHandler(this, EventArgs.Empty);
                }
            }
        }
    }
}
