/*
 * Paints the scheduler table: a filled cell with a grey border and the selection frame.
 */
using System.Drawing;

namespace Cyleno.Common.UI.Controls.Scheduler
{
   public class Render
   {
      public void DrawCell(Graphics g, int x, int y, Color color)
      {
         using (Brush brush = new SolidBrush(color))
         {
            g.FillRectangle(brush, x, y, SchedulerCtrl.CellWidth, SchedulerCtrl.CellHeight);
         }
         g.DrawRectangle(Pens.Gray, x, y, SchedulerCtrl.CellWidth, SchedulerCtrl.CellHeight);
      }

      public void DrawSelection(Graphics g, Rectangle rect, Pen pen)
      {
         g.DrawRectangle(pen, rect);
      }
   }
}
