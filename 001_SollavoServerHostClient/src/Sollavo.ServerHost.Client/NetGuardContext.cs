/*
 * Immutable record of one failure handed to an error handler: the exception, how many failures
 * came before it, and a stack trace captured at construction when none is given.
 */
using System;
using System.Diagnostics;

namespace Sollavo.ServerHost.Client
{
    public class NetGuardContext
    {
        public NetGuardContext(Exception ex, int retryCount, string stackTrace = null)
        {
            Error = ex;
            RetryCount = retryCount;
            StackTrace = stackTrace ?? new StackTrace().ToString();
        }

        public Exception Error { get; private set; }

        public int RetryCount { get; private set; }

        public string StackTrace { get; private set; }
    }
}
