/*
 * Measures a text in the font of the control that will show it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Cyleno.Common.UI.Internals
{
    internal static class TextSizeHelper
    {
        public static SizeF GetTextSize(string text, Control control)
        {
            return TextRenderer.MeasureText(text, control.Font);
        }
    }
}
