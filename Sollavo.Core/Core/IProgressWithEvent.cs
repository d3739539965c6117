/*
 * IProgress that also raises an event carrying each reported value.
 */
using System;

namespace Sollavo.Core
{
    public interface IProgressWithEvent<T> : IProgress<T>
    {
        event EventHandler<EventArgs<T>> ProgressChanged;
    }
}
