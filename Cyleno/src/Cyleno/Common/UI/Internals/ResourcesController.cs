/*
 * Fetches a named string from the executing assembly's ".messages" resources and returns a
 * placeholder text when nothing is found.
 */
using System;
using System.Resources;
using System.Reflection;

namespace Cyleno.Common.UI.Internals
{
	internal class ResourcesController
	{
        private ResourcesController()
        {
        }

        public static string GetMessageString( string name )
		{
            if (name == "")
            {
                throw new ArgumentNullException("name");
            }
            ResourceManager rm = new ResourceManager(
                Assembly.GetExecutingAssembly().GetName().Name + ".messages",
                Assembly.GetExecutingAssembly()
                );
            string result = "<Resource string not found>";
            try
            {
                // Any lookup exception, for example from a null name or a missing resource set, is
                // swallowed. A missing entry returns null, which also leaves the placeholder.
                result = rm.GetString(name) ?? result;
            }
            catch
            {}
            return result;
        }

	}
}
