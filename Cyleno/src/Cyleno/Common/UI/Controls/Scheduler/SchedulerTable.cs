/*
 * Draws a week grid of 7 rows by 24 columns, each cell 10 by 26 pixels, and lets the left mouse
 * button drag out a rectangular selection measured in cells. Cell colours come from the parent
 * SchedulerCtrl. Each selection change passes through SelectRectangle, which sets the control's
 * current cell type, notifies the control and repaints.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cyleno.Common.UI.Controls.Scheduler
{
    public class SchedulerTable: Panel
    {
        private Rectangle m_curSelection;
        private Pen m_selectionPen;
        private Point m_ptStartSelection;

        public SchedulerTable()
        {
            m_curSelection = Rectangle.Empty;
            DoubleBuffered = true;
            m_selectionPen = new Pen(Color.Black, 1f);
        }

        private SchedulerCtrl SchedulerControl
        {
            // The panel must sit directly on a SchedulerCtrl; otherwise this is null and
            // SelectRectangle and painting at run time throw NullReferenceException.
            get { return Parent as SchedulerCtrl; }
        }

        public Rectangle Selection
        {
            get { return m_curSelection; }
        }

        public void SelectRectangle(Rectangle rect)
        {
            SchedulerCtrl control = SchedulerControl;
            m_curSelection = rect;
            // Rectangle.Empty clears the selection and the current cell type. A 1×1 selection at
            // cell (0,0) is not Empty because its size is nonzero.
            CellType cell = (rect == Rectangle.Empty) ? null : control.InternalGetTypeOfCells(m_curSelection);
            control.CurrentCellType = cell;
            control.InternalSelectionChanged();
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Render render = new Render();
            //Draw table
            SchedulerCtrl control = SchedulerControl;
            for (int y = 0; y < SchedulerCtrl.CellCountByVert; y++)
            {
                for (int x = 0; x < SchedulerCtrl.CellCountByHor; x++)
                {
                    // With a Site, as in the designer, cells are drawn white without asking the
                    // control.
                    CellType cell = Site == null ? control.InternalGetTypeOfCell(x, y) : null;
                    render.DrawCell(e.Graphics, x * SchedulerCtrl.CellWidth, y * SchedulerCtrl.CellHeight, cell == null ? Color.White : cell.BackColor );
                }
            }
            //Draw selection
            if (m_curSelection != Rectangle.Empty)
            {
                // Cells are converted to pixels: selection (2,1,3,2) is drawn at (20,26) with size
                // 30×52.
                Rectangle rect = new Rectangle(m_curSelection.Left * SchedulerCtrl.CellWidth, m_curSelection.Top * SchedulerCtrl.CellHeight, m_curSelection.Width * SchedulerCtrl.CellWidth, m_curSelection.Height * SchedulerCtrl.CellHeight);
                render.DrawSelection(e.Graphics, rect, m_selectionPen);
            }

        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }

        private Point ConvertToSafeBoundsPoint(Point pt)
        {
            // Clamps to columns 0–23 and rows 0–6, so dragging past any edge keeps the selection
            // inside the grid.
            pt.X = pt.X < 0 ? 0 : pt.X;
            pt.Y = pt.Y < 0 ? 0 : pt.Y;
            
            pt.X = pt.X >= SchedulerCtrl.CellCountByHor ? SchedulerCtrl.CellCountByHor - 1 : pt.X;
            pt.Y = pt.Y >= SchedulerCtrl.CellCountByVert ? SchedulerCtrl.CellCountByVert - 1 : pt.Y;

            return pt;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                // Integer division maps pixels to cells: a press at (57,60) starts the selection
                // at cell (5,2).
                m_ptStartSelection = ConvertToSafeBoundsPoint(new Point(e.X / SchedulerCtrl.CellWidth, e.Y / SchedulerCtrl.CellHeight));
                SelectRectangle(new Rectangle(m_ptStartSelection, new Size(1,1)));
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.Left)
            {
                Point current = ConvertToSafeBoundsPoint(new Point(e.X / SchedulerCtrl.CellWidth, e.Y / SchedulerCtrl.CellHeight));

                // The rectangle spans both corners inclusively: start (3,1) and current (1,4) give
                // left 1, top 1, width 3 and height 4.
                int left = Math.Min(m_ptStartSelection.X, current.X);
                int top = Math.Min(m_ptStartSelection.Y, current.Y);
                
                Rectangle rect = 
                    new Rectangle(left,
                    top,
                    Math.Max(m_ptStartSelection.X, current.X) - left + 1,
                    Math.Max(m_ptStartSelection.Y, current.Y) - top + 1);

                SelectRectangle(rect);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Left)
            {
                // Only the anchor resets; the selection stays until the next press.
                m_ptStartSelection = Point.Empty;
            }
        }

    }
}
