/*
 * Small fixed tool window with a wait cursor, no control box and no taskbar entry, showing "Please
 * wait..." with the caller's message on a new line.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CommonTools
{
   public class PleaseWait : System.Windows.Forms.Form
   {
      private System.ComponentModel.IContainer components;
      private System.Windows.Forms.Form _parentForm;  // Parent form
      private string _message;
      private System.Windows.Forms.Label label1;

      public PleaseWait(string message, System.Windows.Forms.Form form)
      {
         InitializeComponent();
         _parentForm = form;
         _message = message;
         this.label1.Text += "\n" + message;
         // StartPosition is Manual, so this centers the window on the parent form, which must not
         // be null: parent X=100, width 600 and own width 200 give X = 300+100-100 = 300.
         this.Location = new Point(form.Width / 2 + form.Location.X - this.Width/2,form.Height/2+form.Location.Y - this.Height/2);
      }

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
         if( disposing )
         {
            if(components != null)
               components.Dispose();
         }
         base.Dispose( disposing );
      }

      #region Windows Form Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PleaseWait));
         this.label1 = new System.Windows.Forms.Label();
         this.SuspendLayout();
         // 
         // label1
         // 
         this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                     | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.label1.AutoSize = true;
         this.label1.Location = new System.Drawing.Point(59, 22);
         this.label1.Name = "label1";
         this.label1.Size = new System.Drawing.Size(70, 13);
         this.label1.TabIndex = 2;
         this.label1.Text = "Please wait...";
         this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
         // 
         // PleaseWait
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(188, 56);
         this.ControlBox = false;
         this.Controls.Add(this.label1);
         this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
         this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "PleaseWait";
         this.ShowIcon = false;
         this.ShowInTaskbar = false;
         this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
         this.ResumeLayout(false);
         this.PerformLayout();

      }
      #endregion

   }
}
