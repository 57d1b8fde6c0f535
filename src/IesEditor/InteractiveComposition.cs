/*
 * Reads the interactive composition from a bit stream and exposes it to the property grid. Demux
 * consumes a leading 24-bit field, two 1-bit model flags, optional time-out stamps and an 8-bit
 * page count, then hands the reader to Page.Demux for each page in turn. InteractiveHeader and
 * ObjectHeader are small helpers that read their parts in sequence from the same reader and report
 * a fixed Size. All reads share one BitReader, so the order of calls is the stream layout.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Xml.Serialization;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.Drawing;
using System.Runtime.InteropServices;
using Muxer.Design.Editors;
using muxer = Muxer.ObjectEditorAttributes;

namespace IesEditor
{
	internal class InteractiveHeader
	{
		private VideoDescriptor m_VideoDescriptor;
		private CompositionDescriptor m_CompositionDescriptor;
		private SequenceDescriptor m_SequenceDescriptor;
		public VideoDescriptor VideoDescriptor
		{
			get { return m_VideoDescriptor; }
			set { m_VideoDescriptor = value; }
		}
		public CompositionDescriptor CompositionDescriptor
		{
			get { return m_CompositionDescriptor; }
			set { m_CompositionDescriptor = value; }
		}
		public SequenceDescriptor SequenceDescriptor
		{
			get { return m_SequenceDescriptor; }
			set { m_SequenceDescriptor = value; }
		}
		public InteractiveHeader Demux(BitReader br)
		{
			// Video, composition and sequence descriptors are read in this order from the shared
			// reader, each starting where the previous one stopped.
			m_VideoDescriptor = new VideoDescriptor().Demux(br);
			m_CompositionDescriptor = new CompositionDescriptor().Demux(br);
			m_SequenceDescriptor = new SequenceDescriptor().Demux(br);
			return this;	
		}
		public int Size
		{
			get
			{
				// A constant; it is not computed from the descriptors that Demux read.
				return 9;
			}
		}
	}
	public class ObjectHeader
	{
		private UInt16 m_ObjectID;
		private byte m_VersionNumber;
		private SequenceDescriptor m_SequenceDescriptor;

		public UInt16 ObjectID
		{
			get { return m_ObjectID; }
			set { m_ObjectID = value; }
		}
		public byte VersionNumber
		{
			get { return m_VersionNumber; }
			set { m_VersionNumber = value; }
		}
		public SequenceDescriptor SequenceDescriptor
		{
			get { return m_SequenceDescriptor; }
			set { m_SequenceDescriptor = value; }
		}

		public ObjectHeader Demux(BitReader br)
		{
			// Reads 16 bits of id and 8 bits of version before the sequence descriptor, and these
			// three reads must stay in this order.
			m_ObjectID = (UInt16) br.GetBits(16);
			m_VersionNumber = (byte) br.GetBits(8);
			m_SequenceDescriptor = new SequenceDescriptor().Demux(br);
			return this;	
		}
		public int Size
		{
			get
			{
				// Also a constant, independent of what Demux consumed.
				return 4;
			}
		}
	}
	
	[TypeConverter(typeof(muxer.PropertySorter))]
	public class InteractiveComposition: muxer.FilterablePropertyBase
	{
		public InteractiveComposition Demux(BitReader br)
		{
			// The first 24 bits are read and thrown away. After the two 1-bit flags, another 6
			// bits are skipped, which completes the byte.
			br.GetBits(24);
			Stream_model = (StreamModel) br.GetBits(1);
			User_interface_model = (UserInterfaceModel) br.GetBits(1);
			br.GetBits(6);
			// Only the multiplexed model carries the two time-outs. Each is 7 skipped bits
			// followed by a 33-bit value, so 40 bits, or 5 bytes, per stamp. For the
			// non-multiplexed model nothing is read here, and both fields keep their earlier
			// values (0 on a new object).
			if (Stream_model == StreamModel.Multiplexed)
			{
				br.GetBits(7);
				Composition_time_out_pts = (UInt64) br.GetBits(33);
				br.GetBits(7);
				Selection_time_out_pts = (UInt64) br.GetBits(33);
			}
			User_time_out_duration = (uint) br.GetBits(24);
			// The (byte) cast keeps the count in the range 0 to 255 before it becomes the array
			// size.
			int num_of_pages = (byte) br.GetBits(8);
			// Resizing to the read count replaces any earlier pages when Demux runs again on the
			// same object.
			Array.Resize<Page>(ref m_Pages, num_of_pages);
			for (int i=0; i<num_of_pages; i++)
			{
				Pages[i] = new Page().Demux(br);
				Pages[i].Caption = "Page#" + (i+1);
			}
			return this;	
		}

		#region Properties
		[Browsable(false)]
		public override string Caption
		{
			get { return base.Caption; }
			set { base.Caption = value; }
		}
		[Muxer.ObjectEditorAttributes.PropertyOrder(10)]
		[TypeConverter(typeof(muxer.EnumTypeConverter))]
		[DisplayName("Stream Model")]
		public StreamModel Stream_model
		{
			get { return m_stream_model; }
			set { m_stream_model = value; }
		}
		public enum StreamModel
		{
			[Description("0 (Multiplexed)")]
			Multiplexed = 0,
			[Description("1 (Non-Multiplexed)")]
			NonMultiplexed = 1
		}
		[Muxer.ObjectEditorAttributes.PropertyOrder(20)]
		[TypeConverter(typeof(muxer.EnumTypeConverter))]
		[DisplayName("User Interface Model")]
		public UserInterfaceModel User_interface_model
		{
			get { return m_user_interface_model; }
			set { m_user_interface_model = value; }
		}
		public enum UserInterfaceModel
		{
			[Description("0 (Always-On)")]
			AlwaysOn = 0,
			[Description("1 (Pop-Up)")]
			PopUp = 1
		}
		[Muxer.ObjectEditorAttributes.PropertyOrder(30)]
		[DisplayName("Composition Time Out Pts")]
		public UInt64 Composition_time_out_pts
		{
			get { return m_composition_time_out_pts; }
			set { m_composition_time_out_pts = value; }
		}
		[Muxer.ObjectEditorAttributes.PropertyOrder(40)]
		[DisplayName("Selection Time Out Pts")]
		public UInt64 Selection_time_out_pts
		{
			get { return m_selection_time_out_pts; }
			set { m_selection_time_out_pts = value; }
		}
		[Muxer.ObjectEditorAttributes.PropertyOrder(50)]
		[DisplayName("User Time Out Duration")]
		public uint User_time_out_duration
		{
			get { return m_user_time_out_duration; }
			set { m_user_time_out_duration = value; }
		}
		[Browsable(false)]
		[Muxer.ObjectEditorAttributes.PropertyOrder(60)]
		public Page[] Pages
		{
			get { return m_Pages; }
			set { m_Pages = value; }
		}
		#endregion
		#region Fields
		/// <summary>
		/// Internal, so code elsewhere in the assembly can use the array directly as well as
		/// through Pages. It starts empty rather than null.
		/// </summary>
		internal Page[] m_Pages = new Page[0];
		private StreamModel m_stream_model;
		private UserInterfaceModel m_user_interface_model;
		private UInt64 m_composition_time_out_pts;
		private UInt64 m_selection_time_out_pts;
		private UInt32 m_user_time_out_duration;
		#endregion
	}
}
