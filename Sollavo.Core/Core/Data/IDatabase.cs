/*
 * Database handle that opens sync or async sessions, scopes aggressive caching through
 * disposables, and gives change feeds. It also exposes the database's Url, Identifier and disposed
 * state.
 */
using System;

namespace Sollavo.Core.Data
{
    public interface IDatabase : IDisposable
    {
        IAsyncDatabaseSession OpenAsyncSession();

        IDatabaseSession OpenSession();

        IDisposable DisableAggressiveCaching();

        IDisposable AggressivelyCacheFor(TimeSpan cacheDuration);

        IDatabaseChanges Changes();

        string Url { get; }

        string Identifier { get; }

        bool IsDisposed { get; }
    }
}
