// Stand-in for the RavenDB client 2.5 (not served here): the unit of work over the in-memory database — load, store,
// delete, queries over a collection, streams by id prefix, deferred deletes and optimistic concurrency.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Raven.Abstractions.Commands;
using Raven.Abstractions.Data;
using Raven.Client.Linq;

namespace Raven.Client.Document
{
    class DocumentSession : IDocumentSession, IAsyncDocumentSession, IAdvancedSessionOperations
    {
        readonly DocumentStore _store;
        readonly InMemoryDatabase _database;
        readonly List<Tracked> _tracked = new List<Tracked>();
        readonly List<ICommandData> _deferred = new List<ICommandData>();

        public DocumentSession(DocumentStore store, InMemoryDatabase database)
        {
            _store = store;
            _database = database;
            // The limit is only stored, and nothing here counts requests. RavenDB throws once a
            // session goes over it; its default is also 30.
            MaxNumberOfRequestsPerSession = 30;
        }

        public IAdvancedSessionOperations Advanced
        {
            get { return this; }
        }

        public bool UseOptimisticConcurrency { get; set; }

        public int MaxNumberOfRequestsPerSession { get; set; }

        /// <summary>
        /// Adds a plain "s" to the type name, so Order gives Orders but Company gives Companys.
        /// RavenDB pluralizes by English rules and would use Companies, so ids built from this
        /// name, as Load with a number builds them, differ for such types.
        /// </summary>
        public static string CollectionName(Type type)
        {
            return type.Name + "s";
        }

        public T Load<T>(string id)
        {
            var tracked = Find(id);
            if (tracked == null)
            {
                var document = _database.Get(id);
                tracked = document == null ? null : Track(document, typeof(T));
            }

            return tracked == null || tracked.Deleted ? default(T) : (T)tracked.Entity;
        }

        public T[] Load<T>(params string[] ids)
        {
            return Load<T>((IEnumerable<string>)ids);
        }

        public T[] Load<T>(IEnumerable<string> ids)
        {
            return ids.Select(id => Load<T>(id)).ToArray();
        }

        public T Load<T>(ValueType id)
        {
            return Load<T>(string.Format(CultureInfo.InvariantCulture, "{0}/{1}", CollectionName(typeof(T)), id));
        }

        public T[] Load<T>(params ValueType[] ids)
        {
            return Load<T>((IEnumerable<ValueType>)ids);
        }

        public T[] Load<T>(IEnumerable<ValueType> ids)
        {
            return ids.Select(id => Load<T>(id)).ToArray();
        }

        public Task<T> LoadAsync<T>(string id)
        {
            return Task.FromResult(Load<T>(id));
        }

        public Task<T[]> LoadAsync<T>(params string[] ids)
        {
            return Task.FromResult(Load<T>(ids));
        }

        public Task<T[]> LoadAsync<T>(IEnumerable<string> ids)
        {
            return Task.FromResult(Load<T>(ids));
        }

        public Task<T> LoadAsync<T>(ValueType id)
        {
            return Task.FromResult(Load<T>(id));
        }

        public Task<T[]> LoadAsync<T>(params ValueType[] ids)
        {
            return Task.FromResult(Load<T>(ids));
        }

        public Task<T[]> LoadAsync<T>(IEnumerable<ValueType> ids)
        {
            return Task.FromResult(Load<T>(ids));
        }

        public IRavenQueryable<T> Query<T>()
        {
            // Returns every document of the collection and filters them in memory over the
            // session's own entities, so unsaved edits to tracked entities change the result.
            // RavenDB filters the stored data on the server and gives at most 128 results when no
            // Take is set.
            return new RavenQueryable<T>(ReadCollection<T>());
        }

        // The store keeps no indexes: a query on any index reads the collection of T.
        public IRavenQueryable<T> Query<T>(string indexName)
        {
            return Query<T>();
        }

        public void Store(object entity)
        {
            var property = entity.GetType().GetProperty("Id");
            Store(entity, property == null ? null : property.GetValue(entity) as string);
        }

        public void Store(object entity, string id)
        {
            if (_tracked.Any(t => ReferenceEquals(t.Entity, entity)))
            {
                return;
            }

            id = string.IsNullOrEmpty(id) ? _database.NextId(CollectionName(entity.GetType())) : id;
            SetId(entity, id);
            // Another object stored under the same id silently replaces the tracked one. RavenDB
            // throws a NonUniqueObjectException when a different object is stored with an id the
            // session already tracks.
            _tracked.RemoveAll(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase));
            _tracked.Add(new Tracked { Id = id, Entity = entity });
        }

        public Task StoreAsync(object entity)
        {
            Store(entity);
            return Task.CompletedTask;
        }

        public Task StoreAsync(object entity, string id)
        {
            Store(entity, id);
            return Task.CompletedTask;
        }

        public void Delete<T>(T entity)
        {
            _tracked.First(t => ReferenceEquals(t.Entity, entity)).Deleted = true;
        }

        public void Defer(params ICommandData[] commands)
        {
            _deferred.AddRange(commands);
        }

