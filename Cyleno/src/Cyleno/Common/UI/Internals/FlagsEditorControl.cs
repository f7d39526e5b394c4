/*
 * Lists every name of an enum type in a checked list, pre-checks the flags present in the given
 * value and returns the checked names as an Enum.Parse-ready string. It shows a tooltip only for
 * item names wider than the list.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Cyleno.Common.UI.Internals
{
	internal class FlagsEditorControl : UserControl 
	{
		private CheckedListBox lstFlags;
		private ToolTip toolTip;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The unboxing cast requires an enum whose underlying type is int.
		/// </summary>
		private int ItemProperty;
		private Array Values;
		private int iTip = -1;

		public FlagsEditorControl(object Item) 
		{
			InitializeComponent();

			ItemProperty = (int) Item;
		
			int intValueStart = 0;

			Values = Enum.GetValues(Item.GetType());

			foreach (string strName in Enum.GetNames(Item.GetType())) 
			{
				// An item is checked when all of its bits are set in the value. For example, with
				// value 5, member 4 gives (5&4)-4 = 0, so it is checked; member 2 gives 0-2 = -2,
				// so it is not. A zero-valued member is always checked.
				lstFlags.Items.Add(strName, !Convert.ToBoolean(((int) Values.GetValue(intValueStart)
					& ItemProperty) - (int) Values.GetValue(intValueStart++)));
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.lstFlags = new System.Windows.Forms.CheckedListBox();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			SuspendLayout();

			lstFlags.BorderStyle = BorderStyle.None;
			lstFlags.CheckOnClick = true;
			lstFlags.Location = new System.Drawing.Point(4, 4);
			lstFlags.Name = "lstFlags";
			lstFlags.Size = new System.Drawing.Size(176, 90);
			lstFlags.TabIndex = 0;
			lstFlags.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lstFlags_MouseMove);

			Controls.AddRange(new Control[] {this.lstFlags});
			Name = "FlagsEditorControl";
			Size = new System.Drawing.Size(184, 116);
			this.Resize += new System.EventHandler(this.FlagsEditorControl_Load);
			this.Load += new EventHandler(this.FlagsEditorControl_Load);

			ResumeLayout(false);
		}

		/// <summary>
		/// Also handles Resize, so the list always fills the whole client area.
		/// </summary>
		private void FlagsEditorControl_Load(object sender, EventArgs e) 
		{
			lstFlags.Left = lstFlags.Top = 0;
			lstFlags.Width = ClientSize.Width;
			lstFlags.Height = ClientSize.Height;
		}

		private void lstFlags_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) 
		{
			int iNow = lstFlags.IndexFromPoint(e.X, e.Y);

			// iTip holds the item whose tooltip is showing, so text is measured only when the
			// pointer moves onto a different item.
			if (iNow != iTip)
			{
				Graphics dc = lstFlags.CreateGraphics();
				try
				{
					// Below the last item IndexFromPoint returns -1 and the indexer throws; the
					// empty catch ignores this.
					object oItem = lstFlags.Items[lstFlags.IndexFromPoint(e.X, e.Y)];
					string s = lstFlags.GetItemText(oItem);
					SizeF sz = dc.MeasureString(s, lstFlags.Font);
					if (sz.Width > lstFlags.DisplayRectangle.Width) 
					{
						iTip = iNow;
						toolTip.SetToolTip(lstFlags, lstFlags.GetItemText(oItem));
					}
					else
					{
						toolTip.RemoveAll();
						iTip = -1;
					}
				}
				catch
				{
				}
				dc.Dispose();
			}
		}

		public string Flags 
		{
			get 
			{
				string Item = "0";
				
				foreach (object objItem in lstFlags.CheckedItems) 
				{
					// Joins the checked names with ", ". For example, Read and Write give "Read,
					// Write", while no checked items leave "0".
					Item = (Item == "0" ? "" : Item) + (Item == "0" ? "" : ", ") + objItem.ToString();
				}
				return Item;
			}
		}
	}
}
