/*
 * Builds export progress reports as ExportEventArgs stamped with the current export location, and
 * folds a per-operation cancellation token into the Cancel flag. The constructor reads the
 * location preference once and then tracks later changes through the MetadataChanged stream. A
 * caller attaches a handler from GetHandler with Subscribe, so each result added to a service's
 * collection becomes an ExportItemCompletedEvent report. Unsubscribe detaches the handler and
 * clears the token. Removing a handler with -= only works with the same delegate instance that
 * Subscribe added.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Microsoft.Practices.Prism.Events;
using Unity;
using Sollavo.Core;
using Sollavo.Core.Identity;
using Sollavo.Core.Preferences;
using Sollavo.Core.Values;
using Sollavo.Runtime.Backup;

namespace Sollavo.StorageServices.Export
{
    public class CancellableExportProgress : StorageCancellableProgress
    {
        protected readonly IUnityContainer Container;
        protected readonly PreferenceRepository Preferences;
        private CancellationToken _currentCancellationToken;
        public CancellableExportProgress(IUnityContainer container, IEventAggregator eventAggregator) : base(eventAggregator)
        {
            Container = container;
            // CurrentPath starts from the stored preference; without the subscription below it
            // would keep the value read at construction.
            Preferences = Container.Resolve<PreferenceRepository>();
            CurrentPath = Preferences.Metadata[ExportPreferences.ExportLocation].AsString;
            Preferences.MetadataChanged.Where(e => e.Key == ExportPreferences.ExportLocation)
                .Select(e => e.Value.Value.AsString).Subscribe(path => CurrentPath = path);
        }

        public string CurrentPath { get; private set; }

        protected virtual void ReportProgress<TEvent, TId>(IProgress<ExportEventArgs> progress, string name = null,
            int count = 0, ServiceResult<TId, object> result = null)
            where TEvent : CompositePresentationEvent<ExportEventArgs>
            where TId : IComparable<TId>, IEquatable<TId>
        {
            var eventType = typeof (TEvent);
            var report = new ExportEventArgs
            {
                EventType = eventType,
                ProcessName = name,
                Count = count,
                Location = CurrentPath
            };

            // With no result, Action, Result and Name keep their defaults, which fits start or
            // completion reports that carry only a name and count.
            if (result != null)
            {
                report.Action = result.Action;
                report.Result = result.Result;
                report.Name = result.Name;
            }
            ReportProgress(progress, report);
        }

        protected virtual void Subscribe<TId, TDescriptor>(IExportService<TId, TDescriptor> service,
            CancellationToken cancellationToken,
            NotifyCollectionChangedEventHandler handler,
            EventHandler<RestoreEventArgs<TId>> duplicatingHandler = null)
            where TId : IComparable<TId>, IEquatable<TId>
            where TDescriptor : IDescriptor<TId>
        {
            // The base Subscribe runs before the null check, so it is called even when service is
            // null.
            Subscribe(service, cancellationToken);
            // The token is kept so the Cancel getter can see a cancellation requested on it during
            // the operation.
            _currentCancellationToken = cancellationToken;

            if (service == null)
            {
                return;
            }

            service.ResultsCollectionChanged += handler;
            if (duplicatingHandler != null)
            {
                service.Duplicating += duplicatingHandler;
            }
        }

        protected virtual void Unsubscribe<TId, TDescriptor>(IExportService<TId, TDescriptor> service,
            CancellationToken cancellationToken,
            NotifyCollectionChangedEventHandler handler,
            EventHandler<RestoreEventArgs<TId>> duplicatingHandler = null)
            where TId : IComparable<TId>, IEquatable<TId>
            where TDescriptor : IDescriptor<TId>
        {
            // Resetting to CancellationToken.None makes Cancel depend on base.Cancel alone.
            _currentCancellationToken = CancellationToken.None;

            if (service == null)
            {
                return;
            }

            service.ResultsCollectionChanged -= handler;
            if (duplicatingHandler != null)
            {
                service.Duplicating -= duplicatingHandler;
            }
        }

        protected virtual NotifyCollectionChangedEventHandler GetHandler<TId>(IProgress<ExportEventArgs> progress,
            string name,
            int count)
            where TId : IComparable<TId>, IEquatable<TId>
        {
            return (s, e) =>
            {
                // Reset notifications have no NewItems, so they are skipped; otherwise only the
                // first new item is reported, and a non-ServiceResult item reaches ReportProgress
                // as null.
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    return;
                }
                var result = e.NewItems[0] as ServiceResult<TId, object>;
                ReportProgress<ExportItemCompletedEvent, TId>(progress, name, count, result);
            };
        }

        /// <summary>
        /// Gets or sets a value that indicates whether or not the process should be canceled.
        /// </summary>
        public override bool Cancel
        {
            // && binds tighter than ||, so Cancel is true if a stored token is cancelled or the
            // base flag is set; the setter changes only the base flag.
            get { return _currentCancellationToken != CancellationToken.None && _currentCancellationToken.IsCancellationRequested || base.Cancel; }
            set { base.Cancel = value; }
        }
    }
}
