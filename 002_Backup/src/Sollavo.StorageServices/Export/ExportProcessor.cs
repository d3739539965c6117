/*
 * Looks up the export service registered for a name and drives a formset export through it,
 * reporting progress through the CancellableExportProgress base. ProcessByIds wraps the whole run
 * in Aggregate started and completed reports. Process wraps each service run in reports named
 * after the service's id, and subscribes a progress handler for the duration of the export,
 * unsubscribing it in a finally block.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using Microsoft.Practices.Prism.Events;
using Unity;
using Sollavo.Core;
using Sollavo.Core.Identity;
using Sollavo.Core.Storage;
using Sollavo.Core.Values;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.Runtime.Structure.Forms.Common;

namespace Sollavo.StorageServices.Export
{
    [Export(typeof(IExportProcessor))]
    public class ExportProcessor : CancellableExportProgress, IExportProcessor
    {
        [ImportingConstructor]
        public ExportProcessor(IUnityContainer container, IEventAggregator eventaggregator)
            : base(container, eventaggregator)
        {
        }

        [Import]
        public IItemExportServiceProvider ItemServiceProvider { get; set; }
        public string GetDefaultExportExtension(string serviceName)
        {
            var serviceNames = new[] { serviceName };
            // Item export services are checked before formset services. SingleOrDefault throws if
            // more than one service of a kind matches the name, and an empty string is returned
            // when neither kind matches.
            var itemService = ItemServiceProvider.ItemExportServices.QueryInclusive(serviceNames).SingleOrDefault();
            if (itemService != null)
            {
                return itemService.ExportExtension;
            }
            var formsetsService = ItemServiceProvider.FormsetExportServices.QueryInclusive(serviceNames).SingleOrDefault();
            if (formsetsService != null)
            {
                return formsetsService.ExportExtension;
            }
            return string.Empty;
        }

        public void ProcessByIds(string serviceName, System.Collections.Generic.IEnumerable<FormsetId> ids, CancellationToken cancellationToken, System.IProgress<ExportEventArgs> progress = null)
        {
            var exportService = ItemServiceProvider.FormsetExportServices.QueryInclusive(new[] { serviceName }).SingleOrDefault();
            // An unknown service name returns silently, without sending any progress reports.
            if (exportService == null) { return; }
            Reset();
            // A null id list counts as 0 in the Aggregate start report. It is passed to Process as
            // null, where it becomes an empty sequence.
            int count = ids != null ? ids.Count() : 0;
            ReportProgress<ExportStartedEvent, FormsetId>(progress, "Aggregate", count);
            Process(exportService, cancellationToken, progress, ids);
            // The Aggregate completed report carries a count of 0 even when items were exported,
            // and it is still sent if Process returned early on cancellation.
            ReportProgress<ExportCompletedEvent, FormsetId>(progress, "Aggregate", 0);
        }

        protected virtual void Process<TId, TDescriptor>(IExportService<TId, TDescriptor> service, CancellationToken cancellationToken, System.IProgress<ExportEventArgs> progress = null, System.Collections.Generic.IEnumerable<TId> optionalIds = null)
                                                                 where TId : System.IComparable<TId>, System.IEquatable<TId>
                                                                 where TDescriptor : IDescriptor<TId>
        {
            // Returns before any report when cancellation is requested, the base Cancel flag is
            // set, or the service is null. In that case ProcessByIds still sends the Aggregate
            // completion.
            if (cancellationToken.IsCancellationRequested || Cancel || service == null) { return; }

            var ids = optionalIds ?? Enumerable.Empty<TId>();
            var typeName = service.Id.AsString;
            // The ids are enumerated here, and again by Publish and service.Export, so a lazy
            // sequence is evaluated more than once.
            int total = ids.Count();
            // With nothing to export, the service's start and completed reports are still sent,
            // both with 0, so listeners see this service's run finish.
            if (total == 0)
            {
                ReportProgress<ExportStartedEvent, TId>(progress, typeName, 0);
                ReportProgress<ExportCompletedEvent, TId>(progress, typeName, 0);
                return;
            }
            var handler = GetHandler<TId>(progress, typeName, total);
            // The handler is attached before the start report and removed in finally, so it is
            // detached even if Export throws.
            Subscribe(service, cancellationToken, handler);
            try
            {
                ReportProgress<ExportStartedEvent, TId>(progress, typeName, total);
                Publish(ids, true);
                service.Export(ids);
                ReportProgress<ExportCompletedEvent, TId>(progress, typeName, total);
            }
            finally
            {
                Unsubscribe(service, cancellationToken, handler);
            }
        }
    }
}
