/*
 * A button that stays down while Pushed. Pressing it pushes it; with AutoPop it comes up again
 * when the mouse is released. Inside a PushButtonsPanel, dragging from it pushes the range of
 * buttons up to the one under the cursor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cyleno.Common.UI.Controls.Scheduler
{
   public class PushButton : Button
   {
      private bool m_pushed;
      private bool m_autoPop = true;

      public event EventHandler PushStateChanged;

      public bool AutoPop
      { get { return m_autoPop; } set { m_autoPop = value; } }

      public bool Pushed
      {
         get { return m_pushed; }
         set
         {
            // Assigning the current value returns early, so PushStateChanged fires only on a real
            // change.
            if (m_pushed == value)
            {
               return;
            }

            m_pushed = value;
            if (m_pushed)
            {
               BackColor = SystemColors.ControlDark;
            }
            else
            {
               BackColor = SystemColors.Control;
               // Popping restores the themed background that the dark push colour replaced.
               UseVisualStyleBackColor = true;
            }

            if (PushStateChanged != null)
            {
               PushStateChanged(this, EventArgs.Empty);
            }
         }
      }

      protected override void OnMouseDown(MouseEventArgs e)
      {
         base.OnMouseDown(e);
         if (e.Button == MouseButtons.Left)
         {
            PushButtonsPanel panel = Parent as PushButtonsPanel;
            if (panel != null)
            {
               // In a panel the press goes through PushRange(this, this), which pushes only this
               // button, pops the rest and raises the panel event once.
               panel.PushRange(this, this);
            }
            else
            {
               Pushed = true;
            }
         }
      }

      protected override void OnMouseMove(MouseEventArgs e)
      {
         base.OnMouseMove(e);
         PushButtonsPanel panel = Parent as PushButtonsPanel;
         if (e.Button == MouseButtons.Left && panel != null)
         {
            // e.Location is relative to this button, so it is mapped through screen to panel
            // coordinates to find the button now under the cursor.
            PushButton current = panel.GetChildAtPoint(panel.PointToClient(PointToScreen(e.Location))) as PushButton;
            if (current != null)
            {
               // Each move re-pushes the span from the pressed button to the hovered one and pops
               // all others.
               panel.PushRange(this, current);
            }
         }
      }

      protected override void OnMouseUp(MouseEventArgs e)
      {
         base.OnMouseUp(e);
         if (e.Button == MouseButtons.Left && AutoPop)
         {
            // Only the button that got the press pops here, and its state event lets the panel
            // rebuild its selection.
            Pushed = false;
         }
      }
   }
}
