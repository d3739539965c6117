/*
 * Exercises ServerBackupService end to end against a HostedServer. Backups and restores are
 * queued, followed to their last status update, moved from one server to another by download and
 * upload, cancelled, and marked skipped. Seed writes a Memo document and a matching text file
 * under the host's data folder, and returns a manifest that names both. Remove deletes both so
 * that a restore has something to bring back, and Restored reads them again. Final turns a queued
 * operation's stream of updates into its last status.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Raven.Client.Document;
using Sollavo.ServerHost.Client.BackupRestore;
using Sollavo.StorageServices.Raven;
using Xunit;

namespace Sollavo.Tests
{
    public class ServerBackupServiceTests
    {
        public class Memo
        {
            public string Id { get; set; }

            public string Text { get; set; }
        }

        // A memo document with its data item, the way a return is a descriptor document with its data item.
        internal static BackupManifest Seed(HostedServer server, string text)
        {
            // One key serves as both the document id suffix and the file name, so the manifest
            // lists "Memos/{key}" and "MemoData/{key}".
            var key = Guid.NewGuid().ToString();
            using (var session = new DocumentStore { Url = server.Host.RavenUrl }.Initialize().OpenSession())
            {
                session.Store(new Memo { Id = "Memos/" + key, Text = text });
                session.SaveChanges();
            }

            // CreateDirectory does nothing when the folder already exists, so Seed can be called
            // more than once on the same server.
            Directory.CreateDirectory(Path.Combine(server.Host.DataFolder, "MemoData"));
            File.WriteAllText(Path.Combine(server.Host.DataFolder, "MemoData", key), text);
            // The manifest carries exactly one document and one file, with the file path relative
            // to DataFolder. Remove and Restored depend on this: they call Single() and combine
            // the path with DataFolder. No Id is set here; the tests read manifest.Id only after
            // the manifest has been queued.
            return new BackupManifest { Name = "Memos/" + key, Description = text, BackupDocuments = { "Memos/" + key }, BackupFiles = { "MemoData/" + key } };
        }

        internal static void Remove(HostedServer server, BackupManifest manifest)
        {
            using (var session = new DocumentStore { Url = server.Host.RavenUrl }.Initialize().OpenSession())
            {
                session.Delete(session.Load<Memo>(manifest.BackupDocuments.Single()));
                session.SaveChanges();
            }

            File.Delete(Path.Combine(server.Host.DataFolder, manifest.BackupFiles.Single()));
        }

        // The memo texts found through a query of the collection and the data items of the manifest.
        internal static string[] Restored(HostedServer server, BackupManifest manifest)
        {
            using (var session = new DocumentStore { Url = server.Host.RavenUrl }.Initialize().OpenSession())
            {
                // A full restore yields two copies of the seeded text, one from the document query
                // and one from the file, hence the { text, text } expectations. If the document is
                // missing, the array has only the file's text. If the file is missing, ReadAllText
                // throws.
                return session.Query<Memo>().Where(m => m.Id == manifest.BackupDocuments.Single()).Select(m => m.Text).ToList()
                    .Concat(manifest.BackupFiles.Select(f => File.ReadAllText(Path.Combine(server.Host.DataFolder, f)))).ToArray();
            }
        }

        // The last update: the final status.
        internal static async Task<T> Final<T>(Task<IObservable<T>> queued)
        {
            // Awaiting an IObservable gives its last element and fails if the stream completes
            // empty. Timeout raises a TimeoutException when any gap between updates, the first one
            // included, passes 20 seconds.
            return await (await queued).Timeout(TimeSpan.FromSeconds(20));
        }

        internal static ServerBackupService Service(HostedServer server)
        {
            return new ServerBackupService(new RavenDatabase(new DocumentStore { Url = server.Host.RavenUrl }.Initialize()), server.Servers());
        }

        // The service over the server's database, with its backup files served at another port (one that may not listen).
        internal static ServerBackupService Service(HostedServer server, int fileServerPort)
        {
            return new ServerBackupService(new RavenDatabase(new DocumentStore { Url = server.Host.RavenUrl }.Initialize()), "http://127.0.0.1:" + fileServerPort + "/", null);
        }

        [Fact]
        public async Task BackupThenRestore_AreFollowedToTheirFinalStatus()
        {
            using (var server = new HostedServer())
            {
                var service = Service(server);
                var manifest = Seed(server, "kept");

                // The backup has to reach its final status before Remove runs, or there would be
                // nothing captured to restore.
                var backup = await Final(service.QueueBackupAsync(manifest));
                Remove(server, manifest);
                var restore = await Final(service.QueueRestoreAsync(RestoreManifest.FromBackup(manifest)));

                Assert.Equal(BackupStatus.Completed, backup.Status);
                Assert.Equal(RestoreStatus.Completed, restore.Status);
                // The restore is expected to write exactly one log entry, compared verbatim.
                Assert.Equal("CollectionCount:2", restore.Log.Single().Value);
                Assert.Equal(new[] { "kept", "kept" }, Restored(server, manifest));
            }
        }

        [Fact]
        public async Task DownloadedBackup_UploadedToAnotherServer_RestoresThere()
        {
            using (var server = new HostedServer())
            using (var other = new HostedServer())
            {
                var manifest = Seed(server, "moved");
                await Final(Service(server).QueueBackupAsync(manifest));
                var file = new MemoryStream();
                // manifest.Id can be read here only because queuing the backup gave it a value.
                await (await Service(server).DownloadBackupAsync(manifest.Id)).CopyToAsync(file);
                // The stream is rewound after the copy; otherwise the upload would start reading
                // at the end and see no bytes.
                file.Position = 0;

                var otherService = Service(other);
                var uploaded = await otherService.UploadBackupAsync(file);
                var restore = await Final(otherService.QueueRestoreAsync(RestoreManifest.FromBackup(uploaded)));

                Assert.Equal(manifest.Id, uploaded.Id);
                Assert.Equal(RestoreStatus.Completed, restore.Status);
                // The original manifest still works on the other server because the upload keeps
                // the same Id and the same document and file names.
                Assert.Equal(new[] { "moved", "moved" }, Restored(other, manifest));
            }
        }

        [Fact]
        public async Task Cancel_CancelsOnlyPendingOnes_AndTheServerLeavesThemAlone()
        {
            // The host is built with false and only started at Host.Start below, so the first
            // backup and restore are queued and cancelled before that point.
            using (var server = new HostedServer(false))
            {
                var service = Service(server, server.Port);
                var pendingBackup = Seed(server, "pending");
                await service.QueueBackupAsync(pendingBackup);
                var pendingRestore = RestoreManifest.FromBackup(pendingBackup);
                await service.QueueRestoreAsync(pendingRestore);

                await service.CancelBackupsAsync(new[] { pendingBackup.Id });
                await service.CancelRestoresAsync(new[] { pendingRestore.Id });
                server.Host.Start();
                var completed = Seed(server, "completed");
                await Final(service.QueueBackupAsync(completed));
                // Cancelling a backup that has already completed must leave it Completed, which
                // the last assertion checks.
                await service.CancelBackupsAsync(new[] { completed.Id });

                Assert.Equal(BackupStatus.Cancelled, (await service.GetBackupStatusAsync(pendingBackup.Id)).Status);
                Assert.Equal("Cancelled by user", (await service.GetBackupStatusAsync(pendingBackup.Id)).Log.Single().Value);
                Assert.Equal(RestoreStatus.Cancelled, (await service.GetRestoreStatusAsync(pendingRestore.Id)).Status);
                Assert.Equal(BackupStatus.Completed, (await service.GetBackupStatusAsync(completed.Id)).Status);
            }
        }

        [Fact]
        public async Task RestoreSkippedByTheServer_IsFinal()
        {
            using (var server = new HostedServer(false))
            {
                var service = Service(server, server.Port);
                var restore = RestoreManifest.FromBackup(Seed(server, "skipped"));
                // The task is kept rather than passed straight to Final, so the status can be
                // changed in the database first. Final must then treat Skipped as the last update.
                var updates = service.QueueRestoreAsync(restore);
                // Awaiting the queue call makes sure the manifest is stored before it is loaded by
                // restore.Id.
                await updates;
                using (var session = new DocumentStore { Url = server.Host.RavenUrl }.Initialize().OpenSession())
                {
                    session.Load<RestoreManifest>(restore.Id).Status = RestoreStatus.Skipped;
                    session.SaveChanges();
                }

                Assert.Equal(RestoreStatus.Skipped, (await Final(updates)).Status);
            }
        }
    }
}
