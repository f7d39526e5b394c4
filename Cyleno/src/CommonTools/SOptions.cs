/*
 * The program's options, read from its settings (appSettings) on each access, with a default for
 * a missing or unreadable value. Sizes are in KB, timeouts in minutes.
 */
using System;
using System.Configuration;
using Cyleno.Common;

namespace CommonTools
{
    public class SOptions
    {
        private static Singleton<SOptions> _singleton = new Singleton<SOptions>();

        public static SOptions Instance
        {
            get { return _singleton.Instance; }
        }

        /// <summary>
        /// Log size in KB above which LogFile.NewLog shifts the log.
        /// </summary>
        public long MaxLogSize
        {
            get { return Read("MaxLogSize", 10240); }
        }

        /// <summary>
        /// Highest level of LogFile entries written.
        /// </summary>
        public int Logginglevel
        {
            get { return (int)Read("Logginglevel", 1); }
        }

        public bool CheckFreeSpace
        {
            get
            {
                string value = ConfigurationManager.AppSettings["CheckFreeSpace"];
                return value == null || StringHelper.TreatAsBool(value);
            }
        }

        public TimeSpan MissedPeriodTimeTimeout
        {
            get { return TimeSpan.FromMinutes(Read("MissedPeriodTimeTimeout", 10)); }
        }

        public TimeSpan MissedDailyTimeTimeout
        {
            get { return TimeSpan.FromMinutes(Read("MissedDailyTimeTimeout", 60)); }
        }

        private static long Read(string name, long defaultValue)
        {
            long value;
            return long.TryParse(ConfigurationManager.AppSettings[name], out value) ? value : defaultValue;
        }
    }
}
