/*
 * Detail levels of VLog entries: an entry is written when its level is at or below the log's.
 */
namespace Cyleno.Common
{
    public enum LogLevels
    {
        LowDetailed = 1,
        MediumDetailed = 2,
        HighDetailed = 3
    }
}
