// Stand-in for Gibraltar.Agent (the Loupe logging agent, not served here): the Log overloads the code calls,
// written to System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace Gibraltar.Agent
{
    // Trace writes at once, so a queued write is simply written.
    public enum LogWriteMode
    {
        Queued
    }

    public static class Log
    {
        public static void Warning(LogWriteMode writeMode, string category, string caption, string description, params object[] args)
        {
            Trace.TraceWarning(Format(null, category, caption, description, args));
        }

        public static void Warning(Exception exception, LogWriteMode writeMode, string category, string caption, string description, params object[] args)
        {
            Trace.TraceWarning(Format(exception, category, caption, description, args));
        }

        public static void Warning(Exception exception, string category, string caption, string description, params object[] args)
        {
            Trace.TraceWarning(Format(exception, category, caption, description, args));
        }

        public static void Information(LogWriteMode writeMode, string category, string caption, string description, params object[] args)
        {
            Trace.TraceInformation(Format(null, category, caption, description, args));
        }

        public static void Information(string category, string caption, string description, params object[] args)
        {
            Trace.TraceInformation(Format(null, category, caption, description, args));
        }

        public static void TraceInformation(string format, params object[] args)
        {
            Trace.TraceInformation(format, args);
        }

        static string Format(Exception exception, string category, string caption, string description, object[] args)
        {
            if (description != null && args != null && args.Length > 0)
            {
                description = string.Format(description, args);
            }

            // Loupe keeps the category, caption, description and exception as separate parts of a
            // log message. Here they are joined into one Trace line, with the exception's text
            // after a line break.
            return string.Format("{0}: {1}: {2}{3}", category, caption, description, exception == null ? null : Environment.NewLine + exception);
        }
    }
}
