// Stand-in for the RavenDB client 2.5 (not served here): the client contracts — store, sessions, queries, streams
// and changes — and the types LazyDocumentStore only passes through.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Raven.Abstractions.Commands;
using Raven.Abstractions.Data;
using Raven.Client.Changes;
using Raven.Client.Connection;
using Raven.Client.Connection.Async;
using Raven.Client.Document;
using Raven.Client.Indexes;
using Raven.Client.Linq;

namespace Raven.Client
{
    public interface IDocumentStore : IDisposable
    {
        event EventHandler AfterDispose;

        bool WasDisposed { get; }

        IDisposable AggressivelyCacheFor(TimeSpan cacheDuration);

        IDisposable AggressivelyCache();

        IDisposable DisableAggressiveCaching();

        IDisposable SetRequestsTimeoutFor(TimeSpan timeout);

        NameValueCollection SharedOperationsHeaders { get; }

        HttpJsonRequestFactory JsonRequestFactory { get; }

        string Identifier { get; set; }

        IDocumentStore Initialize();

        IAsyncDatabaseCommands AsyncDatabaseCommands { get; }

        IAsyncDocumentSession OpenAsyncSession();

        IAsyncDocumentSession OpenAsyncSession(string database);

        IDocumentSession OpenSession();

        IDocumentSession OpenSession(string database);

        IDocumentSession OpenSession(OpenSessionOptions sessionOptions);

        IDatabaseCommands DatabaseCommands { get; }

        void ExecuteIndex(AbstractIndexCreationTask indexCreationTask);

        void ExecuteTransformer(AbstractTransformerCreationTask transformerCreationTask);

        DocumentConvention Conventions { get; }

        string Url { get; }

        Etag GetLastWrittenEtag();

        BulkInsertOperation BulkInsert(string database = null, BulkInsertOptions options = null);

        IDatabaseChanges Changes(string database = null);
    }

    public interface IDocumentSession : IDisposable
    {
        IAdvancedSessionOperations Advanced { get; }

        T Load<T>(string id);

        T[] Load<T>(params string[] ids);

        T[] Load<T>(IEnumerable<string> ids);

        T Load<T>(ValueType id);

        T[] Load<T>(params ValueType[] ids);

        T[] Load<T>(IEnumerable<ValueType> ids);

        IRavenQueryable<T> Query<T>();

        IRavenQueryable<T> Query<T>(string indexName);

        void Store(object entity);

        void Store(object entity, string id);

        void Delete<T>(T entity);

        void SaveChanges();
    }

    public interface IAsyncDocumentSession : IDisposable
    {
        IAdvancedSessionOperations Advanced { get; }

        Task<T> LoadAsync<T>(string id);

        Task<T[]> LoadAsync<T>(params string[] ids);

        Task<T[]> LoadAsync<T>(IEnumerable<string> ids);

        Task<T> LoadAsync<T>(ValueType id);

        Task<T[]> LoadAsync<T>(params ValueType[] ids);

        Task<T[]> LoadAsync<T>(IEnumerable<ValueType> ids);

        IRavenQueryable<T> Query<T>();

        IRavenQueryable<T> Query<T>(string indexName);

        Task StoreAsync(object entity);

        Task StoreAsync(object entity, string id);

        void Delete<T>(T entity);

        Task SaveChangesAsync();
    }

    public interface IAdvancedSessionOperations
    {
        bool UseOptimisticConcurrency { get; set; }

        int MaxNumberOfRequestsPerSession { get; set; }

        DocumentStream<T> Stream<T>(string startsWith);

        Task<IAsyncEnumerator<StreamResult<T>>> StreamAsync<T>(string startsWith, string matches, int start, int pageSize);

        void Defer(params ICommandData[] commands);
    }

    public interface IDocumentQueryCustomization
    {
        IDocumentQueryCustomization WaitForNonStaleResultsAsOfNow();

        IDocumentQueryCustomization WaitForNonStaleResultsAsOfNow(TimeSpan waitTimeout);

        IDocumentQueryCustomization WaitForNonStaleResultsAsOf(DateTime cutOff);
    }

    public interface IAsyncEnumerator<T> : IDisposable
    {
        Task<bool> MoveNextAsync();

        T Current { get; }
    }
}

namespace Raven.Client.Linq
{
    public interface IRavenQueryable<T> : IOrderedQueryable<T>
    {
        IRavenQueryable<T> Customize(Action<IDocumentQueryCustomization> action);
    }
}

namespace Raven.Client.Changes
{
    public interface IObservableWithTask<T> : IObservable<T>
    {
    }

    public interface IDatabaseChanges
    {
        bool Connected { get; }

        event EventHandler ConnectionStatusChanged;

        IObservableWithTask<IndexChangeNotification> ForIndex(string indexName);

        IObservableWithTask<DocumentChangeNotification> ForDocument(string docId);

        IObservableWithTask<DocumentChangeNotification> ForAllDocuments();

        IObservableWithTask<IndexChangeNotification> ForAllIndexes();

        IObservableWithTask<DocumentChangeNotification> ForDocumentsStartingWith(string docIdPrefix);
    }
}

namespace Raven.Client.Connection
{
    public interface IDatabaseCommands
    {
    }

    public class HttpJsonRequestFactory
    {
    }
}

namespace Raven.Client.Connection.Async
{
    public interface IAsyncDatabaseCommands
    {
    }
}

namespace Raven.Client.Indexes
{
    public abstract class AbstractIndexCreationTask
    {
    }

    public abstract class AbstractTransformerCreationTask
    {
    }
}
