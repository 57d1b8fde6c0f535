/*
 * Picks a background Bitmap from an image file through an OpenFileDialog; a cancelled dialog
 * keeps the old value.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Muxer.Design.Editors
{
	public class BackgroundImageEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = "Images (*.png;*.bmp;*.gif;*.jpg;*.tif)|*.png;*.bmp;*.gif;*.jpg;*.jpeg;*.tif;*.tiff|All files (*.*)|*.*";
				if (dialog.ShowDialog() != DialogResult.OK) return value;
				return new Bitmap(dialog.FileName);
			}
		}
	}
}
