// Stand-in for the product's server host (not available here): its backup service. It processes the pending
// BackupManifests/ and RestoreManifests/ of its Raven database as their change notifications arrive (and those
// already pending when it starts), one at a time: InProgress, then Completed or Failed. A backup is the zip
// <folder>/<manifest id>.atxbackup holding the manifest, the listed documents (with their collection) and the listed
// data items; a restore puts them back and logs "CollectionCount:N". Backup files are served for download and upload.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text;
using Newtonsoft.Json;
using Raven.Abstractions.Exceptions;
using Raven.Client;
using Raven.Client.Document;
using Sollavo.ServerHost.Client.BackupRestore;

namespace ServerHostStandIn
{
    class BackupProcessor : IDisposable
    {
        const string DocumentEntries = "documents/";
        const string FileEntries = "files/";
        readonly IDocumentStore _store;
        readonly InMemoryDatabase _database;
        readonly DataServer _dataServer;
        readonly string _folder;
        readonly EventLoopScheduler _scheduler = new EventLoopScheduler();
        IDisposable _subscription;

        public BackupProcessor(string ravenUrl, DataServer dataServer, string folder)
        {
            _store = new DocumentStore { Url = ravenUrl }.Initialize();
            _database = InMemoryDatabase.For(ravenUrl);
            _dataServer = dataServer;
            _folder = folder;
        }

        public void Start()
        {
            Directory.CreateDirectory(_folder);
            var changes = _store.Changes();
            _subscription = changes.ForDocumentsStartingWith("BackupManifests/")
                .Merge(changes.ForDocumentsStartingWith("RestoreManifests/"))
                .Select(n => n.Id)
                .StartWith(string.Empty)
                .ObserveOn(_scheduler)
                .Subscribe(id => ProcessPending());
        }

        public void Dispose()
        {
            if (_subscription != null)
            {
                _subscription.Dispose();
            }

            _scheduler.Dispose();
            _store.Dispose();
        }

        public void Handle(HttpListenerContext context, string id)
        {
            if (context.Request.HttpMethod == "PUT" && id.Length == 0)
            {
                var bytes = Host.ReadAll(context.Request.InputStream);
                var manifest = BackupExtensions.ExtractManifest(new MemoryStream(bytes), null);
                if (manifest == null)
                {
                    Host.Respond(context.Response, 400, "The uploaded file is not a backup.");
                    return;
                }

                File.WriteAllBytes(BackupFile(manifest.Id), bytes);
                Host.Respond(context.Response, 200, JsonConvert.SerializeObject(manifest));
            }
            else if (File.Exists(BackupFile(id)))
            {
                Host.Respond(context.Response, 200, File.ReadAllBytes(BackupFile(id)));
            }
            else
            {
                Host.Respond(context.Response, 404, string.Format("There is no backup '{0}'.", id));
            }
        }

        string BackupFile(string id)
        {
            return Path.Combine(_folder, id.Replace('/', '_') + ".atxbackup");
        }

        void ProcessPending()
        {
            List<string> backups, restores;
            using (var session = _store.OpenSession())
            {
                backups = session.Query<BackupManifest>().Where(m => m.Status == BackupStatus.Pending).Select(m => m.Id).ToList();
                restores = session.Query<RestoreManifest>().Where(m => m.Status == RestoreStatus.Pending).Select(m => m.Id).ToList();
            }

            backups.ForEach(Backup);
            restores.ForEach(Restore);
        }

        void Backup(string id)
        {
            using (var session = _store.OpenSession())
            {
                var manifest = session.Load<BackupManifest>(id);
                if (manifest == null || manifest.Status != BackupStatus.Pending || !Claim(session, () => manifest.Status = BackupStatus.InProgress))
                {
                    return;
                }

                try
                {
                    var documents = manifest.BackupDocuments.Select(d => _database.Get(d) ?? Missing(d)).ToList();
                    var files = manifest.BackupFiles.ToDictionary(f => f, f => _dataServer.Read(f));
                    manifest.BackupCollections = Collections(documents.Select(d => d.Id));
                    manifest.BackupFileCollections = Collections(files.Keys);
                    manifest.Status = BackupStatus.Completed;
                    using (var zip = new ZipArchive(File.Create(BackupFile(manifest.Id)), ZipArchiveMode.Create))
                    {
                        Add(zip, BackupExtensions.ManifestEntryName, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(manifest)));
                        documents.ForEach(d => Add(zip, DocumentEntries + d.Id, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(d))));
                        files.ToList().ForEach(f => Add(zip, FileEntries + f.Key, f.Value));
                    }
                }
                catch (Exception ex)
                {
                    manifest.Status = BackupStatus.Failed;
                    manifest.Log.Add(new KeyValuePair<DateTimeOffset, string>(DateTimeOffset.Now, ex.Message));
                }

                session.SaveChanges();
            }
        }

        void Restore(string id)
        {
            using (var session = _store.OpenSession())
            {
                var manifest = session.Load<RestoreManifest>(id);
                if (manifest == null || manifest.Status != RestoreStatus.Pending || !Claim(session, () => manifest.Status = RestoreStatus.InProgress))
                {
                    return;
                }

                try
                {
                    using (var zip = new ZipArchive(File.OpenRead(BackupFile(manifest.BackupId)), ZipArchiveMode.Read))
                    {
                        var documents = Entries(zip, DocumentEntries).Select(e => JsonConvert.DeserializeObject<DocumentWrite>(Encoding.UTF8.GetString(e.Value))).ToList();
                        var files = Entries(zip, FileEntries).ToList();
                        files.ForEach(f => _dataServer.Write(f.Key, f.Value));
                        _database.Commit(documents);
                        manifest.Log.Add(new KeyValuePair<DateTimeOffset, string>(DateTimeOffset.Now, "CollectionCount:" + (documents.Count + files.Count)));
                    }

                    manifest.Status = RestoreStatus.Completed;
                    manifest.CompletedTimestamp = DateTimeOffset.UtcNow;
                }
                catch (Exception ex)
                {
                    manifest.Status = RestoreStatus.Failed;
                    manifest.Log.Add(new KeyValuePair<DateTimeOffset, string>(DateTimeOffset.Now, ex.Message));
                }

                session.SaveChanges();
            }
        }

        // Saves the change (InProgress) unless the client changed the manifest (cancelled it) since it was loaded.
        static bool Claim(IDocumentSession session, Action change)
        {
            change();
            session.Advanced.UseOptimisticConcurrency = true;
            try
            {
                session.SaveChanges();
                return true;
            }
            catch (ConcurrencyException)
            {
                return false;
            }
        }

        static StoredDocument Missing(string id)
        {
            throw new InvalidOperationException(string.Format("There is no document '{0}'.", id));
        }

        static IList<BackupCollection> Collections(IEnumerable<string> ids)
        {
            return ids.GroupBy(i => i.Split('/')[0]).Select(g => new BackupCollection { Count = g.Count() }).ToList();
        }

        static void Add(ZipArchive zip, string name, byte[] bytes)
        {
            using (var stream = zip.CreateEntry(name).Open())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        static IEnumerable<KeyValuePair<string, byte[]>> Entries(ZipArchive zip, string prefix)
        {
            foreach (var entry in zip.Entries.Where(e => e.FullName.StartsWith(prefix)))
            {
                using (var stream = entry.Open())
                {
                    yield return new KeyValuePair<string, byte[]>(entry.FullName.Substring(prefix.Length), Host.ReadAll(stream));
                }
            }
        }
    }
}
