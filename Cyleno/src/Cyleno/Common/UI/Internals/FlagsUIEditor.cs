/*
 * Lets a property grid edit an enum flag value through a drop-down checked list built by
 * FlagsEditorControl.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Cyleno.Common.UI.Internals
{
	/// <summary>
	/// A simple UI Type Editor that allows modification of enum bit flag properties.
	/// </summary>
	internal class FlagsUIEditor : UITypeEditor
	{
		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		public FlagsUIEditor() 
		{
		}

		/// <summary>
		/// DropDownControl blocks until the drop-down closes. The control's comma-separated names
		/// are then parsed back into the property's enum type, and "0" gives the zero value when
		/// nothing is checked.
		/// </summary>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) 
		{
			IWindowsFormsEditorService service = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			using (FlagsEditorControl control = new FlagsEditorControl(value))
			{
				service.DropDownControl(control);

				return Enum.Parse(value.GetType(), control.Flags);
			}
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) 
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override bool GetPaintValueSupported(ITypeDescriptorContext context) 
		{
			return false;
		}
	}
}
