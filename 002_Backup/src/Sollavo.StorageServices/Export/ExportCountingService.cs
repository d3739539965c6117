/*
 * A MEF-exported service that counts, for each named export service, how many items are available
 * for export or for import. Both counting methods use QueryInclusive to filter the provider's item
 * and formset services by the given names, and return (service id, count) pairs with item services
 * first. The async variants run the count on a task-pool thread and hand the list to the callback.
 * Failures are logged as warnings and give an empty sequence instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Gibraltar.Agent;
using Sollavo.Core;
using Sollavo.Core.Storage;
using Sollavo.Core.Values;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.Runtime.Structure.Forms.Common;

namespace Sollavo.StorageServices.Export
{
    [Export(typeof (IExportCountingService))]
    public class ExportCountingService : IExportCountingService
    {
        /// <summary>
        /// ItemServiceProvider arrives by property import after construction, so it must be
        /// composed before any count is requested.
        /// </summary>
        [ImportingConstructor]
        public ExportCountingService()
        {
        }

        [Import]
        public IItemExportServiceProvider ItemServiceProvider { get; set; }

        public IEnumerable<Tuple<string, int>> AvailableForExportCount(IList<string> serviceNames)
        {
            try
            {
                // A null or empty list returns at once, without touching the provider.
                if (serviceNames == null || serviceNames.Count() == 0)
                {
                    return Enumerable.Empty<Tuple<string, int>>();
                }

                var countList = new List<Tuple<string, int>>();
                // Count() enumerates each service's AvailableForExport in full; an exception from
                // any service drops the whole list, including counts already collected.
                ExportServiceQueries.QueryInclusive(ItemServiceProvider.ItemExportServices, serviceNames).ForEach(svc =>
                    countList.Add(new Tuple<string, int>(svc.Id.AsString, svc.AvailableForExport.Count()))
                    );
                ExportServiceQueries.QueryInclusive(ItemServiceProvider.FormsetExportServices, serviceNames).ForEach(svc =>
                    countList.Add(new Tuple<string, int>(svc.Id.AsString, svc.AvailableForExport.Count()))
                    );
                return countList;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, LogWriteMode.Queued, "ExportCountingService", "AvailableForExportCount(serviceNames)", "Unable to get the available exports with the following error: {0}".FormatWith(ex.Message));
                return Enumerable.Empty<Tuple<string, int>>();
            }
        }

        public void GetAvailableForExportCountAsync(IList<string> serviceNames, Action<IEnumerable<Tuple<string, int>>> callback)
        {
            // With a null argument the callback is never invoked. The callback runs on a
            // background thread, and because the counting method catches its own exceptions it
            // receives an empty sequence on failure.
            if (serviceNames == null ||  callback == null)
            {
                return;
            }
            Task.Factory.StartNew(() => callback(AvailableForExportCount(serviceNames))); 
        }

        public IEnumerable<Tuple<string, int>> AvailableForImportCount(IList<string> serviceNames)
        {
            try
            {
                if (serviceNames == null || !serviceNames.Any())
                {
                    return Enumerable.Empty<Tuple<string, int>>();
                }

                var countList = new List<Tuple<string, int>>();
                // Item services are counted through GetItemImportCount, so one failing item
                // service contributes 0 instead of aborting; a failing formset service still drops
                // the whole list.
                ExportServiceQueries.QueryInclusive(ItemServiceProvider.ItemExportServices, serviceNames).ForEach(svc =>
                    countList.Add(new Tuple<string, int>(svc.Id.AsString, GetItemImportCount(svc)))
                    );
                ExportServiceQueries.QueryInclusive(ItemServiceProvider.FormsetExportServices, serviceNames).ForEach(svc =>
                    countList.Add(new Tuple<string, int>(svc.Id.AsString, svc.AvailableForImport.Count()))
                    );
                return countList;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, LogWriteMode.Queued, "ExportCountingService", "AvailableForImportCount(serviceNames)",  "Unable to get available imports with following error:  {0}".FormatWith(ex.Message));
            }

            return Enumerable.Empty<Tuple<string, int>>();
        }

        /// <summary>
        /// For example, if AvailableForImport throws for one service, the error is logged with that
        /// service's id and the service counts as 0.
        /// </summary>
        private static int GetItemImportCount(IExportService<Variant, IStoredItemDescriptor> service)
        {
            try
            {
                return service.AvailableForImport.Count();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, LogWriteMode.Queued, "ExportCountingService", "GetItemImportCount", "An error occurred getting the number of items available for import from [{0}] export service.".FormatWith(service.Id.AsString));
            }

            return 0;
        }

        public void GetAvailableForImportCountAsync(IList<string> serviceNames, Action<IEnumerable<Tuple<string, int>>> callback)
        {
            if (serviceNames == null ||  callback == null)
            {
                return;
            }
            // Follows the same null rules and threading as GetAvailableForExportCountAsync.
            Task.Factory.StartNew(() => callback(AvailableForImportCount(serviceNames)));
        }
    }
}
