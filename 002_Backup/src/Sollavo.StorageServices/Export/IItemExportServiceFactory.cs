/*
 * Pairs a holder of export-service factory delegates with a builder. The holder splits its
 * factories into stored items keyed by Variant and formsets keyed by FormsetId. The builder builds
 * the services either with no arguments or from a given configuration string.
 */
using System;
using System.Collections.Generic;
using Sollavo.Core.Preferences;
using Sollavo.Core.Storage;
using Sollavo.Core.Values;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.Runtime.Structure.Forms.Common;
using IExportService = Sollavo.StorageServices.Export.IExportService<Sollavo.Runtime.Structure.Forms.Client.FormsetId, Sollavo.Runtime.Structure.Forms.Common.IFormsetDescriptor>;
using IItemExportService = Sollavo.StorageServices.Export.IExportService<Sollavo.Core.Values.Variant, Sollavo.Core.Storage.IStoredItemDescriptor>;

namespace Sollavo.StorageServices.Export
{
    public interface IItemExportServiceProvider
    {
        /// <summary>
        /// Settable, so either list of factories can be replaced as a whole.
        /// </summary>
        IEnumerable<Func<IExportService<Variant, IStoredItemDescriptor>>> ItemExportServices { get; set; }
        IEnumerable<Func<IExportService<FormsetId, IFormsetDescriptor>>> FormsetExportServices { get; set; }
    }

    public interface IItemExportServiceFactory
    {
        void BuildExportServices();
        void BuildExportServices(string config);
    }
}
