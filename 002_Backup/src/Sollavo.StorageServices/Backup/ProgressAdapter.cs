/*
 * Base for turning a stream of manifests into counted progress per named section, reporting start,
 * per-item and completion events through a sink supplied by a subclass. The constructor builds one
 * CollectionProgress per section, keyed by name. Subclasses subscribe ManifestChanged to their
 * source and store the subscription in Disposable so that Dispose can end it. Each manifest is
 * routed to a collection through GetKey and CollectionKeySelector and counted by its mapped
 * status. Subclasses may correct counts in CheckCollectionFinished before the base reports
 * completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sollavo.Core;
using Sollavo.Core.Identity;
using Sollavo.Runtime.Backup;
using Sollavo.UI.Wpf.UI.Progress;

namespace Sollavo.StorageServices.Backup
{
    public abstract class ProgressAdapter<TAdaptee> : IAwareDisposable
        where TAdaptee : IIdentifiable<string>
    {
        protected IDisposable Disposable;

        protected readonly Dictionary<string, CollectionProgress> Collections;

        /// <summary>
        /// IsAtomic is a virtual call made here, before any subclass constructor body runs, so
        /// overrides must not read subclass fields; duplicate section names make ToDictionary
        /// throw.
        /// </summary>
        protected ProgressAdapter(IEnumerable<SectionProgress> sections)
        {
            Manifests = new HashSet<string>();
            Collections = sections
                .Select(s => new CollectionProgress(s.Name, s.TotalItems, IsAtomic(s.Name)))
                .ToDictionary(c => c.Name, c => c);
        }

        protected abstract IProgressWithEvent<BackupEventArgs> EventProgress { get; }

        protected abstract Status GetStatus(TAdaptee manifest);

        protected abstract string CollectionKeySelector(string manifestKey);

        protected abstract string GetKey(TAdaptee manifest);

        public HashSet<string> Manifests { get; private set; }

        protected virtual string GetFailureDescription(TAdaptee manifest) { return string.Empty; }

        protected virtual void ManifestChanged(TAdaptee manifest)
        {
            // Ids are recorded even for manifests that match no collection; repeats are ignored by
            // the set.
            if (!String.IsNullOrEmpty(manifest.Id)) Manifests.Add(manifest.Id);

            var collectionKey = CollectionKeySelector(GetKey(manifest));

            // Manifests for unknown collections return before the aggregate check, so they never
            // trigger the all-finished report.
            if (!Collections.ContainsKey(collectionKey)) return;

            var collection = Collections[collectionKey];
            var status = GetStatus(manifest);

            // Pending reports nothing. Failed and Cancelled also increment Completed, so a
            // collection finishes even when items did not succeed. Each call counts once, so a
            // manifest pushed twice with a terminal status is counted twice.
            switch (status)
            {
                case Status.InProgress:
                    CheckCollectionStarted(collection, manifest);
                    break;
                case Status.Completed:
                    CheckCollectionStarted(collection, manifest);
                    collection.Completed++;
                    EventProgress.Report(new BackupEventArgs() { EventType = typeof(BackupItemCompletedEvent), ProcessName = collection.Name });
                    CheckCollectionFinished(collection, manifest);
                    break;
                case Status.Skipped:
                    CheckCollectionStarted(collection, manifest);
                    collection.Skipped++;
                    EventProgress.Report(new BackupEventArgs() { EventType = typeof(BackupItemCompletedEvent), ProcessName = collection.Name, Action = ServiceAction.Skipped });
                    CheckCollectionFinished(collection, manifest);
                    break;
                case Status.Failed:
                    CheckCollectionStarted(collection, manifest);
                    collection.Completed++;
                    EventProgress.Report(new BackupEventArgs() { EventType = typeof(BackupItemCompletedEvent), Action = ServiceAction.Failed, Result = new Result<object>.Failure(GetFailureDescription(manifest)), ProcessName = collection.Name });
                    CheckCollectionFinished(collection, manifest);
                    break;
                case Status.Cancelled:
                    CheckCollectionStarted(collection, manifest);
                    collection.Completed++;
                    EventProgress.Report(new BackupEventArgs() { EventType = typeof(BackupItemCompletedEvent), Action = ServiceAction.Cancelled, ProcessName = collection.Name });
                    CheckCollectionFinished(collection, manifest);
                    break;
            }
            // Checked after every routed manifest, so once all collections are finished, each
            // further manifest for a known collection reports the aggregate completion again.
            if (Collections.Values.All(c => c.Finished))
                EventProgress.Report(new BackupEventArgs() { EventType = typeof(BackupCompletedEvent), ProcessName = "Aggregate" });
        }

        protected virtual void CheckCollectionStarted(CollectionProgress collection, TAdaptee manifest)
        {
            // The flag keeps the start event to one per collection, and that event carries the
            // Count known at that moment.
            if (collection.Started) return;

            collection.Started = true;
            EventProgress.Report(new BackupEventArgs() { EventType = typeof(BackupStartedEvent), ProcessName = collection.Name, Count = collection.Count });
        }

        protected virtual void CheckCollectionFinished(CollectionProgress collection, TAdaptee manifest)
        {
            // Reports whenever the arriving item leaves the collection finished, so a collection
            // that overshoots its Count reports completion again for each extra item.
            if (collection.Finished) EventProgress.Report(new BackupEventArgs() { EventType = typeof(BackupCompletedEvent), ProcessName = collection.Name, Count = collection.Count });
        }

        protected virtual bool IsAtomic(string collectionName) { return false; }

        protected enum Status
        {
            Pending,
            InProgress,
            Completed,
            Failed,
            Cancelled,
            Skipped
        }

        protected class CollectionProgress
        {
            public CollectionProgress(string name, int count = 1, bool atomic = false)
            {
                Name = name;
                Count = count;
                Atomic = atomic;
            }

            public int Count { get; set; }

            public int Completed { get; set; }

            public int Skipped { get; set; }

            public bool Started { get; set; }

            public string Name { get; private set; }

            /// <summary>
            /// Example: Count 5 with 3 completed and 2 skipped is finished; a Count of 0 is
            /// finished before any manifest arrives.
            /// </summary>
            public bool Finished { get { return Count <= Completed + Skipped; } }

            public bool Atomic { get; private set; }
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            // IsDisposed is set in finally, so a subscription disposal that throws is not retried
            // by a later Dispose call.
            try
            {
                if (Disposable != null) Disposable.Dispose();
            }
            finally
            {
                IsDisposed = true;
            }
        }

        public bool IsDisposed { get; private set; }
    }
}
