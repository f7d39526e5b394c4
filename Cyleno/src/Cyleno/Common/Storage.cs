/*
 * Where a VLog writes: text is appended, Length tells how much is stored, and Shift starts the
 * storage anew, keeping older contents up to a count.
 */
using System;

namespace Cyleno.Common
{
    public abstract class Storage
    {
        public abstract string FullName { get; }

        public abstract long Length { get; }

        public abstract void Append(string text);

        /// <summary>
        /// Starts a new storage and keeps at most maxCount older ones.
        /// </summary>
        public abstract void Shift(int maxCount);

        public void AppendLine(string text)
        {
            Append(text + Environment.NewLine);
        }

        public void AppendFormat(string format, params object[] args)
        {
            Append(String.Format(format, args));
        }
    }
}
