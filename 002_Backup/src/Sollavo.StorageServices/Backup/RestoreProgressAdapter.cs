/*
 * Drives a RestoreProgressViewModel from a stream of restore manifests grouped by BackupName,
 * using the same base flow as the backup adapter. It reports the aggregate start before
 * subscribing and folds names containing "formsetdescriptors" into a non-atomic "Returns"
 * collection. Conficted is treated as a failure. For atomic collections the corrected item total
 * is read from a log entry of the form "CollectionCount:<n>" instead of from manifest collections.
 */
using System;
using System.Linq;
using Sollavo.Core;
using Sollavo.ServerHost.Client.BackupRestore;
using Sollavo.StorageServices.Backup.ViewModels;
using Sollavo.UI.Wpf.UI.Progress;

namespace Sollavo.StorageServices.Backup
{
    public class RestoreProgressAdapter : ProgressAdapter<RestoreManifest>
    {
        public RestoreProgressAdapter(SectionProgress[] sections, IObservable<RestoreManifest> manifestObservable) : base(sections)
        {
            ViewModel = new RestoreProgressViewModel(sections);
            // push the overall start event through the view model
            ViewModel.EventProgress.Report(new BackupEventArgs() { EventType = typeof(BackupStartedEvent), ProcessName = "Aggregate", Location = string.Empty });
            // Subscribed only after ViewModel is set, because EventProgress reads it for every
            // manifest.
            Disposable = manifestObservable.Subscribe(ManifestChanged);
        }

        protected override IProgressWithEvent<BackupEventArgs> EventProgress { get { return ViewModel.EventProgress; } }

        protected override Status GetStatus(RestoreManifest manifest)
        {
            switch (manifest.Status)
            {
                case RestoreStatus.Pending:
                    return Status.Pending;
                case RestoreStatus.InProgress:
                    return Status.InProgress;
                case RestoreStatus.Failed:
                    return Status.Failed;
                case RestoreStatus.Completed:
                    return Status.Completed;
                // Conficted maps to Failed, so it increments Completed and its first log entry
                // becomes the failure message.
                case RestoreStatus.Conficted:
                    return Status.Failed;
                case RestoreStatus.Cancelled:
                    return Status.Cancelled;
                case RestoreStatus.Skipped:
                    return Status.Skipped;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override string CollectionKeySelector(string manifestName)
        {
            // aggregate descriptor backups together
            return manifestName.IndexOf("formsetdescriptors", StringComparison.OrdinalIgnoreCase) >= 0 ? "Returns" : manifestName;
        }

        protected override bool IsAtomic(string collectionName) { return collectionName != "Returns"; }

        /// <summary>
        /// Restore manifests are routed by the backup name they carry, so CollectionKeySelector
        /// sees that name.
        /// </summary>
        protected override string GetKey(RestoreManifest manifest) { return manifest.BackupName; }

        protected override string GetFailureDescription(RestoreManifest manifest) { return manifest.Log.Count > 0 ? manifest.Log[0].Value : string.Empty; }

        protected override void CheckCollectionFinished(CollectionProgress collection, RestoreManifest manifest)
        {
            // Runs for every terminal item, finished or not. When no entry contains the marker,
            // FirstOrDefault yields a default pair whose Value is null.
            var collectionCountLog = manifest.Log.FirstOrDefault(p => p.Value.Contains("CollectionCount:"));

            if (collection.Finished && collection.Atomic)
            {
                // Equality with the default pair detects the no-match case; a real entry with a
                // default timestamp and null text would also count as missing.
                if (!collectionCountLog.Equals(default(System.Collections.Generic.KeyValuePair<DateTimeOffset, string>)))
                {
                    var totalItems = 0;
                    // Only the marker text is removed, so "CollectionCount: 12" parses as 12
                    // because TryParse allows surrounding whitespace. Any other text in the entry
                    // makes parsing fail, and completion is then reported once with uncorrected
                    // counts.
                    if (!Int32.TryParse(collectionCountLog.Value.Replace("CollectionCount:", String.Empty), out totalItems))
                    {
                        base.CheckCollectionFinished(collection, manifest);
                        return;
                    }
                    // Example: the section expected 1 and the log says 40, so Count and Completed
                    // become 40 and Skipped 0; Finished still holds and the completion event
                    // reports 40.
                    if (totalItems != collection.Count) // if the count differs from what was expected, set the total and completed counts to it
                    {
                        collection.Completed = totalItems;
                        collection.Count = totalItems;
                        collection.Skipped = 0;
                    }
                }
            }
            base.CheckCollectionFinished(collection, manifest);
        }

        public RestoreProgressViewModel ViewModel { get; private set; }
    }
}
