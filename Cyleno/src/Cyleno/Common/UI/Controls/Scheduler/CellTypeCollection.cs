/*
 * The cell types of one SchedulerCtrl; adding a type lets the control create and place its
 * controls.
 */
using System.Collections.ObjectModel;

namespace Cyleno.Common.UI.Controls.Scheduler
{
   public class CellTypeCollection : Collection<CellType>
   {
      private SchedulerCtrl m_owner;

      public CellTypeCollection(SchedulerCtrl owner)
      {
         m_owner = owner;
      }

      /// <summary>
      /// Returns the type with the given id, or null when there is none.
      /// </summary>
      public CellType FindByID(int id)
      {
         foreach (CellType ct in this)
         {
            if (ct.Id == id)
            {
               return ct;
            }
         }

         return null;
      }

      protected override void InsertItem(int index, CellType item)
      {
         base.InsertItem(index, item);
         m_owner.InternalUpdateCellTypes();
      }
   }
}
