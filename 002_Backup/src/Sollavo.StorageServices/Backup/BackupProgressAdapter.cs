/*
 * Turns a stream of backup manifests into per-collection progress and start, per-item and finish
 * events for a BackupProgressViewModel. The base constructor calls the IsAtomic override before
 * this constructor body runs. The constructor then builds the view model from the same sections,
 * reports the aggregate start and subscribes ManifestChanged to the observable. Any name
 * containing "formsetdescriptors" is folded into the single non-atomic "Returns" collection. Every
 * other collection is atomic, and its counts are replaced by the manifest's own collection totals
 * once it finishes.
 */
using System;
using System.Linq;
using Sollavo.Core;
using Sollavo.Runtime.Backup;
using Sollavo.ServerHost.Client.BackupRestore;
using Sollavo.StorageServices.Backup.ViewModels;
using Sollavo.UI.Wpf.UI.Progress;

namespace Sollavo.StorageServices.Backup
{
    public class BackupProgressAdapter : ProgressAdapter<BackupManifest>
    {
        public BackupProgressAdapter(SectionProgress[] sections, IObservable<BackupManifest> manifestObservable) : base(sections)
        {
            ViewModel = new BackupProgressViewModel(sections);
            // push the overall start event through the view model
            ViewModel.EventProgress.Report(new BackupEventArgs() { EventType = typeof(BackupStartedEvent), ProcessName = "Aggregate", Location = string.Empty });
            // Subscribed only after ViewModel is set, because EventProgress reads it for every
            // manifest; the returned subscription is what Dispose ends.
            Disposable = manifestObservable.Subscribe(ManifestChanged);
        }

        protected override IProgressWithEvent<BackupEventArgs> EventProgress { get { return ViewModel.EventProgress; } }

        /// <summary>
        /// Maps each BackupStatus one-to-one onto the base Status; a value outside these six throws
        /// ArgumentOutOfRangeException out of ManifestChanged.
        /// </summary>
        protected override Status GetStatus(BackupManifest manifest)
        {
            switch (manifest.Status)
            {
                case BackupStatus.Pending:
                    return Status.Pending;
                case BackupStatus.InProgress:
                    return Status.InProgress;
                case BackupStatus.Completed:
                    return Status.Completed;
                case BackupStatus.Failed:
                    return Status.Failed;
                case BackupStatus.Cancelled:
                    return Status.Cancelled;
                case BackupStatus.Skipped:
                    return Status.Skipped;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Example: a name such as "X_FormsetDescriptors_2" maps to "Returns" whatever its casing,
        /// while "Settings" stays "Settings"; keys that match no section are dropped by
        /// ManifestChanged.
        /// </summary>
        protected override string CollectionKeySelector(string manifestName)
        {
            // aggregate descriptor backups together
            return manifestName.IndexOf("formsetdescriptors", StringComparison.OrdinalIgnoreCase) >= 0 ? "Returns" : manifestName;
        }

        protected override string GetKey(BackupManifest manifest) { return manifest.Name; }

        /// <summary>
        /// Runs from the base constructor, so it must not read instance state; every collection
        /// except "Returns" has its final counts corrected in CheckCollectionFinished.
        /// </summary>
        protected override bool IsAtomic(string collectionName) { return collectionName != "Returns"; }

        protected override void CheckCollectionFinished(CollectionProgress collection, BackupManifest manifest)
        {
            // for atomic collections the real item count is taken from the manifest once the collection is finished
            if (collection.Finished && collection.Atomic && (!manifest.BackupCollections.IsEmpty() || !manifest.BackupFileCollections.IsEmpty()))
            {
                // Example: item collections of 3 and 4 plus a file collection of 2 give 9; if the
                // section expected 1, Count and Completed become 9 and Skipped 0, so Finished
                // still holds and the completion event reports 9.
                var totalItems = manifest.BackupCollections.Sum(c => c.Count) + manifest.BackupFileCollections.Sum(c => c.Count);
                if (totalItems != collection.Count) // if the count differs from what was expected, set the total and completed counts to it
                {
                    collection.Completed = totalItems;
                    collection.Count = totalItems;
                    collection.Skipped = 0;
                }
            }
            base.CheckCollectionFinished(collection, manifest);
        }

        /// <summary>
        /// Uses the text of the first log entry as the failure message, or an empty string when the
        /// log has no entries.
        /// </summary>
        protected override string GetFailureDescription(BackupManifest manifest) { return manifest.Log.Count > 0 ? manifest.Log[0].Value : string.Empty; }

        public BackupProgressViewModel ViewModel { get; private set; }
    }
}
