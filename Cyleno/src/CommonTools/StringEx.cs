/*
 * Cuts a string to at most length characters and returns shorter strings whole.
 */
#region using
using System;
#endregion

namespace CommonTools
{
    public class StringEx
    {
        #region Methodes
        public static string Substring(string str, int length)
        {
            return str.Substring(0, Math.Min(str.Length, length)); 
        }   
        #endregion
    }
}
