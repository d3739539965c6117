/*
 * ILog written to System.Diagnostics.Trace. Each message starts with the logger name and puts the
 * exception on the next line.
 */
using System;
using System.Diagnostics;

namespace Sollavo.Core.Diagnostics
{
    internal class TraceLog : ILog
    {
        private readonly string _name;

        public TraceLog(string name)
        {
            _name = name;
        }

        public void WarnException(string message, Exception exception)
        {
            Trace.TraceWarning("{0}: {1}{2}{3}", _name, message, Environment.NewLine, exception);
        }

        public void WriteException(LogEventType type, string message, Exception exception)
        {
            // The event type's name is passed as the trace category, for example "Critical".
            Trace.WriteLine("{0}: {1}{2}{3}".FormatWith(_name, message, Environment.NewLine, exception), type.ToString());
        }
    }
}
