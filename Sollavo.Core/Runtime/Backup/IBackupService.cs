/*
 * Generic contract for a backup and restore service over items keyed by TId. It extends
 * ICancellable and exposes descriptor sequences for backup and restore candidates, plus an
 * observable list of per-item results. Its DuplicatingRestore event passes RestoreEventArgs, whose
 * settable Action lets a handler choose what happens.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Sollavo.Core.ComponentModel;
using Sollavo.Core.Values;

namespace Sollavo.Runtime.Backup
{
    public interface IBackupService<TDescriptor, TId> : ICancellable
    {
        event EventHandler<RestoreEventArgs<TId>> DuplicatingRestore;

        Variant Id { get; }

        BackupServiceConfiguration Configuration { get; }

        IEnumerable<TDescriptor> AvailableForBackup { get; }

        IEnumerable<TDescriptor> NeedsBackingUp { get; }

        IEnumerable<TDescriptor> AvailableForRestore { get; }

        IEnumerable<IEnumerable<TDescriptor>> AvailableForRestoreOrderedGrouped { get; }

        ObservableCollection<ServiceResult<TId, object>> Results { get; }

        void Backup(IEnumerable<TId> ids);

        void Restore(IEnumerable<TId> ids);
    }
}
