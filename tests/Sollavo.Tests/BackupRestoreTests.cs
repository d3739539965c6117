/*
 * Checks RestorableBackup's text form and the list of existing backups from RavenBackupContext.
 * The text form must give back the path and date, and Deserialize returns null for text it cannot
 * read; the list, read from a document store of its own, keeps only manifests whose status is
 * Completed.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Raven.Client;
using Raven.Client.Document;
using Sollavo.ServerHost.Client.BackupRestore;
using Xunit;

namespace Sollavo.Tests
{
    public class BackupRestoreTests
    {
        [Fact]
        public void RestorableBackupRoundTripsThroughText()
        {
            var date = new DateTimeOffset(2014, 3, 4, 17, 6, 7, TimeSpan.FromHours(-5));

            var restored = RestorableBackup.Deserialize(new RestorableBackup(@"C:\Backups\Returns.atxbackup", date).Serialize());

            Assert.Equal(@"C:\Backups\Returns.atxbackup", restored.Path);
            Assert.Equal(date, restored.Date);
        }

        [Theory]
        [InlineData(@"C:\Backups\Returns.atxbackup")]
        [InlineData(@"C:\Backups\Returns.atxbackup?yesterday")]
        public void RestorableBackupRefusesBadText(string serialized)
        {
            Assert.Null(RestorableBackup.Deserialize(serialized));
        }

        [Fact]
        public async Task RavenBackupContextListsOnlyCompletedBackups()
        {
            // Named by a new Guid, so no other test's manifests can be listed.
            IDocumentStore store = new DocumentStore { Url = "memory://backups/" + Guid.NewGuid() }.Initialize();
            using (var session = store.OpenSession())
            {
                // No Ids are set here, so the ids checked below are assigned by the store when
                // each manifest is saved.
                session.Store(new BackupManifest { Name = "Monday", Status = BackupStatus.Completed });
                session.Store(new BackupManifest { Name = "Tuesday", Status = BackupStatus.Failed });
                session.Store(new BackupManifest { Name = "Wednesday", Status = BackupStatus.Pending });
                session.Store(new BackupManifest { Name = "Thursday", Status = BackupStatus.Completed });
                session.SaveChanges();
            }

            // The context gets null for its first argument; listing works from the store alone.
            var backups = await new RavenBackupContext(null, store).RestoreInfo.GetExistingBackups().ToList();

            // Failed and Pending manifests are left out, and the two Completed ones come back in
            // this order.
            Assert.Equal(new[] { "Monday", "Thursday" }, backups.Select(b => b.Name));
            Assert.All(backups, b => Assert.StartsWith("BackupManifests/", b.Id));
        }
    }
}
