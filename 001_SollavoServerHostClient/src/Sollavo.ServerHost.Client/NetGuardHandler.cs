/*
 * Adapts a predicate on the exception alone into an INetGuardErrorHandler, ignoring retry count
 * and stack trace. NoRetry is a lazily created shared instance that always answers false, so
 * NetGuard gives up on the first failure.
 */
using System;

namespace Sollavo.ServerHost.Client
{
    public class NetGuardHandler : INetGuardErrorHandler
    {
        private readonly Func<Exception, bool> _func;

        /// <summary>
        /// Private so instances come only through FromFunc or NoRetry.
        /// </summary>
        private NetGuardHandler(Func<Exception, bool> function)
        {
            _func = function;
        }

        public bool RespondToError(NetGuardContext context)
        {
            return _func(context.Error);
        }

        public static INetGuardErrorHandler FromFunc(Func<Exception, bool> function)
        {
            return new NetGuardHandler(function);
        }

        private static INetGuardErrorHandler _noRetry = null;
        public static INetGuardErrorHandler NoRetry
        {
            get { return _noRetry ?? (_noRetry = new NetGuardHandler((_) => false)); }
        }

        public void Dispose()
        {
            // nothing to dispose
        }
    }
}
