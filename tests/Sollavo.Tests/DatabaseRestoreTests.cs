/*
 * Drives DatabaseRestoreService's restore through a MEF container holding fake restorers, a fake
 * data accessor and a fake lock service, then checks run order, progress and what reached a
 * document store. Each ItemRestorer records its run in a shared list, asks the context for the ids
 * under its section name and stores one Item per id, and every section is given exactly two ids.
 * The progress view model is built before the restore and read after it; the restore is started by
 * reflection through the service's non-public RestoreAsync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Raven.Client;
using Raven.Client.Document;
using Sollavo.Core.Data.Accessor;
using Sollavo.Core.Document;
using Sollavo.ServerHost.Client.RestoreFromFiles;
using Sollavo.ServerHost.Client.UI;
using Sollavo.UI.Wpf.UI.Progress;
using Xunit;

namespace Sollavo.Tests
{
    /// <summary>
    /// Restore sets LockingService.Current for the whole process, and xUnit does not run tests of
    /// one collection in parallel.
    /// </summary>
    [Collection(ProcessWideServices.Name)]
    public class DatabaseRestoreTests
    {
        public class Item
        {
            public string Name { get; set; }
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own store, named by a
        /// new Guid, and its own run list and locks.
        /// </summary>
        private readonly IDocumentStore _store = new DocumentStore { Url = "memory://restore/" + Guid.NewGuid() }.Initialize();
        /// <summary>
        /// Every restorer made by Restorer adds its name here when it runs, giving the run order
        /// across restorers.
        /// </summary>
        private readonly List<string> _runs = new List<string>();
        private readonly Locks _locks = new Locks();

        [Fact]
        public void RestoresInDependencyOrderThroughBulkInsert()
        {
            // Returns has the lowest UiOrder but depends on Clients, so the expected order puts it
            // after Clients; Preferences, which depends on nothing, comes first.
            var progress = Restore(false, Restorer("Returns", 0, "Clients"), Restorer("Clients", 2), Restorer("Preferences", 1));

            Assert.Equal(new[] { "Preferences", "Clients", "Returns" }, _runs);
            Assert.Equal(OperationStatus.Completed, progress.OverallStatus);
            var returns = progress.Sections.Single(s => s.Name == "Returns");
            Assert.Equal(OperationStatus.Completed, returns.Status);
            // DataFiles lists Returns/1 and Returns/2, so two items complete and the format "{0}
            // Returns restored" becomes "2 Returns restored".
            Assert.Equal(2, returns.CompletedItems);
            Assert.Equal("2 Returns restored", returns.Description);
            using (var session = _store.OpenSession())
            {
                // The stored item is what DataFiles.Load returned for that id: the id followed by
                // " data".
                Assert.Equal("Returns/2 data", session.Load<Item>("Returns/2").Name);
            }
        }

        [Fact]
        public void ShowsACancelledRestoreAsCancelled()
        {
            var progress = Restore(true, Restorer("Clients", 1), Restorer("Returns", 2, "Clients"));

            Assert.Equal(OperationStatus.Cancelled, progress.OverallStatus);
            Assert.All(progress.Sections, s => Assert.Equal(OperationStatus.Cancelled, s.Status));
            using (var session = _store.OpenSession())
            {
                // Cancellation must leave the store without even the first Clients item.
                Assert.Null(session.Load<Item>("Clients/1"));
            }
        }

        [Fact]
        public void ShowsARestoreThatCannotTakeItsLockAsFailed()
        {
            // AcquireLock now returns null; the restore must end Failed without running any
            // restorer.
            _locks.HeldElsewhere = true;

            var progress = Restore(false, Restorer("Clients", 1));

            Assert.Equal(OperationStatus.Failed, progress.OverallStatus);
            Assert.Empty(_runs);
        }

        [Fact]
        public void RefusesRestorersThatDependOnEachOther()
        {
            // Clients and Returns each depend on the other, so no run order exists; Assert.Throws
            // requires the exception to be exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => new DatabaseRestoreService(new[] { Restorer("Clients", 1, "Returns"), Restorer("Returns", 2, "Clients") }, null));
        }

        // StartRestore only adds the WPF progress dialog around the restore it starts.
        private DatabaseRestorerProgressViewModel Restore(bool cancel, params IRestorer[] restorers)
        {
            // the restore parts of the assembly: its WPF types do not load under Mono, so a catalog of all of it fails
            var contextFactoryFactory = typeof(DatabaseRestoreService).Assembly.GetType("Sollavo.ServerHost.Client.RestoreFromFiles.RestorerContextFactoryFactory");
            // Only the service and the context factory type are cataloged; the store, data
            // accessor and restorers are added below as ready values.
            var container = new CompositionContainer(new TypeCatalog(typeof(DatabaseRestoreService), contextFactoryFactory));
            container.ComposeExportedValue(_store);
            // Each restorer's section gets the two ids name/1 and name/2, which is where every
            // count of two in the asserts comes from.
            container.ComposeExportedValue<IDataAccessor>(new DataFiles(restorers.SelectMany(r => new[] { r.Section.Name + "/1", r.Section.Name + "/2" })));
            foreach (var restorer in restorers)
            {
                // restorer is typed IRestorer in this loop, so each one is exported under the
                // IRestorer contract.
                container.ComposeExportedValue(restorer);
            }
            var service = container.GetExportedValue<IDatabaseRestoreService>();
            // A static, so the fake locks stay in place for the rest of the process.
            LockingService.Current = _locks;

            // made without the test runner's synchronization context, the view model handles each report as it is made
            var runnerContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            var progress = new DatabaseRestorerProgressViewModel(restorers.Select(r => r.Section));
            SynchronizationContext.SetSynchronizationContext(runnerContext);
            if (cancel)
            {
                // Canceled before the call, so the token is already canceled when RestoreAsync
                // receives it.
                progress.CancelCommand.Execute(null);
            }
            // The returned task is not awaited; the wait below watches the view model instead.
            typeof(DatabaseRestoreService).GetMethod("RestoreAsync", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(service, new object[] { progress.EventProgress, progress.Token });

            // The assert fails the test if OverallStatus is still InProgress after ten seconds.
            Assert.True(SpinWait.SpinUntil(() => progress.OverallStatus != OperationStatus.InProgress, 10000));
            return progress;
        }

        private IRestorer Restorer(string name, double uiOrder, params string[] dependsOn)
        {
            // All restorers share this test's run list.
            return new ItemRestorer(name, uiOrder, dependsOn, _runs);
        }

        private class ItemRestorer : IRestorer
        {
            private readonly List<string> _runs;

            public ItemRestorer(string name, double uiOrder, string[] dependsOn, List<string> runs)
            {
                UiOrder = uiOrder;
                Generates = new[] { name };
                DependsOn = dependsOn;
                // The count of completed items takes the place of {0} in the description, as the
                // Returns assert shows.
                Section = new ExtendedSectionProgress(name, "{0} " + name + " restored");
                _runs = runs;
            }

            public double UiOrder { get; private set; }
            public string[] Generates { get; private set; }
            public string[] DependsOn { get; private set; }
            public SectionProgress Section { get; private set; }

            public async Task RestoreAsync(IRestoreContext context)
            {
                _runs.Add(Section.Name);
                // The prefix ends with "/", so a section only picks up ids under its own name
                // followed by a slash.
                var ids = (await context.GetIdsStartingWithAsync(Section.Name + "/")).ToList();
                context.ReportTotalItems(ids.Count);
                foreach (var id in ids)
                {
                    // Checked before each store, so a canceled token stops the restorer before it
                    // writes anything.
                    context.ThrowIfCancellationRequested();
                    // Each item is stored under the same id it was loaded by.
                    await context.Store(await context.LoadData<Item>(id), id);
                }
            }
        }

        // Test double: the data server's files (WebDataAccessor needs the server host).
        private class DataFiles : IDataAccessor
        {
            private readonly List<string> _ids;

            public DataFiles(IEnumerable<string> ids)
            {
                _ids = ids.ToList();
            }

            public IEnumerable<DataSummary> List(string idPrefix)
            {
                // Filters the fixed id list by prefix, so each section sees only its own two ids.
                return _ids.Where(id => id.StartsWith(idPrefix)).Select(id => new DataSummary { Id = id });
            }

            /// <summary>
            /// The version is ignored and the result is always an Item, so T must be Item or a base
            /// of it or the cast throws InvalidCastException.
            /// </summary>
            public T Load<T>(string id, int version = 0)
            {
                return (T)(object)new Item { Name = id + " data" };
            }
        }

        // Test double: the lock is free unless someone else holds it (RavenLockingService lives in 002); the restore only acquires one.
        private class Locks : ILockingService
        {
            public bool HeldElsewhere { get; set; }
            /// <summary>
            /// null stands for a lock held elsewhere; otherwise the lock handed back does nothing
            /// when disposed.
            /// </summary>
            public IDisposable AcquireLock(string id, string reason) { return HeldElsewhere ? null : Disposable.Empty; }
            /// <summary>
            /// Every member from here on throws NotSupportedException, so a restore that used one
            /// would fail the test.
            /// </summary>
            public bool AcquirePersistentLock(string id, string reason) { throw new NotSupportedException(); }
            public IEnumerable<Lock> GetLocks(IEnumerable<string> ids) { throw new NotSupportedException(); }
            public IDictionary<string, Lock> GetAllLocks() { throw new NotSupportedException(); }
            public Lock GetLockInfo(string id) { throw new NotSupportedException(); }
            public bool IsUserOnline(string userName, out Lock currentLockObj) { throw new NotSupportedException(); }
            public IHeartbeatService Heartbeat { get { throw new NotSupportedException(); } }
            public void ReleaseLock(string id) { throw new NotSupportedException(); }
            public void ReleaseLockDirect(string id) { throw new NotSupportedException(); }
            public void CleanupLocks() { throw new NotSupportedException(); }
            public IObservable<string> LockCreated { get { throw new NotSupportedException(); } }
            public IObservable<string> LockRemoved { get { throw new NotSupportedException(); } }
        }
    }
}
