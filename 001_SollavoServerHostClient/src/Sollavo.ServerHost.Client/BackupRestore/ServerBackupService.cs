/*
 * Stores backup and restore manifests in a document database and streams their status changes, and
 * transfers backup files over HTTP to the file server URL. Each queue method stamps, stores and
 * saves a manifest, then returns a cold observable. On each subscription that observable watches
 * the manifest's document, reloads it on every change and completes after the first update in a
 * final state. The cancel methods change only jobs that are still pending.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net.Http;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace Sollavo.ServerHost.Client.BackupRestore
{
    /// <summary>
    /// Exported to MEF under IBackupService.
    /// </summary>
    [Export(typeof(IBackupService))]
    public class ServerBackupService : IBackupService
    {
        readonly Core.Data.IDatabase _database;
        readonly string _fileServerUrl;
        readonly HttpMessageHandler _messageHandler;

        /// <summary>
        /// The file server URL is the endpoint of the provider's "WebServer" entry, so the provider
        /// must already hold that entry; its indexer returns null for a missing id.
        /// </summary>
        [ImportingConstructor]
        public ServerBackupService(Core.Data.IDatabase database, Administration.ServerInfoProvider serverInfoProvider)
            : this(database, serverInfoProvider["WebServer"].EndPoint, null)
        {
        }

        /// <summary>
        /// messageHandler may be null, in which case the HTTP methods create an HttpClient with its
        /// default handler.
        /// </summary>
        public ServerBackupService(Core.Data.IDatabase database, string fileServerUrl, HttpMessageHandler messageHandler)
        {
            if (database == null)
                throw new ArgumentNullException("database", "database is null.");
            if (string.IsNullOrEmpty(fileServerUrl))
                throw new ArgumentException("fileServerUrl is null or empty.", "fileServerUrl");

            _fileServerUrl = fileServerUrl;
            _database = database;
            _messageHandler = messageHandler;
        }

        /// <summary>
        /// The manifest is saved before the observable is built, and the observable loads and
        /// watches manifest.Id.
        /// </summary>
        async public Task<IObservable<BackupManifest>> QueueBackupAsync(BackupManifest manifest)
        {
            using (var session = _database.OpenAsyncSession())
            {
                manifest.SubmittedTimestamp = DateTimeOffset.UtcNow;
                await session.StoreAsync(manifest).ConfigureAwait(false);
                await session.SaveChangesAsync().ConfigureAwait(false);
            }

            return Observable.Create<BackupManifest>(
                async o =>
                {
                    var updates = new ReplaySubject<BackupManifest>();
                    // The change feed is subscribed before the initial load, and the ReplaySubject
                    // buffers the updates that arrive while that load is awaited, so none are
                    // lost. Each notification reloads the document; .Result blocks until the
                    // reload finishes, and null results are dropped.
                    var changes = _database.Changes().ForDocument(manifest.Id)
                                     .Select(cn => GetBackupStatusAsync(cn.Id))
                                     .Where(status => status != null && status.Result != null)
                                     .Select(status => status.Result)
                                     .Subscribe(updates);
                    var manifestFromDb = await GetBackupStatusAsync(manifest.Id);
                    // StartWith puts the freshly loaded manifest first. For example, a load
                    // reading Pending followed by changes to InProgress and then Completed emits
                    // all three and then completes. Disposing the subscription ends both the
                    // change feed and the observer.
                    return new CompositeDisposable(changes, TakeWhileInclusive(updates.StartWith(manifestFromDb), NotInFinalState)
                                  .Subscribe(o));
                });
        }

        /// <summary>
        /// Works the same way as QueueBackupAsync but for restore manifests.
        /// </summary>
        async public Task<IObservable<RestoreManifest>> QueueRestoreAsync(RestoreManifest manifest)
        {
            using (var session = _database.OpenAsyncSession())
            {
                manifest.SubmittedTimestamp = DateTimeOffset.UtcNow;
                await session.StoreAsync(manifest).ConfigureAwait(false);
                await session.SaveChangesAsync().ConfigureAwait(false);
            }

            return Observable.Create<RestoreManifest>(
                async o =>
                {
                    var updates = new ReplaySubject<RestoreManifest>();
                    var changes = _database.Changes().ForDocument(manifest.Id)
                        .Select(
                            cn => GetRestoreStatusAsync(cn.Id))
                        .Where(status => status != null && status.Result != null)
                        .Select(status => status.Result)
                        .Subscribe(updates);

                    var manifestFromDb = await GetRestoreStatusAsync(manifest.Id);

                    return new CompositeDisposable(changes, TakeWhileInclusive(updates.StartWith(manifestFromDb), NotInFinalState)
                        .Subscribe(o));
                });
        }

        /// <summary>
        /// Opens a new session on each call, so every status read loads from the database again.
        /// </summary>
        async public Task<BackupManifest> GetBackupStatusAsync(string id)
        {
            using (var session = _database.OpenAsyncSession())
            {
                return await session.LoadAsync<BackupManifest>(id).ConfigureAwait(false);
            }
        }

        async public Task<RestoreManifest> GetRestoreStatusAsync(string id)
        {
            using (var session = _database.OpenAsyncSession())
            {
                return await session.LoadAsync<RestoreManifest>(id).ConfigureAwait(false);
            }
        }

        public Task<System.IO.Stream> DownloadBackupAsync(string id)
        {
            var client = _messageHandler == null ? new HttpClient() : new HttpClient(_messageHandler);
            UriBuilder uriBuilder = new UriBuilder(_fileServerUrl);
            uriBuilder.Path += "backup/{0}".FormatWith(id);
            return client.GetStreamAsync(uriBuilder.Uri);
        }

        /// <summary>
        /// Sends the stream with PUT to the base path plus "backup" and throws on a non-success
        /// status code. The response body is read as JSON for the resulting manifest.
        /// </summary>
        async public Task<BackupManifest> UploadBackupAsync(System.IO.Stream stream)
        {
            using (var client = _messageHandler == null ? new HttpClient() : new HttpClient(_messageHandler))
            {
                UriBuilder uriBuilder = new UriBuilder(_fileServerUrl);
                uriBuilder.Path += "backup";
                var result = await client.PutAsync(uriBuilder.Uri, new StreamContent(stream));
                result.EnsureSuccessStatusCode();
                var manifestString = await result.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<BackupManifest>(manifestString);
            }
        }

        /// <summary>
        /// Loads all the given ids in one session and skips ids that load as null. Only a Pending
        /// job becomes Cancelled and gets a log entry stamped with local time. A single save
        /// commits every change.
        /// </summary>
        async public Task CancelBackupsAsync(IEnumerable<string> manifestIds)
        {
            using (var session = _database.OpenAsyncSession())
            {
                var manifests = await session.LoadAsync<BackupManifest>(manifestIds).ConfigureAwait(false);
                foreach (var manifest in manifests.WhereNotNull())
                {
                    if (manifest.Status == BackupStatus.Pending)
                    {
                        manifest.Status = BackupStatus.Cancelled;
                        manifest.Log.Add(new KeyValuePair<DateTimeOffset, string>(DateTimeOffset.Now, "Cancelled by user"));
                    }
                }

                await session.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        async public Task CancelRestoresAsync(IEnumerable<string> manifestIds)
        {
            using (var session = _database.OpenAsyncSession())
            {
                var manifests = await session.LoadAsync<RestoreManifest>(manifestIds).ConfigureAwait(false);
                foreach (var manifest in manifests.WhereNotNull())
                {
                    if (manifest.Status == RestoreStatus.Pending)
                    {
                        manifest.Status = RestoreStatus.Cancelled;
                        manifest.Log.Add(new KeyValuePair<DateTimeOffset, string>(DateTimeOffset.Now, "Cancelled by user"));
                    }
                }

                await session.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// True until the status is Completed, Failed, Cancelled or Skipped; Pending and InProgress
        /// keep the stream open.
        /// </summary>
        public static bool NotInFinalState(BackupManifest m)
        {
            return m.Status != BackupStatus.Completed && m.Status != BackupStatus.Failed && m.Status != BackupStatus.Cancelled && m.Status != BackupStatus.Skipped;
        }

        private static bool NotInFinalState(RestoreManifest m)
        {
            return m.Status != RestoreStatus.Completed && m.Status != RestoreStatus.Failed && m.Status != RestoreStatus.Cancelled && m.Status != RestoreStatus.Skipped;
        }

        /// <summary>
        /// Subscribes to the source twice: once to pass items while the predicate holds, and once
        /// to take the first item that fails it. For example, with 1, 2, 5 and x &lt; 3 it yields
        /// 1, 2, 5 and then completes.
        /// </summary>
        static IObservable<T> TakeWhileInclusive<T>(IObservable<T> source, Func<T, bool> predicate)
        {
            return source.TakeWhile(predicate).Merge(source.SkipWhile(predicate).Take(1));
        }
    }
}
