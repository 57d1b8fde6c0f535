/*
 * Opening the editor passes the current object ID and the edited instance to Ies's static lookup
 * event, then edits as the base editor does.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;

namespace IesEditor
{
	public class ObjectIDEditor : UITypeEditor
	{
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			Ies.OnFindObjectIDEventCall((UInt16)value, context.Instance);
			return base.EditValue(context, provider, value);
		}
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return context != null ? UITypeEditorEditStyle.Modal : base.GetEditStyle(context);
		}
	}
}
