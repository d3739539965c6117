/*
 * Runs actions one at a time through a single-slot semaphore, either on the calling thread or as a
 * thread-pool task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sollavo.Core
{
    public class SynchronizedActionExecutor : IDisposable
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public void ExecuteSynchronizedAction(Action action)
        {
            _semaphore.Wait();
            try
            {
                action();
            }
            finally
            {
                // Releasing in finally frees the slot even when the action throws, so later
                // callers are not blocked.
                _semaphore.Release();
            }
        }

        public Task StartTask(Action action, CancellationToken token, Action<Exception> exceptionHandler)
        {
            // The token only stops a task that has not started yet; a running action is not
            // interrupted.
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    ExecuteSynchronizedAction(action);
                }
                catch (Exception ex)
                {
                    // With a handler, the exception is handed over and the task completes
                    // normally; without one, it is rethrown and the task faults.
                    if (exceptionHandler == null)
                    {
                        throw;
                    }
                    exceptionHandler(ex);
                }
            }, token);
        }

        public void Dispose()
        {
            _semaphore.Dispose();
        }
    }
}
