/*
 * Implements IDatabase over one IDocumentStore. It hands out AsyncRavenSession and RavenSession
 * wrappers around new Raven sessions and wraps the store's change feed in RavenChanges. Caching,
 * Url and Identifier forward to the store.
 */
using System;
using Sollavo.Core;
using Sollavo.Core.Data;
using Raven.Client;

namespace Sollavo.StorageServices.Raven
{
    /// <summary>
    /// A Raven implementation of <see cref="IDatabase"/>.
    /// </summary>
    public class RavenDatabase : IDatabase
    {
        private readonly IDocumentStore _documentStore;

        public RavenDatabase(IDocumentStore documentStore)
        {
            _documentStore = documentStore;
        }

        public IAsyncDatabaseSession OpenAsyncSession()
        {
            // Each call opens a new Raven session; the caller owns the returned wrapper and should
            // dispose it.
            return new AsyncRavenSession(_documentStore.OpenAsyncSession());
        }

        public IDatabaseSession OpenSession()
        {
            return new RavenSession(_documentStore.OpenSession());
        }
        
        public IDisposable DisableAggressiveCaching()
        {
            return _documentStore.DisableAggressiveCaching();
        }

        public IDisposable AggressivelyCacheFor(TimeSpan cacheDuration)
        {
            return _documentStore.AggressivelyCacheFor(cacheDuration);
        }

        public IDatabaseChanges Changes()
        {
            return new RavenChanges(_documentStore.Changes());
        }

        public string Url
        {
            get { return _documentStore.Url; }
        }

        public string Identifier
        {
            get { return _documentStore.Identifier; }
        }

        public void Dispose()
        {
            // Disposing the database disposes the store, so sessions cannot be opened from it
            // afterwards.
            _documentStore.Dispose();
        }

        public bool IsDisposed
        {
            get { return _documentStore.WasDisposed; }
        }
    }
}
