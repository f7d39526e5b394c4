/*
 * Looks up a running process by id, returning null instead of throwing when GetProcessById rejects
 * the id.
 */
using System;

namespace CommonTools
{
   public class ProcessEx
   {
      public static System.Diagnostics.Process FindProcessById( int processId)
      {
         System.Diagnostics.Process process = null;
         try
         {
            process = System.Diagnostics.Process.GetProcessById(processId);
         }
         catch(ArgumentException)
         {}

         return process;
      }
   }
}
