/*
 * Composes BackupCountingService with ItemBackupServiceProvider and the services exported by the
 * nested Services class in a MEF container, then checks the counts it reports per named service.
 * Each Service double reports the lengths of two arrays, one for items needing backup and one for
 * items available for restore, and most of its other members throw NotSupportedException, so any
 * other use fails the test. A negative backup count makes NeedsBackingUp throw, and the last test
 * expects that to empty the whole answer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Sollavo.Core.Storage;
using Sollavo.Core.Values;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.Runtime.Structure.Forms.Common;
using Sollavo.StorageServices.Backup;
using Unity;
using Xunit;

namespace Sollavo.Tests
{
    public class BackupCountingTests
    {
        private readonly IBackupCountingService _counting;

        public BackupCountingTests()
        {
            // The Unity container is supplied as a ready value for parts that import
            // IUnityContainer.
            var container = new CompositionContainer(new TypeCatalog(typeof(BackupCountingService), typeof(ItemBackupServiceProvider), typeof(Services)));
            container.ComposeExportedValue<IUnityContainer>(new UnityContainer());
            _counting = container.GetExportedValue<IBackupCountingService>();
        }

        [Fact]
        public void CountsTheNamedServicesInTheOrderOfTheNames()
        {
            // Each pair is a service's name with the length of the array it returns: Clients is
            // built with 5 needing backup and 1 backed up, so it counts 5 here and 1 in the
            // restore count below. Broken is composed too but not named, and this call still
            // returns its three pairs although reading Broken's backup count would throw.
            Assert.Equal(new[] { Tuple.Create("Preparers", 2), Tuple.Create("Clients", 5), Tuple.Create("Returns", 3) }, _counting.NeedsBackupCount(new[] { "Returns", "Preparers", "Clients" }));
            Assert.Equal(new[] { Tuple.Create("Clients", 1), Tuple.Create("Returns", 4) }, _counting.AvailableForRestoreCount(new[] { "Clients", "Returns" }));
        }

        [Fact]
        public void AnswersNothingWhenAServiceFails()
        {
            // Broken's NeedsBackingUp throws; the test expects an empty answer, neither the
            // exception nor Clients' count alone.
            Assert.Empty(_counting.NeedsBackupCount(new[] { "Clients", "Broken" }));
        }

        // The backup services a host exports for the provider to import.
        public class Services
        {
            /// <summary>
            /// Each method is exported as a Func of its service type, so an importer gets a factory
            /// that builds a new Service on each call; item and formset services use two different
            /// contracts.
            /// </summary>
            [Export(typeof(Func<IBackupService<IStoredItemDescriptor, Variant>>))]
            public IBackupService<IStoredItemDescriptor, Variant> Clients() { return new Service<IStoredItemDescriptor, Variant>("Clients", 5, 1); }

            [Export(typeof(Func<IBackupService<IStoredItemDescriptor, Variant>>))]
            public IBackupService<IStoredItemDescriptor, Variant> Preparers() { return new Service<IStoredItemDescriptor, Variant>("Preparers", 2, 0); }

            [Export(typeof(Func<IBackupService<IStoredItemDescriptor, Variant>>))]
            public IBackupService<IStoredItemDescriptor, Variant> Broken() { return new Service<IStoredItemDescriptor, Variant>("Broken", -1, 0); }

            [Export(typeof(Func<IBackupService<IFormsetDescriptor, FormsetId>>))]
            public IBackupService<IFormsetDescriptor, FormsetId> Returns() { return new Service<IFormsetDescriptor, FormsetId>("Returns", 3, 4); }
        }

        /// <summary>
        /// The arrays hold only default values; their lengths alone give the expected counts.
        /// </summary>
        private class Service<TDescriptor, TId> : IBackupService<TDescriptor, TId>
        {
            private readonly int _needsBackingUp;

            public Service(string id, int needsBackingUp, int backedUp)
            {
                Id = id;
                _needsBackingUp = needsBackingUp;
                AvailableForRestore = new TDescriptor[backedUp];
            }

            /// <summary>
            /// Set from a string in the constructor, which converts implicitly to Variant; these
            /// names are what the counts are paired with.
            /// </summary>
            public Variant Id { get; private set; }
            public BackupServiceConfiguration Configuration { get { throw new NotSupportedException(); } }
            public IEnumerable<TDescriptor> AvailableForRestore { get; private set; }
            public IEnumerable<IEnumerable<TDescriptor>> AvailableForRestoreOrderedGrouped { get { throw new NotSupportedException(); } }

            public IEnumerable<TDescriptor> NeedsBackingUp
            {
                get
                {
                    // Broken is built with -1, so reading this property throws, the failure case
                    // the second test needs.
                    if (_needsBackingUp < 0)
                    {
                        throw new InvalidOperationException("The service's store is gone.");
                    }
                    return new TDescriptor[_needsBackingUp];
                }
            }

            /// <summary>
            /// Subscriptions are accepted and dropped, so the event never fires.
            /// </summary>
            public event EventHandler<RestoreEventArgs<TId>> DuplicatingRestore { add { } remove { } }
            public bool Cancel { get; set; }
            public IEnumerable<TDescriptor> AvailableForBackup { get { throw new NotSupportedException(); } }
            public ObservableCollection<ServiceResult<TId, object>> Results { get { throw new NotSupportedException(); } }
            public void Backup(IEnumerable<TId> ids) { throw new NotSupportedException(); }
            public void Restore(IEnumerable<TId> ids) { throw new NotSupportedException(); }
        }
    }
}
