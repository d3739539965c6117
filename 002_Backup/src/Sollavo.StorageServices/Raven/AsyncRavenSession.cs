/*
 * Adapts a Raven async document session to IAsyncDatabaseSession by forwarding each member to the
 * wrapped session. Every load overload and SaveChangesAsync is passed as a lambda to
 * NetGuard.Default.Attempt. Delete, both StoreAsync overloads, Dispose and the two Advanced
 * settings call the session directly. Queries come back wrapped in SafeQueryable. Stored and
 * deleted entities are sent to the server only when SaveChangesAsync runs, and Dispose disposes
 * the wrapped session as well.
 */
using Sollavo.ServerHost.Client;
using Sollavo.Core.Data;
using Raven.Client;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Sollavo.StorageServices.Raven
{
    /// <summary>
    /// A Raven implementation of <see cref="IAsyncDatabaseSession"/>
    /// </summary>
    public class AsyncRavenSession : IAsyncDatabaseSession
    {
        /// <summary>
        /// The single session every member forwards to; it is set once in the constructor and
        /// nothing here checks it for null.
        /// </summary>
        private readonly IAsyncDocumentSession _session;

        public AsyncRavenSession(IAsyncDocumentSession session)
        {
            _session = session;
        }

        public void Delete(object entity)
        {
            _session.Delete(entity);
        }

        public Task<T[]> LoadAsync<T>(IEnumerable<ValueType> ids)
        {
            // The Raven call sits inside a lambda, so it is started from within Attempt rather
            // than before Attempt is entered.
            return NetGuard.Default.Attempt(() => _session.LoadAsync<T>(ids));
        }

        public Task<T[]> LoadAsync<T>(params ValueType[] ids)
        {
            return NetGuard.Default.Attempt(() => _session.LoadAsync<T>(ids));
        }

        public Task<T> LoadAsync<T>(ValueType id)
        {
            return NetGuard.Default.Attempt(() => _session.LoadAsync<T>(id));
        }

        public Task<T[]> LoadAsync<T>(IEnumerable<string> ids)
        {
            return NetGuard.Default.Attempt(() => _session.LoadAsync<T>(ids));
        }

        public Task<T[]> LoadAsync<T>(params string[] ids)
        {
            return NetGuard.Default.Attempt(() => _session.LoadAsync<T>(ids));
        }

        public Task<T> LoadAsync<T>(string id)
        {
            return NetGuard.Default.Attempt(() => _session.LoadAsync<T>(id));
        }

        public IQueryable<T> Query<T>()
        {
            // The Raven queryable is wrapped rather than returned as is, so callers only ever see
            // the SafeQueryable.
            return new SafeQueryable<T>(_session.Query<T>());
        }

        public IQueryable<T> Query<T>(string indexName)
        {
            return new SafeQueryable<T>(_session.Query<T>(indexName));
        }

        public Task SaveChangesAsync()
        {
            return NetGuard.Default.Attempt(() => _session.SaveChangesAsync());
        }

        public Task StoreAsync(object entity, string id)
        {
            // Unlike the loads, storing is not routed through NetGuard; the entity is only tracked
            // by the session until SaveChangesAsync.
            return _session.StoreAsync(entity, id);
        }

        public Task StoreAsync(object entity)
        {
            return _session.StoreAsync(entity);
        }

        public void Dispose()
        {
            _session.Dispose();
        }

        public int MaxNumberOfRequestsPerSession
        {
            get
            {
                // Reads and writes Raven's Advanced setting directly, so a change takes effect on
                // the wrapped session at once.
                return _session.Advanced.MaxNumberOfRequestsPerSession;
            }

            set
            {
                _session.Advanced.MaxNumberOfRequestsPerSession = value;
            }
        }

        public bool UseOptimisticConcurrency
        {
            get 
            {
                return _session.Advanced.UseOptimisticConcurrency;
            }

            set
            {
                _session.Advanced.UseOptimisticConcurrency = value;
            }
        }
    }
}
