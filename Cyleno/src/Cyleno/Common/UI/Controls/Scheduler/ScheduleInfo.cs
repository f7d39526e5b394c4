/*
 * Week schedule data: one cell type id for each hour (0-23) of each day of the week. Cells are
 * addressed by hour and DayOfWeek, as the scheduler control and the job schedule read them.
 * Serialize writes the 168 ids day by day from Sunday, comma separated; Deserialize reads them back.
 */
using System;
using System.Text;

namespace Cyleno.Common.UI.Controls.Scheduler
{
   public class ScheduleInfo
   {
      private const int Days = 7;
      private const int Hours = 24;

      private int[,] m_cells = new int[Days, Hours];

      public void FillCells(CellType cellType)
      {
         for (int d = 0; d < Days; d++)
         {
            for (int h = 0; h < Hours; h++)
            {
               m_cells[d, h] = cellType.Id;
            }
         }
      }

      public int GetIdOfCell(int hour, DayOfWeek day)
      {
         return m_cells[(int)day, hour];
      }

      /// <summary>
      /// Returns the id shared by all cells of the given days from hour on for count hours, or -1
      /// when they differ.
      /// </summary>
      public int GetIdOfCells(int hour, DayOfWeek[] days, int count)
      {
         int id = GetIdOfCell(hour, days[0]);
         foreach (DayOfWeek day in days)
         {
            for (int h = hour; h < hour + count; h++)
            {
               if (GetIdOfCell(h, day) != id)
               {
                  return -1;
               }
            }
         }

         return id;
      }

      public void SetIdOfCell(int hour, DayOfWeek day, CellType cellType)
      {
         m_cells[(int)day, hour] = cellType.Id;
      }

      /// <summary>
      /// Tells whether the cell of the time's day and hour holds the given id.
      /// </summary>
      public bool CheckOccurrence(DateTime time, int id)
      {
         return GetIdOfCell(time.Hour, time.DayOfWeek) == id;
      }

      public string Serialize()
      {
         StringBuilder sb = new StringBuilder();
         foreach (int id in m_cells)
         {
            if (sb.Length > 0)
            {
               sb.Append(',');
            }
            sb.Append(id);
         }

         return sb.ToString();
      }

      /// <summary>
      /// An empty or null text gives a schedule whose cells all hold id 0.
      /// </summary>
      public static ScheduleInfo Deserialize(string text)
      {
         ScheduleInfo info = new ScheduleInfo();
         if (String.IsNullOrEmpty(text))
         {
            return info;
         }

         string[] ids = text.Split(',');
         for (int i = 0; i < Days * Hours; i++)
         {
            info.m_cells[i / Hours, i % Hours] = Int32.Parse(ids[i]);
         }

         return info;
      }
   }
}
