using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Practices.Prism.Events;
using Unity;
using Sollavo.Core.Identity;
using Sollavo.Core.Values;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Backup.Structure;
using Sollavo.Runtime.Structure.Forms.Client;

namespace Sollavo.StorageServices.Export
{
    /// <summary>
    /// Imports by service name from file names, explicit ids or everything available, reporting
    /// Aggregate progress around each run.
    /// </summary>
    [Export(typeof(IImportProcessor))]
    public class ImportProcessor : CancellableExportProgress, IImportProcessor
    {
        [ImportingConstructor]
        public ImportProcessor(IUnityContainer container, IEventAggregator eventaggregator)
            : base(container, eventaggregator)
        {
        }

        [Import]
        public IItemExportServiceProvider ItemServiceProvider { get; set; }

        public void ProcessByName(string serviceName, IEnumerable<string> names, CancellationToken cancellationToken, EventHandler<RestoreEventArgs<FormsetId>> duplicateHandler = null, IProgress<ExportEventArgs> progress = null)
        {
            var service = ItemServiceProvider.FormsetExportServices.QueryInclusive(new[] { serviceName }).SingleOrDefault();
            if (service == null) { return; }
            // Matching is by substring: an id is imported when its text appears in any file name
            // without extension. For example, r-42.zip matches id text 42, so short ids can match
            // longer names, and files that match no available id are skipped.
            var ids = service.AvailableForImport.Select(d => d.Id)
                .Where(id => names.Any(n => Path.GetFileNameWithoutExtension(n).Contains(id.ToString()))).ToList();
            Process(service, ids, cancellationToken, duplicateHandler, progress);
        }

        public void ProcessByName(string serviceName, IEnumerable<FormsetId> ids, CancellationToken cancellationToken, EventHandler<RestoreEventArgs<FormsetId>> duplicateHandler = null, IProgress<ExportEventArgs> progress = null)
        {
            var service = ItemServiceProvider.FormsetExportServices.QueryInclusive(new[] { serviceName }).SingleOrDefault();
            if (service == null) { return; }
            Process(service, ids, cancellationToken, duplicateHandler, progress);
        }

        /// <summary>
        /// Imports every id the item service lists as available, and that list is materialized
        /// first.
        /// </summary>
        public void ProcessByName(string serviceName, CancellationToken cancellationToken, EventHandler<RestoreEventArgs<Variant>> duplicateHandler = null, IProgress<ExportEventArgs> progress = null)
        {
            var service = ItemServiceProvider.ItemExportServices.QueryInclusive(new[] { serviceName }).SingleOrDefault();
            if (service == null) { return; }
            Process(service, service.AvailableForImport.Select(d => d.Id).ToList(), cancellationToken, duplicateHandler, progress);
        }

        protected virtual void Process<TId, TDescriptor>(IExportService<TId, TDescriptor> service, IEnumerable<TId> ids, CancellationToken cancellationToken, EventHandler<RestoreEventArgs<TId>> duplicateHandler, IProgress<ExportEventArgs> progress)
                                                                 where TId : IComparable<TId>, IEquatable<TId>
                                                                 where TDescriptor : IDescriptor<TId>
        {
            // Aggregate start and completion are reported even when cancellation was requested
            // before the run, so listeners always get a matched pair.
            Reset();
            var typeName = service.Id.AsString;
            // ids is enumerated for Count, Import and Publish, so a lazy sequence is re-evaluated
            // each time.
            int total = ids.Count();
            ReportProgress<ImportStartedEvent, TId>(progress, Constants.Aggregate, total);
            if (!cancellationToken.IsCancellationRequested)
            {
                var handler = GetHandler<TId>(progress, typeName, total);
                Subscribe(service, cancellationToken, handler, duplicateHandler);
                try
                {
                    ReportProgress<ImportStartedEvent, TId>(progress, typeName, total);
                    service.Import(ids);
                    // Publishing happens only after Import returns, so an exception skips it.
                    Publish(ids, false);
                    ReportProgress<ImportCompletedEvent, TId>(progress, typeName, total);
                }
                finally
                {
                    // The handlers are detached in finally so the progress and duplicate handlers
                    // do not stay on the service if Import throws.
                    Unsubscribe(service, cancellationToken, handler, duplicateHandler);
                }
            }
            ReportProgress<ImportCompletedEvent, TId>(progress, Constants.Aggregate, total);
        }
    }
}
