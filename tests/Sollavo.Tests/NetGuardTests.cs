/*
 * Tests NetGuard's retry behaviour. A handler decides whether a failed attempt is retried; the
 * tests count attempts and check which exception escapes.
 */
using System;
using System.Net;
using Sollavo.ServerHost.Client;
using Xunit;

namespace Sollavo.Tests
{
    public class NetGuardTests
    {
        [Fact]
        public void RetriesTimeoutsThenGivesUpWithNetGuardException()
        {
            var attempts = 0;
            // Two retries after the first try give three attempts, after which the timeout is
            // wrapped in NetGuardException.
            var guard = new NetGuard(new AutoRetryNetGuardHandler(NetGuardHandler.NoRetry, 2));

            var error = Assert.Throws<NetGuardException>(() => guard.Attempt(new Action(() => { attempts++; throw new TimeoutException(); })));

            Assert.Equal(3, attempts);
            Assert.IsType<TimeoutException>(error.InnerException);
        }

        [Fact]
        public void RetriesAWebErrorWrappedByRavenWhileTheHandlerSaysSo()
        {
            var attempts = 0;
            var guard = new NetGuard(NetGuardHandler.FromFunc(ex => ex is WebException));

            var result = guard.Attempt(() =>
            {
                if (attempts++ == 0)
                {
                    // The WebException arrives wrapped in an AggregateException, and the guard
                    // still shows it to the handler and retries once.
                    throw new AggregateException(new WebException("connection reset"));
                }
                return 42;
            });

            Assert.Equal(42, result);
            Assert.Equal(2, attempts);
        }

        [Fact]
        public void LetsOtherErrorsThroughWithoutRetry()
        {
            var attempts = 0;
            var guard = new NetGuard(NetGuardHandler.FromFunc(ex => true));

            // Even a handler that always says yes gets no retry here: the AggregateException
            // wrapping a non-web error escapes after one attempt.
            Assert.Throws<AggregateException>(() => guard.Attempt(new Action(() => { attempts++; throw new AggregateException(new InvalidOperationException()); })));
            Assert.Equal(1, attempts);
        }
    }
}
