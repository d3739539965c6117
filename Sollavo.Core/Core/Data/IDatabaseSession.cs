/*
 * Synchronous counterpart of IAsyncDatabaseSession. Its extra Query overloads take a timeout or a
 * point in time to wait for non-stale results. The index overload's timeout is optional and
 * defaults to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sollavo.Core.Data
{
    public interface IDatabaseSession : IDisposable
    {
        void Delete(object entity);

        T[] Load<T>(IEnumerable<ValueType> ids);

        T[] Load<T>(params ValueType[] ids);

        T Load<T>(ValueType id);

        T[] Load<T>(IEnumerable<string> ids);

        T[] Load<T>(params string[] ids);

        T Load<T>(string id);

        IQueryable<T> Query<T>();

        IQueryable<T> Query<T>(TimeSpan waitForNonStaleResultsAsOfNowTimeout);

        IQueryable<T> Query<T>(DateTime waitForNonStaleResultsAsOf);

        IQueryable<T> Query<T>(string indexName, TimeSpan? waitForNonStaleResultsAsOfNowTimeout = null);

        void SaveChanges();

        void Store(object entity, string id);

        void Store(object entity);

        int MaxNumberOfRequestsPerSession { get; set; }

        bool UseOptimisticConcurrency { get; set; }
    }
}
