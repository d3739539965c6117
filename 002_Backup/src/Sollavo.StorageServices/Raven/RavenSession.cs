/*
 * Adapts a RavenDB document session to IDatabaseSession. Loads and SaveChanges run through
 * NetGuard.Default.Attempt. Queries are wrapped in SafeQueryable, so their later enumeration and
 * execution also go through NetGuard. Delete, Store and Dispose pass straight to the session, and
 * only record changes that a following SaveChanges sends to the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sollavo.Core.Data;
using Sollavo.ServerHost.Client;

namespace Sollavo.StorageServices.Raven
{
    public class RavenSession : IDatabaseSession
    {
        /// <summary>
        /// Owned by this wrapper: Dispose disposes it.
        /// </summary>
        readonly global::Raven.Client.IDocumentSession _session;

        public RavenSession(global::Raven.Client.IDocumentSession session)
        {
            _session = session;
        }

        public void Delete(object entity)
        {
            _session.Delete(entity);
        }

        public T[] Load<T>(IEnumerable<ValueType> ids)
        {
            // Each Load overload forwards to the matching session overload inside NetGuard, so
            // failures while fetching are handled there.
            return NetGuard.Default.Attempt(() => _session.Load<T>(ids));
        }

        public T[] Load<T>(params ValueType[] ids)
        {
            return NetGuard.Default.Attempt(() => _session.Load<T>(ids));
        }

        public T Load<T>(ValueType id)
        {
            return NetGuard.Default.Attempt(() => _session.Load<T>(id));
        }

        public T[] Load<T>(IEnumerable<string> ids)
        {
            return NetGuard.Default.Attempt(() => _session.Load<T>(ids));
        }

        public T[] Load<T>(params string[] ids)
        {
            return NetGuard.Default.Attempt(() => _session.Load<T>(ids));
        }

        public T Load<T>(string id)
        {
            return NetGuard.Default.Attempt(() => _session.Load<T>(id));
        }

        public IQueryable<T> Query<T>()
        {
            // Building the query contacts no server. The wrapper makes sure the later enumeration
            // or execution runs under NetGuard.
            return new SafeQueryable<T>(_session.Query<T>());
        }

        public IQueryable<T> Query<T>(TimeSpan waitForNonStaleResultsAsOfNowTimeout)
        {
            // Makes the query wait, up to the timeout, for indexes to catch up with writes made
            // before the query.
            return new SafeQueryable<T>(_session.Query<T>().Customize(c => c.WaitForNonStaleResultsAsOfNow(waitForNonStaleResultsAsOfNowTimeout)));
        }

        public IQueryable<T> Query<T>(DateTime waitForNonStaleResultsAsOf)
        {
            // Waits for index results no older than the given time instead of the current moment.
            var query = _session.Query<T>();
            query.Customize(c => c.WaitForNonStaleResultsAsOf(waitForNonStaleResultsAsOf));
            return new SafeQueryable<T>(query);
        }

        public IQueryable<T> Query<T>(string indexName, TimeSpan? waitForNonStaleResultsAsOfNowTimeout = null)
        {
            var queryable = _session.Query<T>(indexName);

            // A null timeout queries the named index without waiting for stale results.
            if (waitForNonStaleResultsAsOfNowTimeout.HasValue)
                queryable = queryable.Customize(c => c.WaitForNonStaleResultsAsOfNow(waitForNonStaleResultsAsOfNowTimeout.Value));

            return new SafeQueryable<T>(queryable);
        }

        public void SaveChanges()
        {
            // Sends all changes recorded by Store and Delete since the last save.
            NetGuard.Default.Attempt(() => _session.SaveChanges());
        }

        public void Store(object entity, string id)
        {
            _session.Store(entity, id);
        }

        public void Store(object entity)
        {
            _session.Store(entity);
        }

        public void Dispose()
        {
            _session.Dispose();
        }

        /// <summary>
        /// Forwarded to the session's own limit on server requests.
        /// </summary>
        public int MaxNumberOfRequestsPerSession
        {
            get { return _session.Advanced.MaxNumberOfRequestsPerSession; }
            set { _session.Advanced.MaxNumberOfRequestsPerSession = value; }
        }

        /// <summary>
        /// Forwarded to the session; when on, saves of documents changed elsewhere since loading
        /// are rejected.
        /// </summary>
        public bool UseOptimisticConcurrency
        {
            get { return _session.Advanced.UseOptimisticConcurrency; }
            set { _session.Advanced.UseOptimisticConcurrency = value; }
        }
    }
}
