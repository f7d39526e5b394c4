/*
 * Severity of a VLog entry.
 */
namespace Cyleno.Common
{
    public enum Severity
    {
        Message,
        Warning,
        Error
    }
}
