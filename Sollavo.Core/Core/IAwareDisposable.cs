/*
 * Disposable contract that also lets callers ask whether disposal has already happened.
 */
using System;

namespace Sollavo.Core
{
    public interface IAwareDisposable : IDisposable
    {
        bool IsDisposed { get; }
    }
}
