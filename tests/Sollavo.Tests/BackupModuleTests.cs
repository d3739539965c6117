/*
 * Runs BackupModule against a hosted server's Raven database and data folder, publishes
 * ReturnClosedEvent for a freshly saved return, and reads back the backup manifests in the
 * database. With automatic backup on and the close not canceled, exactly one manifest must reach
 * Completed with the return's name as its description; with automatic backup off, or the close
 * canceled, no manifest may exist.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Practices.Prism.Events;
using Raven.Client.Document;
using Sollavo.Core.Preferences;
using Sollavo.Core.Values;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.Runtime.Structure.Forms.Common;
using Sollavo.ServerHost.Client.BackupRestore;
using Sollavo.StorageServices.Backup;
using Sollavo.StorageServices.Document;
using Sollavo.StorageServices.Raven;
using Sollavo.Taxes.Messages;
using Unity;
using Xunit;

namespace Sollavo.Tests
{
    public class BackupModuleTests
    {
        class ClosedReturn : IFormsetDescriptor
        {
            public FormsetId Id { get; set; }

            public string Name { get; set; }
        }

        // Initializes the module as the shell does and closes a return saved just now and never backed up.
        static BackupManifest[] CloseReturn(bool autoBackup, bool canceled)
        {
            using (var server = new HostedServer())
            {
                // Opened on the hosted server's Raven address, so the manifests read at the end
                // are that server's.
                var store = new DocumentStore { Url = server.Host.RavenUrl }.Initialize();
                var database = new RavenDatabase(store);
                var servers = server.Servers();
                var events = new EventAggregator();
                var preferences = new PreferenceRepository();
                preferences.Metadata[BackupPreferences.AutoBackup] = Variant.Create(autoBackup);
                var id = Guid.NewGuid();
                using (var session = store.OpenSession())
                {
                    session.Store(new FormsetDescriptor { Id = "FormsetDescriptors/" + id, Name = "Smith", SavedLast = DateTimeOffset.UtcNow });
                    session.SaveChanges();
                }

                // Guid.ToString gives no braces, so they are added here to form the data file's
                // name under FormsetData.
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(server.Host.DataFolder, "FormsetData")).FullName, "{" + id + "}"), "return data");
                // Initialized before the publish, so the module is in place when the close event
                // arrives.
                new BackupModule(events, preferences, new ServerBackupService(database, servers), database, new RavenLockingService(store, new HeartbeatService(), "ATX"), servers, new UnityContainer()).Initialize();

                events.GetEvent<ReturnClosedEvent>().Publish(new ReturnClosedEventArgs(new ClosedReturn { Id = new FormsetId(id), Name = "Smith" }, canceled));

                // Only the case that should back up waits, for up to 20 seconds; in the other
                // cases the condition is already true and the manifests are read at once.
                SpinWait.SpinUntil(() => !autoBackup || canceled || Manifests(store).Any(m => m.Status == BackupStatus.Completed), TimeSpan.FromSeconds(20));
                // Read inside the using block, while the hosted server is still running.
                return Manifests(store);
            }
        }

        static BackupManifest[] Manifests(Raven.Client.IDocumentStore store)
        {
            using (var session = store.OpenSession())
            {
                return session.Query<BackupManifest>().ToArray();
            }
        }

        [Fact]
        public void ClosedStaleReturn_AutoBackupOn_IsBackedUp()
        {
            var backup = CloseReturn(true, false).Single();

            Assert.Equal(BackupStatus.Completed, backup.Status);
            Assert.Equal("Smith", backup.Description);
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void ClosedReturn_AutoBackupOffOrCloseCanceled_IsNotQueued(bool autoBackup, bool canceled)
        {
            Assert.Empty(CloseReturn(autoBackup, canceled));
        }
    }
}