        public void SaveChanges()
        {
            var writes = new List<KeyValuePair<Tracked, DocumentWrite>>();
            foreach (var tracked in _tracked)
            {
                var json = tracked.Deleted ? null : _store.Serialize(tracked.Entity);
                if (tracked.Deleted || json != tracked.Json)
                {
                    writes.Add(new KeyValuePair<Tracked, DocumentWrite>(tracked, new DocumentWrite
                    {
                        Id = tracked.Id,
                        Collection = CollectionName(tracked.Entity.GetType()),
                        Json = json,
                        CheckEtag = UseOptimisticConcurrency,
                        ExpectedEtag = tracked.Etag
                    }));
                }
            }

            // Only deferred deletes are handled here: any other deferred command fails this cast.
            // RavenDB sends each deferred command in the batch as it is.
            var batch = writes.Select(w => w.Value).Concat(_deferred.Cast<DeleteCommandData>().Select(c => new DocumentWrite { Id = c.Key })).ToList();
            _store.Written(_database.Commit(batch));
            _deferred.Clear();
            foreach (var write in writes)
            {
                write.Key.Etag = write.Value.Etag;
                write.Key.Json = write.Value.Json;
            }

            _tracked.RemoveAll(t => t.Deleted);
        }

        public Task SaveChangesAsync()
        {
            SaveChanges();
            return Task.CompletedTask;
        }

        public DocumentStream<T> Stream<T>(string startsWith)
        {
            return new DocumentStream<T>(ReadStream<T>(startsWith, 0, int.MaxValue));
        }

        public Task<IAsyncEnumerator<StreamResult<T>>> StreamAsync<T>(string startsWith, string matches, int start, int pageSize)
        {
            // The matches pattern is ignored, so every id with the prefix comes back. RavenDB also
            // filters the ids by that wildcard pattern.
            return Task.FromResult<IAsyncEnumerator<StreamResult<T>>>(new AsyncEnumerator<StreamResult<T>>(ReadStream<T>(startsWith, start, pageSize).GetEnumerator()));
        }

        // Unsaved changes are dropped.
        public void Dispose()
        {
            _tracked.Clear();
            _deferred.Clear();
        }

        Tracked Find(string id)
        {
            return _tracked.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        Tracked Track(StoredDocument document, Type type)
        {
            var tracked = new Tracked { Id = document.Id, Entity = Materialize(document, type), Etag = document.Etag };
            tracked.Json = _store.Serialize(tracked.Entity);
            _tracked.Add(tracked);
            return tracked;
        }

        object Materialize(StoredDocument document, Type type)
        {
            var entity = _store.Deserialize(document.Json, type);
            SetId(entity, document.Id);
            return entity;
        }

        static void SetId(object entity, string id)
        {
            var property = entity.GetType().GetProperty("Id");
            if (property != null && property.CanWrite && property.PropertyType == typeof(string))
            {
                property.SetValue(entity, id);
            }
        }

        IEnumerable<T> ReadCollection<T>()
        {
            foreach (var document in _database.Where(d => d.Collection == CollectionName(typeof(T))))
            {
                var tracked = Find(document.Id) ?? Track(document, typeof(T));
                if (!tracked.Deleted)
                {
                    yield return (T)tracked.Entity;
                }
            }
        }

        IEnumerable<StreamResult<T>> ReadStream<T>(string startsWith, int start, int pageSize)
        {
            return _database.Where(d => d.Id.StartsWith(startsWith, StringComparison.OrdinalIgnoreCase))
                .Skip(start)
                .Take(pageSize)
                .Select(d => new StreamResult<T> { Document = (T)Materialize(d, typeof(T)) });
        }

        class Tracked
        {
            public string Id;
            public object Entity;
            public Etag Etag;
            public string Json;
            public bool Deleted;
        }
    }

    class RavenQueryable<T> : IRavenQueryable<T>, IDocumentQueryCustomization
    {
        readonly IQueryable<T> _inner;

        public RavenQueryable(IEnumerable<T> source)
        {
            _inner = source.AsQueryable();
        }

        public Type ElementType
        {
            get { return _inner.ElementType; }
        }

        public Expression Expression
        {
            get { return _inner.Expression; }
        }

        public IQueryProvider Provider
        {
            get { return _inner.Provider; }
        }

        public IRavenQueryable<T> Customize(Action<IDocumentQueryCustomization> action)
        {
            action(this);
            return this;
        }

        // The in-memory store is never stale: there is nothing to wait for.
        public IDocumentQueryCustomization WaitForNonStaleResultsAsOfNow()
        {
            return this;
        }

        public IDocumentQueryCustomization WaitForNonStaleResultsAsOfNow(TimeSpan waitTimeout)
        {
            return this;
        }

        public IDocumentQueryCustomization WaitForNonStaleResultsAsOf(DateTime cutOff)
        {
            return this;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _inner.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    // The documents a stream read; disposing it closes the stream and lets them go.
    public class DocumentStream<T> : IEnumerable<StreamResult<T>>, IDisposable
    {
        IEnumerable<StreamResult<T>> _results;

        internal DocumentStream(IEnumerable<StreamResult<T>> results)
        {
            _results = results;
        }

        public IEnumerator<StreamResult<T>> GetEnumerator()
        {
            return _results.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            _results = Enumerable.Empty<StreamResult<T>>();
        }
    }

    class AsyncEnumerator<T> : IAsyncEnumerator<T>
    {
        readonly IEnumerator<T> _inner;

        public AsyncEnumerator(IEnumerator<T> inner)
        {
            _inner = inner;
        }

        public T Current
        {
            get { return _inner.Current; }
        }

        public Task<bool> MoveNextAsync()
        {
            return Task.FromResult(_inner.MoveNext());
        }

        public void Dispose()
        {
            _inner.Dispose();
        }
    }
}
