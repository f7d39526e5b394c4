/*
 * Settings of a VLog: level filter, rotation size (characters) and count, and how many internal
 * logging failures go to the event log.
 */
namespace Cyleno.Common
{
    public class LogOptions
    {
        public LogLevels LogLevel = LogLevels.LowDetailed;
        public long LogsMaxSize = 10 * 1024 * 1024;
        public int LogsMaxCount = 10;
        public bool LoggingInternalErrors = true;
        public int LoggingInternalErrorsMaxCount = 3;

        public static LogOptions Defaults
        {
            get { return new LogOptions(); }
        }
    }
}
