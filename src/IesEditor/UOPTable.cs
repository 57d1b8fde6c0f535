/*
 * Holds one flag per user operation from a fixed 64-bit mask table and shows the flags as a flat
 * list of check boxes in a property grid. Demux reads the table in one pass from a BitReader. It
 * drops the bit positions that carry no flag and stores each remaining bit as a bool through its
 * property. Each flag lives in its own backing field, and no other state is kept. The tree-node
 * members make the table a leaf that cannot be added to, deleted, copied or pasted, so it is
 * edited only through its properties.
 */
using Muxer.ObjectEditorAttributes;
using System.ComponentModel;

namespace IesEditor
{
    /// <summary>
    /// PropertySorter orders the grid by the PropertyOrder values below, and those values rise in
    /// the same order as the bits in the stream.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    public class UOPTable : FilterablePropertyBase, ITreeNode
    {
        /// <summary>
        /// Each field backs exactly one property below; Demux and the property grid both write it
        /// through that property.
        /// </summary>
        private bool chapter_search_maskField;

        private bool time_search_maskField;

        private bool skip_to_next_point_maskField;

        private bool skip_back_to_previous_point_maskField;

        private bool stop_maskField;

        private bool pause_on_maskField;

        private bool still_off_maskField;

        private bool forward_play_maskField;

        private bool backward_play_maskField;

        private bool resume_maskField;

        private bool move_up_selected_button_maskField;

        private bool move_down_selected_button_maskField;

        private bool move_left_selected_button_maskField;

        private bool move_right_selected_button_maskField;

        private bool select_button_maskField;

        private bool activate_button_maskField;

        private bool select_button_and_activate_maskField;

        private bool primary_audio_stream_number_change_maskField;

        private bool angle_number_change_maskField;

        private bool popup_on_maskField;

        private bool popup_off_maskField;

        private bool pG_textST_enable_disable_maskField;

        private bool pG_textST_stream_number_change_maskField;

        private bool secondary_video_enable_disable_maskField;

        private bool secondary_video_stream_number_change_maskField;

        private bool secondary_audio_enable_disable_maskField;

        private bool secondary_audio_stream_number_change_maskField;

        private bool piP_PG_textST_stream_number_change_maskField;

        /// <summary>
        /// Consumes exactly 64 bits: 2 dropped, then 32 single-bit reads (28 kept, 4 dropped), then
        /// a final 30 dropped. The caller must leave br at the start of the table; on return br
        /// sits just past it, ready for the next field.
        /// </summary>
        public void Demux(BitReader br)
        {
            // The two leading bits carry no flag; skipping them makes chapter search bit index 2,
            // counting from 0.
            br.GetBits(2);
            chapter_search_mask = br.GetBits(1) == 1;
            time_search_mask = br.GetBits(1) == 1;
            skip_to_next_point_mask = br.GetBits(1) == 1;
            skip_back_to_previous_point_mask = br.GetBits(1) == 1;
            // Bit 6 is dropped, which is why stop_mask (bit 7) has order 80 and no property has
            // order 70.
            br.GetBits(1);
            stop_mask = br.GetBits(1) == 1;
            pause_on_mask = br.GetBits(1) == 1;
            // Bit 9 is dropped, so order 100 is left unused.
            br.GetBits(1);
            still_off_mask = br.GetBits(1) == 1;
            forward_play_mask = br.GetBits(1) == 1;
            backward_play_mask = br.GetBits(1) == 1;
            resume_mask = br.GetBits(1) == 1;
            move_up_selected_button_mask = br.GetBits(1) == 1;
            move_down_selected_button_mask = br.GetBits(1) == 1;
            move_left_selected_button_mask = br.GetBits(1) == 1;
            move_right_selected_button_mask = br.GetBits(1) == 1;
            select_button_mask = br.GetBits(1) == 1;
            activate_button_mask = br.GetBits(1) == 1;
            select_button_and_activate_mask = br.GetBits(1) == 1;
            primary_audio_stream_number_change_mask = br.GetBits(1) == 1;
            // Bit 22 is dropped, so order 230 is left unused.
            br.GetBits(1);
            angle_number_change_mask = br.GetBits(1) == 1;
            popup_on_mask = br.GetBits(1) == 1;
            popup_off_mask = br.GetBits(1) == 1;
            PG_textST_enable_disable_mask = br.GetBits(1) == 1;
            PG_textST_stream_number_change_mask = br.GetBits(1) == 1;
            secondary_video_enable_disable_mask = br.GetBits(1) == 1;
            secondary_video_stream_number_change_mask = br.GetBits(1) == 1;
            secondary_audio_enable_disable_mask = br.GetBits(1) == 1;
            secondary_audio_stream_number_change_mask = br.GetBits(1) == 1;
            // Bit 32 is dropped, so order 330 is left unused.
            br.GetBits(1);
            PiP_PG_textST_stream_number_change_mask = br.GetBits(1) == 1;
            // The trailing 30 bits bring the total to 64; leaving them unread would make the next
            // read start inside the table.
            br.GetBits(30);
        }

        /// <summary>
        /// Overridden only to add Browsable(false). Get and set pass straight to the base, so the
        /// caption stays out of the grid without changing its value handling.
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

        /// <summary>
        /// The table has no child nodes, so this is always null.
        /// </summary>
        [Browsable(false)]
        public TreeNodeClass[] ChildNodes
        {
            get
            {
                return null;
            }
        }

        #region Property modifier methods

        /// <summary>
        /// Nothing can be added under this node, so there is no add list.
        /// </summary>
        public AddItem[] AddList()
        {
            return null;
        }

        /// <summary>
        /// Fixed at false, unlike CompositionObject and Effect, which both return true.
        /// </summary>
        [Browsable(false)]
        public bool CanDelete
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// With no children there is nothing to remove, so every call returns false.
        /// </summary>
        public bool Delete(object child)
        {
            return false;
        }

        /// <summary>
        /// Copying is switched off, so CopyText, CanPaste and Paste below return fixed values and
        /// touch no state.
        /// </summary>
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
        /// -1 signals that nothing was pasted, the same failure value the other nodes' Paste
        /// methods return.
        /// </summary>
        public int Paste(string xml)
        {
            return -1;
        }
        #endregion

        /// <summary>
        /// Bit 2 of the table. For every flag, PropertyOrder is (bit index + 1) × 10; bit 2 gives
        /// 30, so the grid lists flags in stream order and dropped bits leave gaps.
        /// </summary>
        [DisplayName("Chapter Search")]
        [PropertyOrder(30)]
        public bool chapter_search_mask
        {
            get
            {
                return this.chapter_search_maskField;
            }
            set
            {
                this.chapter_search_maskField = value;
            }
        }


        /// <summary>
        /// Bit 3, order 40.
        /// </summary>
        [DisplayName("Time Search")]
        [PropertyOrder(40)]
        public bool time_search_mask
        {
            get
            {
                return this.time_search_maskField;
            }
            set
            {
                this.time_search_maskField = value;
            }
        }

        /// <summary>
        /// Bit 4, order 50.
        /// </summary>
        [PropertyOrder(50)]
        [DisplayName("Skip to Next Point")]
        public bool skip_to_next_point_mask
        {
            get
            {
                return this.skip_to_next_point_maskField;
            }
            set
            {
                this.skip_to_next_point_maskField = value;
            }
        }

        /// <summary>
        /// Bit 5, order 60.
        /// </summary>
        [DisplayName("Skip Back to Previous Point")]
        [PropertyOrder(60)]
        public bool skip_back_to_previous_point_mask
        {
            get
            {
                return this.skip_back_to_previous_point_maskField;
            }
            set
            {
                this.skip_back_to_previous_point_maskField = value;
            }
        }

        /// <summary>
        /// Bit 7, order 80.
        /// </summary>
        [PropertyOrder(80)]
        [DisplayName("Stop")]
        public bool stop_mask
        {
            get
            {
                return this.stop_maskField;
            }
            set
            {
                this.stop_maskField = value;
            }
        }

        /// <summary>
        /// Bit 8, order 90.
        /// </summary>
        [DisplayName("Pause On")]
        [PropertyOrder(90)]
        public bool pause_on_mask
        {
            get
            {
                return this.pause_on_maskField;
            }
            set
            {
                this.pause_on_maskField = value;
            }
        }

        /// <summary>
        /// Bit 10, order 110.
        /// </summary>
        [PropertyOrder(110)]
        [DisplayName("Still Off")]
        public bool still_off_mask
        {
            get
            {
                return this.still_off_maskField;
            }
            set
            {
                this.still_off_maskField = value;
            }
        }

        /// <summary>
        /// Bit 11, order 120.
        /// </summary>
        [DisplayName("Forward Play")]
        [PropertyOrder(120)]
        public bool forward_play_mask
        {
            get
            {
                return this.forward_play_maskField;
            }
            set
            {
                this.forward_play_maskField = value;
            }
        }

        /// <summary>
        /// Bit 12, order 130.
        /// </summary>
        [DisplayName("Backward Play")]
        [PropertyOrder(130)]
        public bool backward_play_mask
        {
            get
            {
                return this.backward_play_maskField;
            }
            set
            {
                this.backward_play_maskField = value;
            }
        }

        /// <summary>
        /// Bit 13, order 140.
        /// </summary>
        [PropertyOrder(140)]
        [DisplayName("Resume")]
        public bool resume_mask
        {
            get
            {
                return this.resume_maskField;
            }
            set
            {
                this.resume_maskField = value;
            }
        }

        /// <summary>
        /// Bit 14, order 150.
        /// </summary>
        [DisplayName("Move Up Selected Button")]
        [PropertyOrder(150)]
        public bool move_up_selected_button_mask
        {
            get
            {
                return this.move_up_selected_button_maskField;
            }
            set
            {
                this.move_up_selected_button_maskField = value;
            }
        }

        /// <summary>
        /// Bit 15, order 160.
        /// </summary>
        [DisplayName("Move Down Selected Button")]
        [PropertyOrder(160)]
        public bool move_down_selected_button_mask
        {
            get
            {
                return this.move_down_selected_button_maskField;
            }
            set
            {
                this.move_down_selected_button_maskField = value;
            }
        }

        /// <summary>
        /// Bit 16, order 170.
        /// </summary>
        [DisplayName("Move Left Selected Button")]
        [PropertyOrder(170)]
        public bool move_left_selected_button_mask
        {
            get
            {
                return this.move_left_selected_button_maskField;
            }
            set
            {
                this.move_left_selected_button_maskField = value;
            }
        }

        /// <summary>
        /// Bit 17, order 180.
        /// </summary>
        [DisplayName("Move Right Selected Button")]
        [PropertyOrder(180)]
        public bool move_right_selected_button_mask
        {
            get
            {
                return this.move_right_selected_button_maskField;
            }
            set
            {
                this.move_right_selected_button_maskField = value;
            }
        }

        /// <summary>
        /// Bit 18, order 190.
        /// </summary>
        [PropertyOrder(190)]
        [DisplayName("Select Button")]
        public bool select_button_mask
        {
            get
            {
                return this.select_button_maskField;
            }
            set
            {
                this.select_button_maskField = value;
            }
        }

        /// <summary>
        /// Bit 19, order 200.
        /// </summary>
        [PropertyOrder(200)]
        [DisplayName("Activate Button")]
        public bool activate_button_mask
        {
            get
            {
                return this.activate_button_maskField;
            }
            set
            {
                this.activate_button_maskField = value;
            }
        }

        /// <summary>
        /// Bit 20, order 210.
        /// </summary>
        [DisplayName("Select Button And Activate")]
        [PropertyOrder(210)]
        public bool select_button_and_activate_mask
        {
            get
            {
                return this.select_button_and_activate_maskField;
            }
            set
            {
                this.select_button_and_activate_maskField = value;
            }
        }

        /// <summary>
        /// Bit 21, order 220.
        /// </summary>
        [PropertyOrder(220)]
        [DisplayName("Primary Audio Stream Number Change")]
        public bool primary_audio_stream_number_change_mask
        {
            get
            {
                return this.primary_audio_stream_number_change_maskField;
            }
            set
            {
                this.primary_audio_stream_number_change_maskField = value;
            }
        }

        /// <summary>
        /// Bit 23, order 240.
        /// </summary>
        [DisplayName("Angle Number Change")]
        [PropertyOrder(240)]
        public bool angle_number_change_mask
        {
            get
            {
                return this.angle_number_change_maskField;
            }
            set
            {
                this.angle_number_change_maskField = value;
            }
        }

        /// <summary>
        /// Bit 24, order 250.
        /// </summary>
        [PropertyOrder(250)]
        [DisplayName("Popup On")]
        public bool popup_on_mask
        {
            get
            {
                return this.popup_on_maskField;
            }
            set
            {
                this.popup_on_maskField = value;
            }
        }

        /// <summary>
        /// Bit 25, order 260.
        /// </summary>
        [DisplayName("Popup Off")]
        [PropertyOrder(260)]
        public bool popup_off_mask
        {
            get
            {
                return this.popup_off_maskField;
            }
            set
            {
                this.popup_off_maskField = value;
            }
        }

        /// <summary>
        /// Bit 26, order 270.
        /// </summary>
        [PropertyOrder(270)]
        [DisplayName("PG TextST Enable Disable")]
        public bool PG_textST_enable_disable_mask
        {
            get
            {
                return this.pG_textST_enable_disable_maskField;
            }
            set
            {
                this.pG_textST_enable_disable_maskField = value;
            }
        }

        /// <summary>
        /// Bit 27, order 280.
        /// </summary>
        [DisplayName("PG TextST Stream Number Change")]
        [PropertyOrder(280)]
        public bool PG_textST_stream_number_change_mask
        {
            get
            {
                return this.pG_textST_stream_number_change_maskField;
            }
            set
            {
                this.pG_textST_stream_number_change_maskField = value;
            }
        }

        /// <summary>
        /// Bit 28, order 290.
        /// </summary>
        [DisplayName("Secondary Video Enable Disable")]
        [PropertyOrder(290)]
        public bool secondary_video_enable_disable_mask
        {
            get
            {
                return this.secondary_video_enable_disable_maskField;
            }
            set
            {
                this.secondary_video_enable_disable_maskField = value;
            }
        }

        /// <summary>
        /// Bit 29, order 300.
        /// </summary>
        [DisplayName("Secondary Video Stream Number Change")]
        [PropertyOrder(300)]
        public bool secondary_video_stream_number_change_mask
        {
            get
            {
                return this.secondary_video_stream_number_change_maskField;
            }
            set
            {
                this.secondary_video_stream_number_change_maskField = value;
            }
        }

        /// <summary>
        /// Bit 30, order 310.
        /// </summary>
        [PropertyOrder(310)]
        [DisplayName("Secondary Audio Enable Disable")]
        public bool secondary_audio_enable_disable_mask
        {
            get
            {
                return this.secondary_audio_enable_disable_maskField;
            }
            set
            {
                this.secondary_audio_enable_disable_maskField = value;
            }
        }

        /// <summary>
        /// Bit 31, order 320.
        /// </summary>
        [DisplayName("Secondary Audio Stream Number Change")]
        [PropertyOrder(320)]
        public bool secondary_audio_stream_number_change_mask
        {
            get
            {
                return this.secondary_audio_stream_number_change_maskField;
            }
            set
            {
                this.secondary_audio_stream_number_change_maskField = value;
            }
        }

        /// <summary>
        /// Bit 33, the last kept bit, order 340.
        /// </summary>
        [DisplayName("PiP PG TextST Stream Number Change")]
        [PropertyOrder(340)]
        public bool PiP_PG_textST_stream_number_change_mask
        {
            get
            {
                return this.piP_PG_textST_stream_number_change_maskField;
            }
            set
            {
                this.piP_PG_textST_stream_number_change_maskField = value;
            }
        }
    }
}
