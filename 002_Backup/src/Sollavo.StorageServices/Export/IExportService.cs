using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Sollavo.Core;
using Sollavo.Core.ComponentModel;
using Sollavo.Core.Identity;
using Sollavo.Core.Values;
using Sollavo.Runtime.Backup;

namespace Sollavo.StorageServices.Export
{
    /// <summary>
    /// A named service that exports and imports ids of one kind. TDescriptor is covariant, so a
    /// service can be used where a less derived descriptor type is expected.
    /// </summary>
    public interface IExportService<TId, out TDescriptor> : IIdentifiable<Variant>, ICancellable
        where TId : IComparable<TId>, IEquatable<TId>
        where TDescriptor : IDescriptor<TId>

    {
        event NotifyCollectionChangedEventHandler ResultsCollectionChanged;
        event EventHandler<RestoreEventArgs<TId>> Duplicating; 

        /// <summary>
        /// Default configuration string for the Export service. The reference to this will be found either as a PreferenceReference
        /// below the default branch of this service or below the service's branch of the exports service.
        /// </summary>
        string Configuration { get; }

        void Export(IEnumerable<TId> ids);

        /// <summary>
        /// The ids of these descriptors are what Export and Import take.
        /// </summary>
        IEnumerable<TDescriptor> AvailableForExport { get; }
         
        IEnumerable<TDescriptor> AvailableForImport { get; }

        void Import(IEnumerable<TId> ids);

        string Brand { get; }
        string ExportExtension { get; }
    }
}
