/*
 * Runs network calls through a retry loop steered by an INetGuardErrorHandler. Each Attempt
 * overload (synchronous action or function, asynchronous task or task with result) invokes the
 * delegate; on a WebException, a TimeoutException, or an AggregateException holding a
 * WebException, it asks the handler through RaiseErrorHandler whether to try again, passing a
 * zero-based count of earlier failures. When the handler declines, the last caught error is
 * wrapped in a NetGuardException; any other exception passes through unchanged. Default comes from
 * the service locator when it can supply one, otherwise from a handler that never retries.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading.Tasks;
using CommonServiceLocator;
using System.Net;

namespace Sollavo.ServerHost.Client
{
    /// <summary>
    /// Registered as a MEF part; the importing constructor pulls its error handler from the
    /// container.
    /// </summary>
    [Export]
    public class NetGuard : IDisposable
    {
        private static NetGuard _instance;

        private readonly INetGuardErrorHandler _errorHandler;

        /// <summary>
        /// Runs once per AppDomain, so Default is fixed by whatever the locator could supply at
        /// first use; any locator failure is ignored and the fallback applies.
        /// </summary>
        static NetGuard()
        {
            try
            {
                _instance = ServiceLocator.Current.GetInstance<NetGuard>();
            }
            catch (Exception) { }

            if (_instance != null)
            {
                return;
            }

            // With this fallback the first failure ends straight in NetGuardException.
            _instance = new NetGuard(NetGuardHandler.NoRetry);
        }

        /// <summary>
        /// Default instance from service locator - may be overriden
        /// </summary>
        public static NetGuard Default
        {
            get { return _instance; }
        }

        [ImportingConstructor]
        public NetGuard(INetGuardErrorHandler errorHandler)
        {
            _errorHandler = errorHandler;
        }

        /// <summary>
        /// Attempts an action and optionally retries, depending on registered retry handler.
        /// </summary>
        /// <param name="action"></param>
        public void Attempt(Action action)
        {
            // Example: the first failure reports 0, the second 1; a handler answering true only
            // while the count is below 2 allows three calls before the exception.
            var retryCount = 0;
            var retry = false;
            // The loop only ends after a catch has run, so this is always set at the final throw.
            Exception lastException;

            do
            {
                try
                {
                    action();
                    return;
                }
                catch (WebException webException)
                {
                    lastException = webException;
                    // Post-increment: the handler sees the count of failures before this one.
                    retry = RaiseErrorHandler(webException, retryCount++);
                }
                catch (TimeoutException timeoutException)
                {
                    lastException = timeoutException;
                    retry = RaiseErrorHandler(timeoutException, retryCount++);
                }
                // raven probably wrapped it
                catch(AggregateException outerException)
                {
                    // Only a wrapped WebException is unwrapped; anything else, including a wrapped
                    // TimeoutException, is rethrown as the original aggregate.
                    var webInnerException = outerException.GetInnerExceptionAs<WebException>();
                    if (webInnerException == null)
                    {
                        throw;
                    }

                    lastException = webInnerException;
                    retry = RaiseErrorHandler(webInnerException, retryCount++);                    
                }

            } while (retry);

            // break without retry
            throw new NetGuardException("Network Action has failed", lastException);
        }

        /// <summary>
        /// Attempts an action and optionally retries, depending on registered retry handler.
        /// </summary>
        /// <param name="func"></param>
        public T Attempt<T>(Func<T> func)
        {
            var retryCount = 0;
            var retry = false;
            Exception lastException;

            do
            {
                try
                {
                    // The first successful result is returned directly.
                    return func();
                }
                catch (WebException webException)
                {
                    lastException = webException;
                    retry = RaiseErrorHandler(webException, retryCount++);
                }
                catch (TimeoutException timeoutException)
                {
                    lastException = timeoutException;
                    retry = RaiseErrorHandler(timeoutException, retryCount++);
                }
                // raven probably wrapped it
                catch (AggregateException outerException)
                {
                    var webInnerException = outerException.GetInnerExceptionAs<WebException>();
                    if (webInnerException == null)
                    {
                        throw;
                    }

                    lastException = webInnerException;
                    retry = RaiseErrorHandler(webInnerException, retryCount++);
                }

            } while (retry);

            // break without retry
            throw new NetGuardException("Network Action has failed", lastException);
        }

        /// <summary>
        /// Attempts an action and optionally retries, depending on registered retry handler.
        /// </summary>
        /// <param name="func"></param>
        public async Task<T> Attempt<T>(Func<Task<T>> func)
        {
            var retryCount = 0;
            var retry = false;
            Exception lastException;

            do
            {
                try
                {

                    // Await rethrows a faulted task's first inner exception, so a WebException
                    // from the task reaches the first catch directly; ConfigureAwait(false) means
                    // retries need not resume on the caller's context.
                    return await func().ConfigureAwait(false);
                }
                catch (WebException webException)
                {
                    lastException = webException;
                    retry = RaiseErrorHandler(webException, retryCount++);
                }
                catch (TimeoutException timeoutException)
                {
                    lastException = timeoutException;
                    retry = RaiseErrorHandler(timeoutException, retryCount++);
                }
                // raven probably wrapped it
                catch (AggregateException outerException)
                {
                    var webInnerException = outerException.GetInnerExceptionAs<WebException>();
                    if (webInnerException == null)
                    {
                        throw;
                    }

                    lastException = webInnerException;
                    retry = RaiseErrorHandler(webInnerException, retryCount++);
                }

            } while (retry);

            // break without retry
            throw new NetGuardException("Network Action has failed", lastException);
        }

        /// <summary>
        /// Attempts an action and optionally retries, depending on registered retry handler.
        /// </summary>
        /// <param name="func"></param>
        public async Task Attempt(Func<Task> func)
        {
            var retryCount = 0;
            var retry = false;
            Exception lastException;

            do
            {
                try
                {
                    // Same retry rules as the other overloads, for tasks with no result.
                    await func().ConfigureAwait(false);
                    return;
                }
                catch (WebException webException)
                {
                    lastException = webException;
                    retry = RaiseErrorHandler(webException, retryCount++);
                }
                catch (TimeoutException timeoutException)
                {
                    lastException = timeoutException;
                    retry = RaiseErrorHandler(timeoutException, retryCount++);
                }
                // raven probably wrapped it
                catch (AggregateException outerException)
                {
                    var webInnerException = outerException.GetInnerExceptionAs<WebException>();
                    if (webInnerException == null)
                    {
                        throw;
                    }

                    lastException = webInnerException;
                    retry = RaiseErrorHandler(webInnerException, retryCount++);
                }

            } while (retry);

            // break without retry
            throw new NetGuardException("Network Action has failed", lastException);
        }

        private bool RaiseErrorHandler(Exception ex, int retryCount)
        {
            // Skips this frame and the Attempt frame, so in the synchronous overloads the trace
            // starts at Attempt's caller; file and line details are requested.
            var stackTrace = new StackTrace(2, true).ToString();
            return _errorHandler.RespondToError(new NetGuardContext(ex, retryCount, stackTrace));
        }


        public void Dispose()
        {
            _errorHandler.Dispose();
        }
    }
}
