/*
 * Base for progress classes that carry a Cancel flag. Subscribe copies the current flag to a
 * target and sets the target's flag when the token is cancelled. ReportProgress skips a null
 * progress.
 */
using System;
using System.Threading;
using Sollavo.Core.ComponentModel;

namespace Sollavo.Core
{
    public abstract class CancellableProgress : ICancellable
    {
        public virtual bool Cancel { get; set; }

        protected void Reset()
        {
            Cancel = false;
        }

        protected void Subscribe(ICancellable target, CancellationToken token)
        {
            target.Cancel = Cancel;
            // If the token is already cancelled, CancellationToken runs the callback at once.
            token.Register(() => target.Cancel = true);
        }

        protected void ReportProgress<T>(IProgress<T> progress, T value)
        {
            if (progress != null)
            {
                progress.Report(value);
            }
        }
    }
}
