/*
 * Serves as the working context for one restorer in one section. Source data is read through
 * IDataAccessor, existing documents are read through an async Raven session, and writes go through
 * a bulk insert. Every progress event is tagged with the section name. The session and the bulk
 * insert are created only on first use. ReportComplete flushes them, and Dispose releases whatever
 * ReportComplete did not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Raven.Abstractions.Data;
using Raven.Client;
using Raven.Client.Document;
using Sollavo.Core;
using Sollavo.Core.Data.Accessor;
using Sollavo.ServerHost.Client.UI;
using Sollavo.UI.Wpf.UI.Progress;

namespace Sollavo.ServerHost.Client.RestoreFromFiles
{
    public class RestoreItemContext : IRestoreContext, IDisposable
    {
        /// <summary>
        /// Created on the first Store call.
        /// </summary>
        private readonly Lazy<BulkInsertOperation> _bulkInsert;
        /// <summary>
        /// Lazy keeps IsValueCreated true after the bulk insert is disposed, so this flag stops
        /// Dispose from disposing it a second time after ReportComplete.
        /// </summary>
        private bool _bulkInsertDisposed;

        private readonly IDataAccessor _dataAccessor;
        private readonly IDocumentStore _database;
        private readonly SectionProgress _section;
        private readonly IProgressWithEvent<RestoreProgressEventArgs> _progress;
        /// <summary>
        /// Opened on the first LoadDocument or LoadDocuments call.
        /// </summary>
        private readonly Lazy<IAsyncDocumentSession> _session;

        public CancellationToken CancellationToken { get; private set; }

        public void ThrowIfCancellationRequested()
        {
            CancellationToken.ThrowIfCancellationRequested();
        }

        public RestoreItemContext(IDataAccessor dataAccessor, IDocumentStore database, SectionProgress section, IProgressWithEvent<RestoreProgressEventArgs> progress, CancellationToken cancellationToken)
        {
            _dataAccessor = dataAccessor;
            _database = database;
            _section = section;
            _progress = progress;

            _session = new Lazy<IAsyncDocumentSession>(() => _database.OpenAsyncSession());
            _bulkInsert = new Lazy<BulkInsertOperation>(() => _database.BulkInsert());

            CancellationToken = cancellationToken;
        }

        public Task<IEnumerable<string>> GetIdsStartingWithAsync(string idPrefix)
        {
            // Runs the listing on the thread pool and returns only the ids.
            return Task.Run(() => _dataAccessor.List(idPrefix).Select(s => s.Id));
        }

        public Task<T> LoadData<T>(string id)
        {
            // The load runs synchronously on the caller's thread; the task is already completed
            // when returned.
            return Task.FromResult(_dataAccessor.Load<T>(id));
        }

        public async Task<T> LoadDocument<T>(string id)
        {
            return await _session.Value.LoadAsync<T>(id);
        }

        public async Task<T[]> LoadDocuments<T>(params string[] ids)
        {
            return await _session.Value.LoadAsync<T>(ids);
        }

        public async Task Store<T>(T document, string id)
        {
            // The write is queued on the shared bulk insert and is flushed when ReportComplete
            // disposes it.
            _bulkInsert.Value.Store(document, id);

            // Each stored document counts as one completed item in the section's progress.
            ReportItemComplete();
        }

        public void ReportStarted()
        {
            _progress.Report(new RestoreProgressEventArgs(RestoreProgressEventType.None, _section.Name, SectionProgressEventType.Started));
        }

        public void ReportComplete()
        {
            // Disposing the bulk insert finishes its writes before the section is marked
            // Completed.
            if (_bulkInsert.IsValueCreated)
            {
                _bulkInsert.Value.Dispose();
                _bulkInsertDisposed = true;
            }

            if (_session.IsValueCreated)
            {
                // Blocks until the session's changes are saved. A failure here throws to
                // SafeRestoreAsync, which then reports the section as Failed instead.
                _session.Value.SaveChangesAsync().Wait();
            }

            _progress.Report(new RestoreProgressEventArgs(RestoreProgressEventType.None, _section.Name, SectionProgressEventType.Completed));
        }

        public void ReportTotalItems(int count)
        {
            _progress.Report(new RestoreProgressEventArgs(RestoreProgressEventType.None, _section.Name, SectionProgressEventType.TotalItems, count));
        }

        public void ReportItemSkipped()
        {
            _progress.Report(new RestoreProgressEventArgs(RestoreProgressEventType.None, _section.Name, SectionProgressEventType.ItemSkipped));
        }

        public void ReportItemComplete()
        {
            _progress.Report(new RestoreProgressEventArgs(RestoreProgressEventType.None, _section.Name, SectionProgressEventType.ItemComplete));
        }

        public void ReportCancelled()
        {
            _progress.Report(new RestoreProgressEventArgs(RestoreProgressEventType.None, _section.Name, SectionProgressEventType.Canceled));
        }

        public void ReportError()
        {
            _progress.Report(new RestoreProgressEventArgs(RestoreProgressEventType.None, _section.Name, SectionProgressEventType.Failed));
        }

        /// <summary>
        /// When ReportComplete was not reached, for example after an error or a cancel, the session
        /// is disposed without SaveChangesAsync, so its unsaved changes are not written.
        /// </summary>
        public void Dispose()
        {
            if (!_bulkInsertDisposed && _bulkInsert.IsValueCreated)
            {
                _bulkInsert.Value.Dispose();
            }

            if (_session.IsValueCreated)
            {
                _session.Value.Dispose();
            }
        }
    }
}
