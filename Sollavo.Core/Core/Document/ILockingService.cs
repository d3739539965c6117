using System;

namespace Sollavo.Core.Document
{
    public interface ILockingService
    {
        IDisposable AcquireLock(string id, string reason);

        bool AcquirePersistentLock(string id, string reason);

        void ReleaseLock(string id);

        void ReleaseLockDirect(string id);

        void CleanupLocks();

        IObservable<string> LockCreated { get; }

        IObservable<string> LockRemoved { get; }
    }
}
