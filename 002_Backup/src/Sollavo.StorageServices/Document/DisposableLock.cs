/*
 * Wraps a held lock id so that disposing it, for example at the end of a using block, releases
 * that lock through the locking service.
 */
using System;
using Sollavo.Core.Document;

namespace Sollavo.StorageServices.Document
{
	internal class DisposableLock : IDisposable
    {
        public string Id { get; private set; }
        public ILockingService LockService { get; private set; }

		public DisposableLock(ILockingService service, string id)
		{
			LockService = service;
			Id = id;
		}

		public void Dispose()
        {
            LockService.ReleaseLock(Id);
        }
    }
}
