/*
 * Shows a question dialog with one to three caller-defined answer buttons, an optional icon and an
 * optional "do not show again" checkbox, and reports which answer was picked. The constructor
 * fills the controls from the settings, stores the cancel answer as the default and then resizes
 * the form to fit the text. Each visible button keeps its AnswerButton in Tag, so one click
 * handler can record the chosen answer and close the form.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Cyleno.Common.UI
{
    using Internals;

    public class QuestionForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button m_btn3;
		private System.Windows.Forms.Button m_btn2;
		private System.Windows.Forms.Label m_lblText;
		private System.Windows.Forms.PictureBox m_img;
		private System.Windows.Forms.Panel m_pnlMain;
		private System.Windows.Forms.Button m_btn1;
		private System.Windows.Forms.CheckBox m_chkDoNotShow;

		/// <summary>
		/// Starts as the cancel answer and is replaced only by a button click, so closing the
		/// window any other way returns the cancel answer.
		/// </summary>
		private Answer m_curAnswer;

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

	    #region Windows Form Designer generated code
	    /// <summary>
	    /// Required method for Designer support - do not modify
	    /// the contents of this method with the code editor.
	    /// </summary>
	    private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QuestionForm));
			this.m_btn3 = new System.Windows.Forms.Button();
			this.m_btn2 = new System.Windows.Forms.Button();
			this.m_lblText = new System.Windows.Forms.Label();
			this.m_img = new System.Windows.Forms.PictureBox();
			this.m_pnlMain = new System.Windows.Forms.Panel();
			this.m_btn1 = new System.Windows.Forms.Button();
			this.m_chkDoNotShow = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.m_img)).BeginInit();
			this.m_pnlMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_btn3
			// 
			this.m_btn3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btn3.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btn3.Location = new System.Drawing.Point(213, 55);
			this.m_btn3.MinimumSize = new System.Drawing.Size(75, 23);
			this.m_btn3.Name = "m_btn3";
			this.m_btn3.Size = new System.Drawing.Size(75, 23);
			this.m_btn3.TabIndex = 7;
			this.m_btn3.UseVisualStyleBackColor = true;
			this.m_btn3.Visible = false;
			this.m_btn3.Click += new System.EventHandler(this.m_btn_Click);
			// 
			// m_btn2
			// 
			this.m_btn2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btn2.Location = new System.Drawing.Point(132, 55);
			this.m_btn2.MinimumSize = new System.Drawing.Size(75, 23);
			this.m_btn2.Name = "m_btn2";
			this.m_btn2.Size = new System.Drawing.Size(75, 23);
			this.m_btn2.TabIndex = 5;
			this.m_btn2.UseVisualStyleBackColor = true;
			this.m_btn2.Visible = false;
			this.m_btn2.Click += new System.EventHandler(this.m_btn_Click);
			// 
			// m_lblText
			// 
			this.m_lblText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.m_lblText.Location = new System.Drawing.Point(38, 0);
			this.m_lblText.Name = "m_lblText";
			this.m_lblText.Size = new System.Drawing.Size(250, 52);
			this.m_lblText.TabIndex = 5;
			// 
			// m_img
			// 
			this.m_img.Location = new System.Drawing.Point(0, 3);
			this.m_img.Name = "m_img";
			this.m_img.Size = new System.Drawing.Size(32, 32);
			this.m_img.TabIndex = 4;
			this.m_img.TabStop = false;
			// 
			// m_pnlMain
			// 
			this.m_pnlMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.m_pnlMain.Controls.Add(this.m_btn1);
			this.m_pnlMain.Controls.Add(this.m_img);
			this.m_pnlMain.Controls.Add(this.m_btn3);
			this.m_pnlMain.Controls.Add(this.m_lblText);
			this.m_pnlMain.Controls.Add(this.m_btn2);
			this.m_pnlMain.Location = new System.Drawing.Point(12, 12);
			this.m_pnlMain.Name = "m_pnlMain";
			this.m_pnlMain.Size = new System.Drawing.Size(288, 78);
			this.m_pnlMain.TabIndex = 8;
			// 
			// m_btn1
			// 
			this.m_btn1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btn1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btn1.Location = new System.Drawing.Point(51, 55);
			this.m_btn1.MinimumSize = new System.Drawing.Size(75, 23);
			this.m_btn1.Name = "m_btn1";
			this.m_btn1.Size = new System.Drawing.Size(75, 23);
			this.m_btn1.TabIndex = 3;
			this.m_btn1.UseVisualStyleBackColor = true;
			this.m_btn1.Visible = false;
			this.m_btn1.Click += new System.EventHandler(this.m_btn_Click);
			// 
			// m_chkDoNotShow
			// 
			this.m_chkDoNotShow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.m_chkDoNotShow.AutoSize = true;
			this.m_chkDoNotShow.Location = new System.Drawing.Point(12, 75);
			this.m_chkDoNotShow.Name = "m_chkDoNotShow";
			this.m_chkDoNotShow.Size = new System.Drawing.Size(165, 17);
			this.m_chkDoNotShow.TabIndex = 9;
			this.m_chkDoNotShow.Text = "&Do not show this dialog again";
			this.m_chkDoNotShow.UseVisualStyleBackColor = true;
			this.m_chkDoNotShow.Visible = false;
			// 
			// QuestionForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.m_btn3;
			this.ClientSize = new System.Drawing.Size(308, 98);
			this.Controls.Add(this.m_chkDoNotShow);
			this.Controls.Add(this.m_pnlMain);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(314, 130);
			this.Name = "QuestionForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			((System.ComponentModel.ISupportInitialize)(this.m_img)).EndInit();
			this.m_pnlMain.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		public QuestionForm()
		{
			InitializeComponent();
		}

		public QuestionForm(QuestionFormSettings formSettings, Answer cancelAnswer) : this()
		{
			m_lblText.Text = formSettings.Text;
			Text = formSettings.Caption;

			InitButtons(formSettings.AnswerButtons);
			InitCheckbox(formSettings.DoNotAskOption);
			m_img.Image = GetImage(formSettings.IconType);

			m_curAnswer = cancelAnswer;

			using (m_lblText.CreateGraphics())
			{
				// Picks the longest line by character count, not by measured width, and measures
				// only that line.
				string max = string.Empty;
				// RemoveEmptyEntries drops the empty piece between "\r" and "\n", so a CRLF break
				// counts as one line.
				string[] arrLines = formSettings.Text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string line in arrLines)
				{
					if (line.Length > max.Length)
					{
						max = line;
					}
				}

				SizeF textSize = TextSizeHelper.GetTextSize(max, m_lblText);
                Size labelSize = new Size((int)textSize.Width + 15, (int)(textSize.Height * arrLines.Length));
				int dx = labelSize.Width - m_lblText.Width;
				// The form only ever widens here, while the height is adjusted both up and down.
				if (dx > 0)
				{
					this.Width += dx;
				}
				int dy = labelSize.Height - m_lblText.Height;
				Height += dy;
			}
		}

		public Answer Answer
		{
			get { return m_curAnswer; }
		}

		/// <summary>
		/// Hides Form.ShowDialog so callers get the Answer instead of a DialogResult.
		/// </summary>
		public Answer ShowDialog()
		{
			base.ShowDialog();

			return m_curAnswer;
		}

		public bool DoNotShowDialogAgain
		{
			get { return m_chkDoNotShow.Checked; }
		}

		#region Init: buttons, checkbox, and icon
		private void InitCheckbox(QuestionFormSettings.DoNotAskOptionInfo info)
		{
			if (info.Visible)
			{
				// The panel is anchored on all sides, so shrinking it and then growing the form by
				// the same 18 px leaves the panel's size unchanged and opens a strip below it for
				// the checkbox.
				m_pnlMain.Height -= 18;
				Height += 18;
			}

			m_chkDoNotShow.Visible = info.Visible;
		}

		private void InitButtons(List<AnswerButton> buttons)
		{
			// Fills buttons from the right, so the last answer always lands on m_btn3, the form's
			// CancelButton. A count of zero or more than three throws.
			switch (buttons.Count)
			{
				case 3:
					InitButton(m_btn1, buttons[0]);
					InitButton(m_btn2, buttons[1]);
					InitButton(m_btn3, buttons[2]);
					break;
				case 2:
					InitButton(m_btn2, buttons[0]);
					InitButton(m_btn3, buttons[1]);
					break;
				case 1:
					InitButton(m_btn3, buttons[0]);
					break;
				default:
					throw new ArgumentException("buttons.Count");
			}

			// Lays the buttons out right to left, 6 px apart. For example, a 288-px panel with an
			// 80-px m_btn3 puts it at 208, and a 60-px m_btn2 then goes at 142.
			m_btn3.Left = m_pnlMain.Width - m_btn3.Width;
			m_btn2.Left = m_btn3.Left - m_btn2.Width - 6;
			m_btn1.Left = m_btn2.Left - m_btn1.Width - 6;
		}

		private void InitButton(Button ctrlButton, AnswerButton button)
		{
			ctrlButton.Visible = true;
			ctrlButton.Tag = button;
			ctrlButton.Text = button.Text;
            // Sizes the button to its text plus 15 px, and the 75-px MinimumSize keeps short
            // captions from shrinking it further.
            ctrlButton.Width = (int)TextSizeHelper.GetTextSize(button.Text, ctrlButton).Width + 15;
		}

		private Image GetImage(MessageBoxIcon iconType)
		{
			Icon ico = null;
			switch (iconType)
			{
				case MessageBoxIcon.Error:
					ico = SystemIcons.Error;
					break;
				case MessageBoxIcon.Warning:
					ico = SystemIcons.Exclamation;
					break;
				case MessageBoxIcon.Information:
					ico = SystemIcons.Information;
					break;
				case MessageBoxIcon.Question:
					ico = SystemIcons.Question;
					break;
            } // switch

			if (ico != null)
			{
				return ico.ToBitmap();
			}

			// Any other icon type, such as None, leaves the picture box empty.
			return null;
		}
		#endregion

		private void m_btn_Click(object sender, EventArgs e)
		{
			AnswerButton answerButton = (AnswerButton)((Button)sender).Tag;
            m_curAnswer = answerButton.Answer;
			Close();
		}
	}
}
