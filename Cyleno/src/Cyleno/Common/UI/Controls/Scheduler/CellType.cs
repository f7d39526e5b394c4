/*
 * One kind of schedule cell: its id stored in ScheduleInfo, its name and colour, and the swatch
 * and radio button that SchedulerCtrl creates for it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Cyleno.Common.UI.Controls.Scheduler
{
   public class CellType
   {
      private int m_id;
      private string m_displayName;
      private Color m_backColor = Color.White;

      public CellType(int id, string displayName)
      {
         m_id = id;
         m_displayName = displayName;
      }

      public int Id
      { get { return m_id; } }

      public string DisplayName
      { get { return m_displayName; } }

      public Color BackColor
      { get { return m_backColor; } set { m_backColor = value; } }

      internal Panel ImageControl;

      internal RadioButton TextControl;

      internal bool ControlCreated
      { get { return TextControl != null; } }
   }
}
