/*
 * Adapts a backup service to the export-service interface. Export runs a backup and Import a
 * restore of the given ids, and the availability lists come straight from the backup service. The
 * backup service's duplicate-restore and results-changed events are re-raised with this object as
 * sender, and Cancel is mirrored onto the backup service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Sollavo.Core.Identity;
using Sollavo.Runtime.Backup;
using Sollavo.Core.Values;

namespace Sollavo.StorageServices.Export
{
    public class ItemExportService<TId, TDescriptor> : IExportService<TId, TDescriptor>
        where TId : System.IComparable<TId>, System.IEquatable<TId>
        where TDescriptor : IDescriptor<TId>
    {
        public string Configuration { get; private set; }
        private readonly IBackupService<TDescriptor, TId> _backupService;

        public ItemExportService(IBackupService<TDescriptor, TId> backupService,
            string serviceName, string configuration, string outputExtension)
        {
            _backupService = backupService;
            // Subscribing here requires a non-null backup service; nothing detaches these handlers
            // afterwards.
            _backupService.DuplicatingRestore += (s, e) => OnDuplicating(e);
            _backupService.Results.CollectionChanged += (s, e) => OnResultsCollectionChanged(e);
            // Id holds the service name, which the query helpers read back through Id.AsString to
            // match and sort services.
            Id = serviceName;
            Configuration = configuration;
            ExportExtension = outputExtension;
        }

        public string ExportExtension { get; set; }

        // Pass through IBackupService events
        public event NotifyCollectionChangedEventHandler ResultsCollectionChanged;

        public void OnResultsCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Copying the delegate before the null check stops a concurrent last unsubscribe from
            // causing a null invocation.
            var handler = ResultsCollectionChanged;
            if (null != handler) handler(this, e);
        }

        public event EventHandler<RestoreEventArgs<TId>> Duplicating;

        public void OnDuplicating(RestoreEventArgs<TId> e)
        {
            var handler = Duplicating;
            if (null != handler) handler(this, e);
        }

        public void Export(IEnumerable<TId> ids)
        {
            // A null id list is passed on as empty, so the backup service always receives a
            // sequence.
            _backupService.Backup(ids ?? Enumerable.Empty<TId>());
        }
        
        /// <summary>
        /// Gets the items currently available for backup
        /// </summary>
        public IEnumerable<TDescriptor> AvailableForExport
        {
            get { return _backupService.AvailableForBackup; }
        }

        /// <summary>
        /// Gets the items currently available for restore
        /// </summary>
        public IEnumerable<TDescriptor> AvailableForImport
        {
            get { return _backupService.AvailableForRestore; }
        }

        public void Import(IEnumerable<TId> ids)
        {
            // Null ids become an empty sequence here too.
            _backupService.Restore(ids ?? Enumerable.Empty<TId>());
        }

        public string Brand { get { return "ATX"; }}

        public Variant Id { get; private set; }

        public bool Cancel
        {
            get { return _cancel; }
            set
            {
                // The value is also kept locally, so the getter still reports it when there is no
                // backup service.
                _cancel = value;
                if (_backupService != null)
                {
                    _backupService.Cancel = value;
                }
            }
        }
        private bool _cancel;
    }
}
