// Stand-in for the RavenDB client 2.5 and its server at once (not served here): a document store over the
// in-process database registered for its Url, with conventions, bulk insert and change notifications.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Raven.Abstractions.Data;
using Raven.Client.Changes;
using Raven.Client.Connection;
using Raven.Client.Connection.Async;
using Raven.Client.Indexes;

namespace Raven.Client.Document
{
    public class DocumentStore : IDocumentStore
    {
        InMemoryDatabase _database;
        string _identifier;
        Etag _lastWrittenEtag;

        public DocumentStore()
        {
            Conventions = new DocumentConvention();
            SharedOperationsHeaders = new NameValueCollection();
        }

        public event EventHandler AfterDispose;

        public string Url { get; set; }

        public DocumentConvention Conventions { get; private set; }

        // Headers a server store would send with each request; the in-process store sends none.
        public NameValueCollection SharedOperationsHeaders { get; private set; }

        public string Identifier
        {
            get { return _identifier ?? Url; }
            set { _identifier = value; }
        }

        public bool WasDisposed { get; private set; }

        public IDocumentStore Initialize()
        {
            _database = InMemoryDatabase.For(Url);
            return this;
        }

        public IDocumentSession OpenSession()
        {
            // Before Initialize the session gets a null database here. RavenDB instead throws an
            // InvalidOperationException when a session is opened on a store that is not
            // initialized.
            return new DocumentSession(this, _database);
        }

        public IDocumentSession OpenSession(string database)
        {
            return new DocumentSession(this, Database(database));
        }

        // The options carry nothing this store would use.
        public IDocumentSession OpenSession(OpenSessionOptions sessionOptions)
        {
            return OpenSession();
        }

        public IAsyncDocumentSession OpenAsyncSession()
        {
            return new DocumentSession(this, _database);
        }

        public IAsyncDocumentSession OpenAsyncSession(string database)
        {
            return new DocumentSession(this, Database(database));
        }

        public BulkInsertOperation BulkInsert(string database = null, BulkInsertOptions options = null)
        {
            return new BulkInsertOperation(this, Database(database));
        }

        public IDatabaseChanges Changes(string database = null)
        {
            return new DatabaseChanges(this, Database(database));
        }

        public Etag GetLastWrittenEtag()
        {
            return _lastWrittenEtag;
        }

        // The in-process store has no cache and sends no requests: these scopes have nothing to switch or undo.
        public IDisposable AggressivelyCacheFor(TimeSpan cacheDuration)
        {
            return Disposable.Empty;
        }

        public IDisposable AggressivelyCache()
        {
            return Disposable.Empty;
        }

        public IDisposable DisableAggressiveCaching()
        {
            return Disposable.Empty;
        }

        public IDisposable SetRequestsTimeoutFor(TimeSpan timeout)
        {
            return Disposable.Empty;
        }

        public IDatabaseCommands DatabaseCommands
        {
            get { throw new NotSupportedException("The in-memory document store has no low-level database commands."); }
        }

        public IAsyncDatabaseCommands AsyncDatabaseCommands
        {
            get { throw new NotSupportedException("The in-memory document store has no low-level database commands."); }
        }

        public HttpJsonRequestFactory JsonRequestFactory
        {
            get { throw new NotSupportedException("The in-memory document store sends no HTTP requests."); }
        }

        public void ExecuteIndex(AbstractIndexCreationTask indexCreationTask)
        {
            throw new NotSupportedException("The in-memory document store keeps no indexes; queries read the collection.");
        }

        public void ExecuteTransformer(AbstractTransformerCreationTask transformerCreationTask)
        {
            throw new NotSupportedException("The in-memory document store keeps no transformers.");
        }

        public void Dispose()
        {
            WasDisposed = true;
            var handler = AfterDispose;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        internal void Written(Etag etag)
        {
            _lastWrittenEtag = etag ?? _lastWrittenEtag;
        }

        internal string Serialize(object entity)
        {
            return JsonConvert.SerializeObject(entity, Settings());
        }

        internal object Deserialize(string json, Type type)
        {
            return JsonConvert.DeserializeObject(json, type, Settings());
        }

        JsonSerializerSettings Settings()
        {
            return new JsonSerializerSettings { ContractResolver = Conventions.JsonContractResolver };
        }

        InMemoryDatabase Database(string database)
        {
            return database == null ? _database : InMemoryDatabase.For(Url.TrimEnd('/') + "/databases/" + database);
        }
    }

    public class DocumentConvention
    {
        public DocumentConvention()
        {
            JsonContractResolver = new DefaultContractResolver();
        }

        public IContractResolver JsonContractResolver { get; set; }
    }

    public class OpenSessionOptions
    {
    }

    // Collects the documents and writes them as one batch when disposed, as a bulk insert ends.
    public class BulkInsertOperation : IDisposable
    {
        readonly DocumentStore _store;
        readonly InMemoryDatabase _database;
        readonly List<DocumentWrite> _writes = new List<DocumentWrite>();

        internal BulkInsertOperation(DocumentStore store, InMemoryDatabase database)
        {
            _store = store;
            _database = database;
        }

        public void Store(object entity, string id)
        {
            _writes.Add(new DocumentWrite { Id = id, Collection = DocumentSession.CollectionName(entity.GetType()), Json = _store.Serialize(entity) });
        }

        public void Dispose()
        {
            _store.Written(_database.Commit(_writes));
            _writes.Clear();
        }
    }

    class DatabaseChanges : IDatabaseChanges
    {
        readonly DocumentStore _store;
        readonly InMemoryDatabase _database;

        public DatabaseChanges(DocumentStore store, InMemoryDatabase database)
        {
            _store = store;
            _database = database;
        }

        // In process there is no connection to lose: it lasts until the store is disposed.
        public bool Connected
        {
            get { return !_store.WasDisposed; }
        }

        public event EventHandler ConnectionStatusChanged
        {
            // Disposal of the store is the only status change here, so handlers run only then.
            // RavenDB also raises this event when its changes connection drops or reconnects.
            add { _store.AfterDispose += value; }
            remove { _store.AfterDispose -= value; }
        }

        public IObservableWithTask<DocumentChangeNotification> ForDocument(string docId)
        {
            return Documents(n => string.Equals(n.Id, docId, StringComparison.OrdinalIgnoreCase));
        }

        public IObservableWithTask<DocumentChangeNotification> ForDocumentsStartingWith(string docIdPrefix)
        {
            return Documents(n => n.Id.StartsWith(docIdPrefix, StringComparison.OrdinalIgnoreCase));
        }

        public IObservableWithTask<DocumentChangeNotification> ForAllDocuments()
        {
            return Documents(n => true);
        }

        // No index exists, so these never fire.
        public IObservableWithTask<IndexChangeNotification> ForIndex(string indexName)
        {
            return new ObservableWithTask<IndexChangeNotification>(Observable.Never<IndexChangeNotification>());
        }

        public IObservableWithTask<IndexChangeNotification> ForAllIndexes()
        {
            return new ObservableWithTask<IndexChangeNotification>(Observable.Never<IndexChangeNotification>());
        }

        IObservableWithTask<DocumentChangeNotification> Documents(Func<DocumentChangeNotification, bool> predicate)
        {
            return new ObservableWithTask<DocumentChangeNotification>(_database.Changes.Where(predicate));
        }
    }

    class ObservableWithTask<T> : IObservableWithTask<T>
    {
        readonly IObservable<T> _inner;

        public ObservableWithTask(IObservable<T> inner)
        {
            _inner = inner;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return _inner.Subscribe(observer);
        }
    }
}
