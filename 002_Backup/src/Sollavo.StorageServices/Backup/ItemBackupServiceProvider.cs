/*
 * MEF-exported provider that gets the Unity container through its importing constructor. MEF fills
 * two lists of backup-service factories on it, one for stored items keyed by Variant and one for
 * formsets keyed by FormsetId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Unity;
using Sollavo.Core.Storage;
using Sollavo.Core.Values;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.Runtime.Structure.Forms.Common;

namespace Sollavo.StorageServices.Backup
{
    [Export(typeof(IItemBackupServiceProvider))]
    public class ItemBackupServiceProvider : IItemBackupServiceProvider
    {
        private readonly IUnityContainer _container;

        [ImportingConstructor]
        public ItemBackupServiceProvider(IUnityContainer container) { _container = container; }

        /// <summary>
        /// AllowRecomposition lets MEF replace these lists when exports change later, so a
        /// reference read earlier can go stale.
        /// </summary>
        [ImportMany(AllowRecomposition = true)]
        public IEnumerable<Func<IBackupService<IStoredItemDescriptor, Variant>>> BackupServices { get; set; }
        [ImportMany(AllowRecomposition = true)]
        public IEnumerable<Func<IBackupService<IFormsetDescriptor, FormsetId>>> FormsetBackupServices { get; set; }
    }
}
