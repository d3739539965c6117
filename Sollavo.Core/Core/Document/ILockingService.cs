/*
 * Contract for a lock service. It takes locks by id, either as a disposable handle or as a
 * persistent lock that reports success as a bool. It also looks up Lock records, releases locks
 * and streams the ids of locks as they are created or removed.
 */
using System;
using System.Collections.Generic;

namespace Sollavo.Core.Document
{
    public interface ILockingService
    {
        IDisposable AcquireLock(string id, string reason);

        bool AcquirePersistentLock(string id, string reason);

        IEnumerable<Lock> GetLocks(IEnumerable<string> ids);

        IDictionary<string, Lock> GetAllLocks();

        Lock GetLockInfo(string id);

        void ReleaseLock(string id);

        void ReleaseLockDirect(string id);

        void CleanupLocks();

        bool IsUserOnline(string userName, out Lock currentLockObj);

        IHeartbeatService Heartbeat { get; }

        IObservable<string> LockCreated { get; }

        IObservable<string> LockRemoved { get; }
    }
}
