/*
 * A row or column of PushButtons. It keeps the pushed buttons in SelectedButtons and raises
 * PushStateChanged whenever a button's state changes; PushRange pushes the buttons between two
 * of them and pops the others, raising the event once.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Cyleno.Common.UI.Controls.Scheduler
{
   public class PushButtonsPanel : Panel
   {
      private List<PushButton> m_selected = new List<PushButton>();
      private bool m_updating;

      public event EventHandler PushStateChanged;

      /// <summary>
      /// A panel taller than wide lays its buttons out from top to bottom.
      /// </summary>
      public bool IsVertical
      { get { return Height > Width; } }

      public List<PushButton> SelectedButtons
      { get { return m_selected; } }

      internal void PushRange(PushButton first, PushButton last)
      {
         int from = Position(first), to = Position(last);
         int min = Math.Min(from, to), max = Math.Max(from, to);

         m_updating = true;
         foreach (Control c in Controls)
         {
            PushButton btn = c as PushButton;
            if (btn != null)
            {
               btn.Pushed = Position(btn) >= min && Position(btn) <= max;
            }
         }
         m_updating = false;

         Button_PushStateChanged(this, EventArgs.Empty);
      }

      private int Position(PushButton btn)
      {
         return IsVertical ? btn.Top : btn.Left;
      }

      protected override void OnControlAdded(ControlEventArgs e)
      {
         base.OnControlAdded(e);
         PushButton btn = e.Control as PushButton;
         if (btn != null)
         {
            btn.PushStateChanged += new EventHandler(Button_PushStateChanged);
         }
      }

      private void Button_PushStateChanged(object sender, EventArgs e)
      {
         if (m_updating)
         {
            return;
         }

         m_selected.Clear();
         foreach (Control c in Controls)
         {
            PushButton btn = c as PushButton;
            if (btn != null && btn.Pushed)
            {
               m_selected.Add(btn);
            }
         }

         if (PushStateChanged != null)
         {
            PushStateChanged(this, EventArgs.Empty);
         }
      }
   }
}
