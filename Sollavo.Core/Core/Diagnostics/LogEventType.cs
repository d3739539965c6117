/*
 * Event levels for ILog.WriteException; Critical is the only member.
 */
namespace Sollavo.Core.Diagnostics
{
    public enum LogEventType
    {
        Critical
    }
}
