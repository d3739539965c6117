/*
 * Reacts to an error described by a NetGuardContext, returns a boolean and is disposable.
 */
using System;

namespace Sollavo.ServerHost.Client
{
    public interface INetGuardErrorHandler : IDisposable
    {
        bool RespondToError(NetGuardContext context);
    }
}
