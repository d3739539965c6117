/*
 * Task-based database session that is disposed after use. It loads by string or value-type ids,
 * singly or in batches, queries by type or index name, stores entities with or without an explicit
 * id, and saves changes. It also exposes the request limit and optimistic concurrency switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Sollavo.Core.Data
{
    public interface IAsyncDatabaseSession : IDisposable
    {
        void Delete(object entity);

        Task<T[]> LoadAsync<T>(IEnumerable<ValueType> ids);

        Task<T[]> LoadAsync<T>(params ValueType[] ids);

        Task<T> LoadAsync<T>(ValueType id);

        Task<T[]> LoadAsync<T>(IEnumerable<string> ids);

        Task<T[]> LoadAsync<T>(params string[] ids);

        Task<T> LoadAsync<T>(string id);

        IQueryable<T> Query<T>();

        IQueryable<T> Query<T>(string indexName);

        Task SaveChangesAsync();

        Task StoreAsync(object entity, string id);

        Task StoreAsync(object entity);

        int MaxNumberOfRequestsPerSession { get; set; }

        bool UseOptimisticConcurrency { get; set; }
    }
}
