/*
 * Checks GetStaleFormsets over an in-memory store with a 30-second threshold; saved is one hour
 * ago. "Never" has no backup. "Fresh" has a completed backup submitted 10 seconds after its save,
 * so it is not stale. "Edited" was saved 5 minutes after its completed backup, well over 30
 * seconds, so it is stale. "Failed" has only a failed backup, which does not count as backed up.
 */
using System;
using System.Linq;
using Raven.Client.Document;
using Sollavo.Core.Document;
using Sollavo.ServerHost.Client.BackupRestore;
using Sollavo.StorageServices.Backup;
using Sollavo.StorageServices.Raven;
using Xunit;

namespace Sollavo.Tests
{
    public class StaleReturnsTests
    {
        [Fact]
        public void ReturnsSavedWellAfterTheirLastCompletedBackupOrNeverBackedUpAreStale()
        {
            var store = new DocumentStore { Url = "memory://stale/" + Guid.NewGuid() }.Initialize();
            var saved = DateTimeOffset.UtcNow.AddHours(-1);
            using (var session = store.OpenSession())
            {
                session.Store(new FormsetDescriptor { Id = "FormsetDescriptors/1", Name = "Never", SavedLast = saved });
                session.Store(new FormsetDescriptor { Id = "FormsetDescriptors/2", Name = "Fresh", SavedLast = saved });
                session.Store(new FormsetDescriptor { Id = "FormsetDescriptors/3", Name = "Edited", SavedLast = saved.AddMinutes(5) });
                session.Store(new FormsetDescriptor { Id = "FormsetDescriptors/4", Name = "Failed", SavedLast = saved });
                session.Store(Backup("FormsetDescriptors/2", BackupStatus.Completed, saved.AddSeconds(10)));
                session.Store(Backup("FormsetDescriptors/3", BackupStatus.Completed, saved));
                session.Store(Backup("FormsetDescriptors/4", BackupStatus.Failed, saved.AddMinutes(1)));
                // The lock built with "1" and "Zed" is expected to appear as "Locked by Zed" on
                // the first stale formset.
                session.Store(new Lock("1", "Zed", "PC2", DocumentType.Exclusive, "ATX", "editing"));
                session.SaveChanges();
            }

            var stale = new RavenDatabase(store).GetStaleFormsets(TimeSpan.FromSeconds(30)).ToList();

            Assert.Equal(new[] { "Never", "Edited", "Failed" }, stale.Select(f => f.Name));
            Assert.Equal("Locked by Zed", stale[0].Details);
            // BackupSavedLast for "Edited" is the submitted time of its last completed backup,
            // which is saved.
            Assert.Equal(saved, stale[1].BackupSavedLast);
        }

        /// <summary>
        /// A backup is tied to its formset by naming the formset's id in both Name and
        /// BackupDocuments.
        /// </summary>
        private static BackupManifest Backup(string formsetId, BackupStatus status, DateTimeOffset submitted)
        {
            return new BackupManifest { Name = formsetId, Status = status, SubmittedTimestamp = submitted, BackupDocuments = { formsetId } };
        }
    }
}
