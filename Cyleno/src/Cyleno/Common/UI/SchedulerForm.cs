/*
 * Fixed dialog around a SchedulerCtrl. The constructor hands the given ScheduleInfo to the
 * control. OK and Cancel close the dialog with their DialogResult and also answer Enter and
 * Escape, and the caller then reads ScheduleInfo back from the control.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Cyleno.Common.UI.Controls.Scheduler;

namespace Cyleno.Common.UI
{
    public class SchedulerForm : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Cyleno.Common.UI.Controls.Scheduler.SchedulerCtrl m_ctrlScheduler;
        private Button m_btnOk;
        private Button m_btnCancel;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_ctrlScheduler = new Cyleno.Common.UI.Controls.Scheduler.SchedulerCtrl();
            this.m_btnOk = new System.Windows.Forms.Button();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_ctrlScheduler
            // 
            this.m_ctrlScheduler.CurrentCellType = null;
            this.m_ctrlScheduler.Location = new System.Drawing.Point(12, 12);
            this.m_ctrlScheduler.MinimumSize = new System.Drawing.Size(438, 277);
            this.m_ctrlScheduler.Name = "m_ctrlScheduler";
            this.m_ctrlScheduler.Size = new System.Drawing.Size(438, 277);
            this.m_ctrlScheduler.TabIndex = 0;
            // 
            // m_btnOk
            // 
            this.m_btnOk.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.m_btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOk.Location = new System.Drawing.Point(375, 225);
            this.m_btnOk.Name = "m_btnOk";
            this.m_btnOk.Size = new System.Drawing.Size(75, 22);
            this.m_btnOk.TabIndex = 1;
            this.m_btnOk.Text = "OK";
            this.m_btnOk.UseVisualStyleBackColor = true;
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.Location = new System.Drawing.Point(375, 253);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new System.Drawing.Size(75, 22);
            this.m_btnCancel.TabIndex = 2;
            this.m_btnCancel.Text = "Cancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            // 
            // SchedulerForm
            // 
            this.AcceptButton = this.m_btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new System.Drawing.Size(462, 287);
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_btnOk);
            this.Controls.Add(this.m_ctrlScheduler);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SchedulerForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Time Periods";
            this.ResumeLayout(false);

        }

        #endregion

        public SchedulerForm( ScheduleInfo info)
        {
            // The control exists only after InitializeComponent has run, so the info can be
            // assigned only after it.
            InitializeComponent();
            m_ctrlScheduler.ScheduleInfo = info;
        }

        public ScheduleInfo ScheduleInfo
        {
            get
            {
                // Returns whatever the control holds now, whether the dialog was accepted or
                // cancelled, so a caller should check DialogResult before using it.
                return m_ctrlScheduler.ScheduleInfo;
            }
        }
    }
}
