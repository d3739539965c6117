/*
 * Tests how BackupProgressAdapter and RestoreProgressAdapter turn a stream of manifests, pushed
 * through Rx subjects, into section and overall progress. A manifest named FormsetDescriptors/...
 * counts toward the Returns section, and any other name picks its section directly. Reports with
 * an Id already seen update that manifest, so four backup reports leave three. A failed or
 * conflicted manifest puts its log text into the section's FailedItems and fails the overall
 * status. A last test checks GetCompletionStatus, which gives true, false or null for a
 * finished-well, failed or unfinished manifest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Sollavo.ServerHost.Client.BackupRestore;
using Sollavo.StorageServices.Backup;
using Sollavo.StorageServices.Backup.ViewModels;
using Sollavo.UI.Wpf.UI.Progress;
using Xunit;

namespace Sollavo.Tests
{
    public class ProgressAdapterTests
    {
        /// <summary>
        /// Returns expects two items and Preparers one; the backup test measures section states
        /// against these totals.
        /// </summary>
        private readonly SectionProgress[] _sections = { new SectionProgress("Returns") { TotalItems = 2 }, new SectionProgress("Preparers") { TotalItems = 1 } };

        [Fact]
        public void BackupManifestsDriveSectionAndOverallStates()
        {
            var manifests = new Subject<BackupManifest>();
            var adapter = WithoutContext(() => new BackupProgressAdapter(_sections, manifests));
            // Before any manifest arrives the overall status is InProgress.
            Assert.Equal(OperationStatus.InProgress, adapter.ViewModel.OverallStatus);

            manifests.OnNext(new BackupManifest { Id = "BackupManifests/1", Name = "FormsetDescriptors/a", Status = BackupStatus.InProgress });
            Assert.Equal(OperationStatus.InProgress, Section(adapter.ViewModel, "Returns").Status);
            // Same Id as the report before it, so it replaces that entry instead of counting a
            // further Returns item.
            manifests.OnNext(new BackupManifest { Id = "BackupManifests/1", Name = "FormsetDescriptors/a", Status = BackupStatus.Completed });
            var failed = new BackupManifest { Id = "BackupManifests/2", Name = "FormsetDescriptors/b", Status = BackupStatus.Failed };
            failed.Log.Add(Entry("disk full"));
            manifests.OnNext(failed);
            // Preparers is named directly; its collection counts 3 and 2 add up to 5, giving
            // "Preparers: 5 of 5" although the section's TotalItems is 1.
            manifests.OnNext(new BackupManifest { Id = "BackupManifests/3", Name = "Preparers", Status = BackupStatus.Completed, BackupCollections = { new BackupCollection { Count = 3 } }, BackupFileCollections = { new BackupCollection { Count = 2 } } });

            var returns = Section(adapter.ViewModel, "Returns");
            // One completed and one failed Returns manifest give CompletedItems 1, status Failed,
            // and the failed text taken from the log.
            Assert.Equal(OperationStatus.Failed, returns.Status);
            Assert.Equal(1, returns.CompletedItems);
            Assert.Equal(new[] { "disk full" }, returns.FailedItems);
            var preparers = Section(adapter.ViewModel, "Preparers");
            Assert.Equal(OperationStatus.Success, preparers.Status);
            Assert.Equal("Preparers: 5 of 5", preparers.Description);
            Assert.Equal(OperationStatus.Failed, adapter.ViewModel.OverallStatus);
            // Four reports with three distinct Ids leave three manifests.
            Assert.Equal(3, adapter.Manifests.Count);
        }

        [Fact]
        public void RestoreManifestsCountTheRestoredCollectionAndFailAConflict()
        {
            var manifests = new Subject<RestoreManifest>();
            var adapter = WithoutContext(() => new RestoreProgressAdapter(new[] { new SectionProgress("Returns") { TotalItems = 1 }, new SectionProgress("Clients") { TotalItems = 1 } }, manifests));

            var clients = new RestoreManifest("BackupManifests/1", "Clients", null) { Status = RestoreStatus.Completed };
            // A restore log entry "CollectionCount:4" sets the Clients section's completed count
            // to 4.
            clients.Log.Add(Entry("CollectionCount:4"));
            manifests.OnNext(clients);
            // Returns has no report yet, so the overall status stays InProgress though Clients is
            // done.
            Assert.Equal(OperationStatus.InProgress, adapter.ViewModel.OverallStatus);
            // A Conficted restore of a FormsetDescriptors manifest fails the Returns section with
            // its log text.
            var conflicted = new RestoreManifest("BackupManifests/2", "FormsetDescriptors/a", "Smith") { Status = RestoreStatus.Conficted };
            conflicted.Log.Add(Entry("already exists"));
            manifests.OnNext(conflicted);

            Assert.Equal(4, Section(adapter.ViewModel, "Clients").CompletedItems);
            Assert.Equal(OperationStatus.Success, Section(adapter.ViewModel, "Clients").Status);
            Assert.Equal(new[] { "already exists" }, Section(adapter.ViewModel, "Returns").FailedItems);
            Assert.Equal(OperationStatus.Failed, adapter.ViewModel.OverallStatus);
        }

        [Fact]
        public void ManifestsTellWhetherTheyEndedWell()
        {
            Assert.True(new BackupManifest { Status = BackupStatus.Skipped }.GetCompletionStatus());
            Assert.False(new BackupManifest { Status = BackupStatus.Failed }.GetCompletionStatus());
            // Skipped counts as ending well, while InProgress has no result yet and gives null.
            Assert.Null(new BackupManifest { Status = BackupStatus.InProgress }.GetCompletionStatus());
            Assert.True(new RestoreManifest(null, null, null) { Status = RestoreStatus.Completed }.GetCompletionStatus());
            Assert.False(new RestoreManifest(null, null, null) { Status = RestoreStatus.Conficted }.GetCompletionStatus());
        }

        private static KeyValuePair<DateTimeOffset, string> Entry(string text)
        {
            // Only the text is checked; the timestamp is just the current time.
            return new KeyValuePair<DateTimeOffset, string>(DateTimeOffset.UtcNow, text);
        }

        private static SectionProgress Section(ProgressViewModel<BackupEventArgs> viewModel, string name)
        {
            // Single throws when the name is missing or appears twice; restore view models are
            // passed here too, through the ProgressViewModel<BackupEventArgs> type.
            return viewModel.Sections.Single(s => s.Name == name);
        }

        // made without the test runner's synchronization context, the view model handles each report as it is made
        private static T WithoutContext<T>(Func<T> create)
        {
            // The runner's context is saved and restored in finally, so it comes back even when
            // create throws.
            var runnerContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                return create();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(runnerContext);
            }
        }
    }
}
