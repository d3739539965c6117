/*
 * Tests RavenLockingService on an in-memory Raven store. The current user comes from the service
 * locator, which SignIn replaces with a TestServiceLocator serving a User with the given name.
 * Documents named onlinelock.user.machine mark a user as online. Store writes lock documents
 * directly, to stand for other users and machines. The collection disables parallel runs because
 * the locator and LockingService.Current are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommonServiceLocator;
using Raven.Client;
using Raven.Client.Document;
using Sollavo.Core.Document;
using Sollavo.SecurityManager.Interfaces;
using Sollavo.StorageServices.Document;
using Xunit;

namespace Sollavo.Tests
{
    // The service locator and LockingService.Current are process-wide: their tests run alone.
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class ProcessWideServices
    {
        public const string Name = "Process-wide services";
    }

    [Collection(ProcessWideServices.Name)]
    public class LockingTests
    {
        private readonly IDocumentStore _store = new DocumentStore { Url = "memory://locks/" + Guid.NewGuid() }.Initialize();
        private readonly RavenLockingService _locks;
        /// <summary>
        /// Ann's online-lock name on this machine, the one the heartbeat and the tests create for
        /// her.
        /// </summary>
        private readonly string _onlineLock = "onlinelock.Ann." + Environment.MachineName;

        public LockingTests()
        {
            // The same "ATX" value is given to the Lock documents the tests store.
            _locks = new RavenLockingService(_store, new HeartbeatService(), "ATX");
            SignIn("Ann");
        }

        [Fact]
        public void ExclusiveLockIsRefusedToAnotherUserUntilReleased()
        {
            var annLock = _locks.AcquireLock("Returns", "editing");
            Assert.NotNull(annLock);

            SignIn("Bob");
            // Bob is refused Ann's lock, and his ReleaseLock does not remove it.
            Assert.Null(_locks.AcquireLock("Returns", "editing"));
            _locks.ReleaseLock("Returns");
            Assert.Equal("Ann", _locks.GetLockInfo("Returns").LockedBy);

            SignIn("Ann");
            annLock.Dispose();
            // Disposing the acquired lock releases it.
            Assert.Null(_locks.GetLockInfo("Returns"));

            SignIn("Bob");
            Assert.NotNull(_locks.AcquireLock("Returns", "editing"));
            Assert.Equal("Bob", _locks.GetLocks(new[] { "Returns" }).Single().LockedBy);

            SignIn("Ann");
            // ReleaseLockDirect removes Bob's lock even though Ann is signed in.
            _locks.ReleaseLockDirect("Returns");
            Assert.Empty(_locks.GetAllLocks());
        }

        [Fact]
        public void CleanupRemovesStaleOnlineLocksAndExclusiveLocksWithoutAHeartbeat()
        {
            _locks.AcquirePersistentLock(_onlineLock, "Heartbeat Service");
            _locks.AcquireLock("Returns", "editing");
            // Carl's online lock is 10 minutes old, and Dave holds an exclusive lock on another
            // machine with no online lock of his.
            Store(OnlineLock("Carl", "PC2", 10), new Lock("Clients", "Dave", "PC3", DocumentType.Exclusive, "ATX", "editing"));

            _locks.CleanupLocks();

            // Only Ann's exclusive and online locks remain. Ordinal sorting puts "Returns" first
            // because uppercase letters sort before lowercase.
            Assert.Equal(new[] { "Returns", _onlineLock }, _locks.GetAllLocks().Keys.OrderBy(k => k, StringComparer.Ordinal));
        }

        [Fact]
        public void TellsAUserOnlineElsewhereUntilTheirHeartbeatIsStale()
        {
            _locks.AcquirePersistentLock(_onlineLock, "Heartbeat Service");
            // Carl's heartbeat is 1 minute old, Dave's is 10 minutes old.
            Store(OnlineLock("Carl", "PC2", 1), OnlineLock("Dave", "PC3", 10));

            Lock carl, dave, ann;
            // The lookup matches "carl" to Carl, so user names are compared without case.
            Assert.True(_locks.IsUserOnline("carl", out carl));
            Assert.Equal("PC2", carl.LockedOnMachine);
            Assert.False(_locks.IsUserOnline("Dave", out dave));
            // Ann's only online lock is on this machine, so she does not count as online
            // elsewhere.
            Assert.False(_locks.IsUserOnline("Ann", out ann));
            // Asking about Dave removed his stale online lock.
            Assert.Null(_locks.GetLockInfo("onlinelock.Dave.PC3"));
        }

        [Fact]
        public void NotifiesLocksCreatedAndRemoved()
        {
            var created = new List<string>();
            var removed = new List<string>();
            // Both subscriptions are disposed before the asserts, after the lock was created and
            // released.
            using (_locks.LockCreated.Subscribe(created.Add))
            using (_locks.LockRemoved.Subscribe(removed.Add))
            {
                _locks.AcquireLock("Clients", "editing").Dispose();
            }

            Assert.Equal(new[] { "Clients" }, created);
            Assert.Equal(new[] { "Clients" }, removed);
        }

        [Fact]
        public void HeartbeatKeepsTheUsersOnlineLockAndReleasesItAfterAUserSwitch()
        {
            // App.config sets a 50 ms heartbeat interval
            var heartbeat = new HeartbeatService();
            // The heartbeat works through LockingService.Current, so it must point at this store
            // before Run.
            LockingService.Current = _locks;
            heartbeat.Run();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => _locks.GetLockInfo(_onlineLock) != null, 5000));
                Assert.Equal(DocumentType.Persistent, _locks.GetLockInfo(_onlineLock).DocType);
                SignIn("Bob");
                // Once the user is Bob, the heartbeat releases Ann's online lock.
                Assert.True(SpinWait.SpinUntil(() => _locks.GetLockInfo(_onlineLock) == null, 5000));
            }
            finally
            {
                heartbeat.Shutdown();
            }
        }

        private static Lock OnlineLock(string user, string machine, int minutesAgo)
        {
            // Backdates the acquisition time so the lock looks as old as minutesAgo.
            return new Lock("onlinelock." + user + "." + machine, user, machine, DocumentType.Persistent, "ATX", "Heartbeat Service") { LockAcquiredDate = DateTime.UtcNow.AddMinutes(-minutesAgo) };
        }

        private void Store(params Lock[] locks)
        {
            using (var session = _store.OpenSession())
            {
                foreach (var lockObj in locks)
                {
                    session.Store(lockObj);
                }
                session.SaveChanges();
            }
        }

        private static void SignIn(string userName)
        {
            // A fresh locator on each sign-in makes the new user current for every later call.
            var locator = new TestServiceLocator();
            locator.Services[typeof(ISecurityManagerService)] = new User { UserName = userName };
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        private class User : ISecurityManagerService, IUser
        {
            public IUser CurrentUser { get { return this; } }
            public string UserName { get; set; }
        }
    }

    // Stands in for the shell's container behind the service locator.
    public class TestServiceLocator : ServiceLocatorImplBase
    {
        /// <summary>
        /// Keyed by the exact service type; DoGetInstance ignores the key and throws
        /// KeyNotFoundException for an unregistered type.
        /// </summary>
        public readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return Services[serviceType];
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            // Returns every registered instance that can be assigned to the requested type.
            return Services.Values.Where(serviceType.IsInstanceOfType);
        }
    }
}
