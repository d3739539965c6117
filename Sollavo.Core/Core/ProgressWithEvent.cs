/*
 * Reports progress as an event. The event is raised on the synchronization context that was
 * current when the object was built, or inline when there was none.
 */
using System;
using System.Threading;

namespace Sollavo.Core
{
    public class ProgressWithEvent<T> : IProgressWithEvent<T>
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public event EventHandler<EventArgs<T>> ProgressChanged;

        public void Report(T value)
        {
            if (_context == null)
            {
                OnProgressChanged(value);
            }
            else
            {
                // Post is asynchronous, so Report returns before the handlers run on the captured
                // context.
                _context.Post(state => OnProgressChanged((T)state), value);
            }
        }

        private void OnProgressChanged(T value)
        {
            var handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, new EventArgs<T>(value));
            }
        }
    }
}
