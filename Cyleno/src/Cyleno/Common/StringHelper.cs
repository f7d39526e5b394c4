/*
 * Treats a string as true only when it is "1" or "true" in any letter case; null, empty and all
 * other text give false.
 */
namespace Cyleno.Common
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// String helper methods
    /// </summary>
    public class StringHelper
    {
        /// <summary>
        /// Converts string to boolean
        /// </summary>
        public static bool TreatAsBool(string str)
        {
            return !String.IsNullOrEmpty(str) && (str == "1" || (String.Compare(str, "true", true) == 0));
        }
    }
}
