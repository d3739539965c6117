using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Sollavo.Core.Storage;
using Sollavo.Core.Values;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.Runtime.Structure.Forms.Common;

namespace Sollavo.StorageServices.Export
{
    /// <summary>
    /// Exported through MEF as the single provider of export service factories.
    /// </summary>
    [Export(typeof(IItemExportServiceProvider))]
    public class ItemExportServiceProvider : IItemExportServiceProvider
    {
        /// <summary>
        /// AllowRecomposition lets MEF replace these collections when the catalogs change, so they
        /// should not be cached.
        /// </summary>
        [ImportMany(AllowRecomposition = true)]
        public IEnumerable<Func<IExportService<Variant, IStoredItemDescriptor>>> ItemExportServices { get; set; }
        [ImportMany(AllowRecomposition = true)]
        public IEnumerable<Func<IExportService<FormsetId, IFormsetDescriptor>>> FormsetExportServices { get; set; }
    }
}
