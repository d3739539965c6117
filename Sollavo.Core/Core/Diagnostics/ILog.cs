/*
 * Logs an exception with a message, either as a warning or under a given LogEventType.
 */
using System;

namespace Sollavo.Core.Diagnostics
{
    public interface ILog
    {
        void WarnException(string message, Exception exception);

        void WriteException(LogEventType type, string message, Exception exception);
    }
}
