/*
 * Exposes two sequences of factory delegates: one yields backup services for formsets keyed by
 * FormsetId, the other for stored items keyed by Variant.
 */
using System;
using System.Collections.Generic;
using Sollavo.Core.Storage;
using Sollavo.Core.Values;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.Runtime.Structure.Forms.Common;

namespace Sollavo.StorageServices.Backup
{
    public interface IItemBackupServiceProvider
    {
        IEnumerable<Func<IBackupService<IFormsetDescriptor, FormsetId>>> FormsetBackupServices { get; }
        IEnumerable<Func<IBackupService<IStoredItemDescriptor, Variant>>> BackupServices { get; }
    }
}
