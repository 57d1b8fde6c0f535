/*
 * Drop-down list for a button id ref: "None" (0xFFFF) and every button of the page the edited
 * object belongs to, found by walking up its treeNode to the node whose Tag is a Page.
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
	public class ButtonEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			if (edSvc == null) return value;

			List<UInt16> ids = new List<UInt16>();
			ListBox list = new ListBox();
			list.Items.Add("None");
			ids.Add(0xFFFF);
			TreeNode node = ((FilterablePropertyBase)context.Instance).treeNode;
			while (node != null && !(node.Tag is Page)) node = node.Parent;
			if (node != null)
				foreach (BOG bog in ((Page)node.Tag).BOGs)
					foreach (IesEditor.Button button in bog.Buttons)
					{
						list.Items.Add(button.Button_id + " (" + button.Caption + ")");
						ids.Add(button.Button_id);
					}
			list.SelectedIndex = ids.IndexOf((UInt16)value);
			list.Click += delegate { edSvc.CloseDropDown(); };
			edSvc.DropDownControl(list);
			if (list.SelectedIndex < 0) return value;
			return ids[list.SelectedIndex];
		}
	}
}
