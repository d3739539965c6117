/*
 * Puts off building the real Raven document store until a member first needs it, then forwards
 * every IDocumentStore member to that store through Inner. Inner holds _lockObj and throws
 * ObjectDisposedException once Dispose has run, so no call after disposal can create or reach a
 * store. The factory's store gets LogInnerDispose attached, which logs a stack trace when the
 * inner store is disposed from elsewhere. Dispose detaches that handler before it disposes the
 * store itself.
 */
using System;
using Raven.Client;
using Raven.Client.Connection;
using Raven.Client.Connection.Async;
using Raven.Client.Document;
using Raven.Client.Indexes;
using Sollavo.ServerHost.Client;

namespace Sollavo.StorageServices.Raven
{
    public class LazyDocumentStore : IDocumentStore
    {
        private readonly Lazy<IDocumentStore> _inner;

        private bool _isDisposed = false;
        private readonly object _lockObj = new object();
        
        public LazyDocumentStore(Func<IDocumentStore> documentStoreFactory)
        {
            // The Lazy is created non-thread-safe; the lock taken in Inner and in Dispose is what
            // serializes creation of the store.
            _inner = new Lazy<IDocumentStore>(
                () => 
                    {
                        var store = documentStoreFactory();
                        // This subscription lets a disposal of the inner store by other code be
                        // logged with the stack that caused it.
                        store.AfterDispose += LogInnerDispose;

                        return store;
                    },
                false);
        }

        private void LogInnerDispose(object sender, EventArgs e)
        {
            var store = (IDocumentStore)sender;

            // The handler unsubscribes itself, so each store logs its disposal at most once.
            store.AfterDispose -= LogInnerDispose;
            
            var trace = new System.Diagnostics.StackTrace();
            Gibraltar.Agent.Log.TraceInformation("Raven DocumentStore disposed; calling stack is:\n{0}", trace.ToString());
        }

        private IDocumentStore Inner
        {
            get 
            {
                // The lock covers only the disposed check and fetching the store; the forwarded
                // call itself runs outside it.
                lock (_lockObj)
                {
                    if (WasDisposed)
                    {
                        throw new ObjectDisposedException("LazyDocumentStore", "The document store has already been disposed and cannot be used.");
                    }

                    // The first access runs documentStoreFactory; later accesses return the same
                    // store.
                    return _inner.Value;
                }
            }
        }

        public System.IDisposable AggressivelyCacheFor(TimeSpan cacheDuration)
        {
            return Inner.AggressivelyCacheFor(cacheDuration);
        }

        public System.IDisposable AggressivelyCache()
        {
            return Inner.AggressivelyCache();
        }

        public IAsyncDatabaseCommands AsyncDatabaseCommands
        {
            get { return Inner.AsyncDatabaseCommands; }
        }

        public DocumentConvention Conventions
        {
            get { return Inner.Conventions; }
        }

        public IDatabaseCommands DatabaseCommands
        {
            get { return Inner.DatabaseCommands; }
        }

        public System.IDisposable DisableAggressiveCaching()
        {
            return Inner.DisableAggressiveCaching();
        }

        public System.IDisposable SetRequestsTimeoutFor(TimeSpan timeout)
        {
            return Inner.SetRequestsTimeoutFor(timeout);
        }

        public void ExecuteIndex(AbstractIndexCreationTask indexCreationTask)
        {
            Inner.ExecuteIndex(indexCreationTask);
        }

        public void ExecuteTransformer(AbstractTransformerCreationTask transformerCreationTask)
        {
            Inner.ExecuteTransformer(transformerCreationTask);
        }

        public global::Raven.Abstractions.Data.Etag GetLastWrittenEtag()
        {
            return Inner.GetLastWrittenEtag();
        }

        public string Identifier
        {
            get { return Inner.Identifier; }
            // Even the setter goes through Inner, so setting Identifier creates the store if it
            // does not exist yet.
            set { Inner.Identifier = value; }
        }

        public IDocumentStore Initialize()
        {
            // Initialize is forwarded like any other member; creating the store through the
            // factory does not call it here.
            return Inner.Initialize();
        }

        public HttpJsonRequestFactory JsonRequestFactory
        {
            get { return Inner.JsonRequestFactory; }
        }

        public IAsyncDocumentSession OpenAsyncSession(string database)
        {
            return Inner.OpenAsyncSession(database);
        }

        public IAsyncDocumentSession OpenAsyncSession()
        {
            return Inner.OpenAsyncSession();
        }

        public IDocumentSession OpenSession(OpenSessionOptions sessionOptions)
        {
            return Inner.OpenSession(sessionOptions);
        }

        public IDocumentSession OpenSession(string database)
        {
            return Inner.OpenSession(database);
        }

        public IDocumentSession OpenSession()
        {
            return Inner.OpenSession();
        }

        public System.Collections.Specialized.NameValueCollection SharedOperationsHeaders
        {
            get { return Inner.SharedOperationsHeaders; }
        }

        public string Url
        {
            get { return Inner.Url; }
        }

        public event EventHandler AfterDispose
        {
            // Subscribing forwards to the inner store, so it creates the store when needed and
            // throws after Dispose.
            add { Inner.AfterDispose+=value; }
            remove { Inner.AfterDispose-=value; } 
        }

        public bool WasDisposed
        {
            // Read without the lock; it reports only this wrapper's Dispose, not a disposal of the
            // inner store by other code.
            get { return _isDisposed; }
        }

        public void Dispose()
        {
            lock (_lockObj)
            {
                if (_isDisposed)
                {
                    // A second Dispose returns here, so the inner store is disposed at most once.
                    return;
                }

                _isDisposed = true;

                // The inner store is disposed only if it was ever created, so disposing an unused
                // wrapper never runs the factory.
                if (_inner != null && _inner.IsValueCreated)
                {
                    var store = _inner.Value;

                    // The handler is detached first so this expected disposal does not trigger
                    // LogInnerDispose.
                    store.AfterDispose -= LogInnerDispose;
                    store.Dispose();
                }
            }
        }

        public BulkInsertOperation BulkInsert(string database = null, global::Raven.Abstractions.Data.BulkInsertOptions options = null)
        {
            return Inner.BulkInsert(database, options);
        }

        public global::Raven.Client.Changes.IDatabaseChanges Changes(string database = null)
        {
            return Inner.Changes(database);
        }

    }
}
