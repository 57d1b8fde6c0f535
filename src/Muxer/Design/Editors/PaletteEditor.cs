/*
 * Drop-down list for a palette id ref: the palettes of the display set the edited object belongs
 * to. The display set is the one whose Interactive is the Tag of the node just below the Ies node
 * on the edited object's treeNode path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using IesEditor;
using Muxer.ObjectEditorAttributes;

namespace Muxer.Design.Editors
{
	public class PaletteEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			if (edSvc == null) return value;

			List<byte> ids = new List<byte>();
			ListBox list = new ListBox();
			TreeNode node = ((FilterablePropertyBase)context.Instance).treeNode;
			while (node != null && node.Parent != null && !(node.Parent.Tag is Ies)) node = node.Parent;
			if (node != null && node.Parent != null)
				foreach (IesDisplaySet displaySet in ((Ies)node.Parent.Tag).DisplaySets)
					if (displaySet.Interactive == node.Tag)
						foreach (PaletteSegment palette in displaySet.Palettes)
						{
							list.Items.Add(palette.PaletteID + " (" + palette.Caption + ")");
							ids.Add(palette.PaletteID);
						}
			list.SelectedIndex = ids.IndexOf((byte)value);
			list.Click += delegate { edSvc.CloseDropDown(); };
			edSvc.DropDownControl(list);
			if (list.SelectedIndex < 0) return value;
			return ids[list.SelectedIndex];
		}
	}
}
