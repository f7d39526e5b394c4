/*
 * The exception the tools throw for errors meant to be shown to the user. The message is a format
 * string with its arguments; without arguments the text is taken literally.
 */
using System;

namespace CommonTools
{
    public class CommonException : Exception
    {
        public CommonException(string format, params object[] args)
            : base(Format(format, args))
        {
        }

        public CommonException(Exception inner, string format, params object[] args)
            : base(Format(format, args), inner)
        {
        }

        private static string Format(string format, object[] args)
        {
            return (args == null || args.Length == 0) ? format : String.Format(format, args);
        }
    }
}
