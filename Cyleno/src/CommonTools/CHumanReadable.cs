/*
 * Turns byte counts, rates, kilobyte counts, plain numbers and time spans into display text.
 * FormatSize and FormatRate share the private Kb, Mb and Gb divisors, which are powers of 1024,
 * and pick the largest unit whose value is at least 1. FormatFilesRemained builds on FormatSize.
 */
using System;
using System.Text;

namespace CommonTools
{
    /// <summary>
    /// Makes some data human readable
    /// </summary>
    public class CHumanReadable
    {
        public static string FormatSize( double size )
        {
            // Input is in bytes: 512 gives "0.50 KB", 1536 gives "1.50 KB" and 5242880 gives "5.00
            // MB". The N format uses the current culture's separators and two decimals.
            if( Mb(size) < 1.0 )
            {
                return String.Format("{0:N} KB", Kb(size));            
            }
            if( Gb(size) < 1.0 )
            {
                return String.Format("{0:N} MB", Mb(size));
            }
            return String.Format("{0:N} GB", Gb(size));
        }

        public static string FormatRate( double size )
        {
            // The unit is chosen before rounding, and Math.Round rounds halves to even, so 1536
            // bytes/s gives "2 KB/s" and 1048575 gives "1024 KB/s".
            if( Mb(size) < 1.0 )
            {
                return (Math.Round(Kb(size))).ToString("##0 KB/s");
            }
            if( Gb(size) < 1.0 )
            {
                return (Math.Round(Mb(size))).ToString("##0 MB/s");
            }
            return Math.Round(Gb(size)).ToString("##0 GB/s");
        }

        public static string FormatWithSeparator( long number, string separator )
        {
            string num = number.ToString();
            StringBuilder result = new StringBuilder();
            // Walks the digits from the right, counting placed characters in k, and inserts the
            // separator after every third one unless that character is the first or follows the
            // minus sign: 1234567 gives "1,234,567", 123456 gives "123,456" and -123 gives "-123".
            int i = num.Length-1;
            int k = 1;
            while (i != -1)
            {
                result.Insert(0, num[i]);
                if (k % 3 == 0 && i != 0 && num[i - 1] != '-')
                {
                    result.Insert(0, separator);
                }
                i--;
                k++;
            }
            return result.ToString();
        }

        public static string FormatWithSeparator(long number)
        {
            return FormatWithSeparator(number, ",");
        }

        public static string FormatKBytes( long kbytes )
        {
            const long _1K = 1024;
            // Input is in kilobytes: 512 gives "512K", 1536 gives "1.5M" and 3145728 gives "3G",
            // because G formatting drops trailing zeros after rounding to two places.
            if (kbytes < _1K)
            {
                return kbytes.ToString( "G" ) + "K";
            }
            double mbytes = (double)kbytes/_1K;
            if (mbytes >= 1.0 && mbytes < _1K)
            {
                return Math.Round(mbytes,2).ToString( "G" ) + "M";
            }
            double gbytes = mbytes/_1K;
            return Math.Round(gbytes, 2).ToString("G") + "G";
        }

        private static double Kb( double size )
        {
            return size / 1024.0;
        }

        private static double Mb( double size )
        {
            return size / ( 1024.0 *1024.0 );
        }

        private static double Gb( double size )
        {
            return size / ( 1024.0 *1024.0 * 1024.0 );
        }

        /// <summary>
        /// Formats the time span as H:M:S
        /// </summary>
        /// <param name="span">Time span</param>
        /// <returns>formatted string</returns>
        public static string FormatTimeSpan( TimeSpan span )
        {
            // Hours is the 0–23 component, so a span of 26 hours 5 minutes prints "02:05:00".
            return String.Format( "{0:D2}:{1:D2}:{2:D2}", span.Hours, span.Minutes, span.Seconds );
        }


        public static string FormatFilesRemained(int filesDone, int filesCount, double sizeRemained)
        {
            // Example: 3, 10 and 2048 give "3 of 10 (2.00 KB)".
            return
                String.Format("{0} of {1} ({2})",
                    filesDone, filesCount,
                    FormatSize(sizeRemained));
        }
    }
}
