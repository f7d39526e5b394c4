/*
 * Reports caught exceptions: FormatMessage joins the messages of an exception and its inner
 * exceptions, Write puts that text into the log as an error, with the stack trace at level 2.
 */
using System;
using System.Text;

namespace CommonTools
{
    public class CCatcher
    {
        public static string FormatMessage(Exception e)
        {
            StringBuilder sb = new StringBuilder(e.Message);
            for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
            {
                sb.Append(" ---> ").Append(inner.Message);
            }
            return sb.ToString();
        }

        public static void Write(Exception e)
        {
            LogFile.AppendToLog(FormatMessage(e), LogFile.Severity.Error);
            LogFile.AppendToLog(e.ToString(), 2, LogFile.Severity.Error);
        }
    }
}
