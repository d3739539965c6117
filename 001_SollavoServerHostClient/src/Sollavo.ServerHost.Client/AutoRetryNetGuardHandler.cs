using System;

namespace Sollavo.ServerHost.Client
{
    public class AutoRetryNetGuardHandler : INetGuardErrorHandler
    {
        private readonly INetGuardErrorHandler _inner;

        private readonly int _autoRetries;

        /// <summary>
        /// Constructor to wrap another handler and apply auto-retry functionality
        /// </summary>
        /// <param name="inner">Inner net guard handler</param>
        /// <param name="autoRetries">Number of timeout exceptions to automatically retry on, return false will not enable the error handler, so it's good to put at the top</param>
        public AutoRetryNetGuardHandler(INetGuardErrorHandler inner, int autoRetries)
        {
            _inner = inner;
            _autoRetries = autoRetries;
        }

        public bool RespondToError(NetGuardContext context)
        {
            // auto mode - timeouts
            var autoModeTimeout = context.Error.GetType() == typeof (TimeoutException) && context.RetryCount < _autoRetries;

            if (autoModeTimeout)
            {
                return true;
            }

            // manual mode - wrapped another class, allowing it to address the situation instead
            return _inner.RespondToError(context);
        }

        public void Dispose()
        {
            // Disposing this wrapper also disposes the wrapped handler.
            _inner.Dispose();
        }
    }
}
