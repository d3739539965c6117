/*
 * Keeps this user's presence alive by regularly refreshing a persistent
 * "onlinelock.<user>.<machine>" lock through LockingService.Current and then cleaning up stale
 * locks. Run starts or restarts a timer at the HeartbeatInterval setting, and Shutdown stops it.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reactive.Linq;
using Gibraltar.Agent;
using Sollavo.Core.Document;

namespace Sollavo.StorageServices.Document
{
	public class HeartbeatService : IHeartbeatService
	{
		readonly int _interval;
		IDisposable _periodicSub;
		string _previousLockId;

		public HeartbeatService()
		{
			var intervalString = ConfigurationManager.AppSettings["HeartbeatInterval"];

			// Milliseconds between ticks; a missing or non-numeric setting gives 100000, which is
			// 100 seconds.
			_interval = intervalString != null && int.TryParse(intervalString, out int interval) ? interval : 100000;
		}

		public void Shutdown()
		{
			if (_periodicSub != null)
			{
				_periodicSub.Dispose();
			}
		}

		public void Run()
		{
			if (_periodicSub != null)
			{
				_periodicSub.Dispose();
			}
			// Observable.Interval first fires one full interval after subscribing, not
			// immediately.
			_periodicSub = Observable.Interval(TimeSpan.FromMilliseconds(_interval)).Subscribe(i =>
			{
				UpdateLocks();
			});
		}

		private void UpdateLocks()
		{
			var locking = LockingService.Current;
			if (locking == null)
			{
				return;
			}

			var lockId = "onlinelock." + DocumentStorage.UserKey + "." + Environment.MachineName;

			// When UserKey has changed since the last tick, the old user's lock is deleted with
			// ReleaseLockDirect, because ReleaseLock only removes locks owned by the current
			// UserKey.
			if (_previousLockId != null && !_previousLockId.Equals(lockId, StringComparison.OrdinalIgnoreCase))
			{
				Try(() => locking.ReleaseLockDirect(_previousLockId), "Unable to ReleaseLock '{0}'", _previousLockId);
			}

			Try(() => locking.AcquirePersistentLock(lockId, "Heartbeat Service"), "Unable to AcquirePersistentLock '{0}'", lockId);
			Try(locking.CleanupLocks, "Unable to CleanupLocks");

			// Recorded even when acquiring failed, so the next tick compares against this id.
			_previousLockId = lockId;
		}

		/// <summary>
		/// Logs any exception as a warning and swallows it, so a failing step neither skips the
		/// later steps nor escapes the timer callback.
		/// </summary>
		private static void Try(Action action, string description, params object[] args)
		{
			try
			{
				action();
			}
			catch (IOException exception)
			{
				Log.Warning(exception, "HeartbeatService", "IOException", description, args);
			}
			catch (FormatException exception)
			{
				Log.Warning(exception, "HeartbeatService", "FormatException", description, args);
			}
			catch (ArgumentException exception)
			{
				Log.Warning(exception, "HeartbeatService", "ArgumentException", description, args);
			}
			catch (Exception exception)
			{
				Log.Warning(exception, "HeartbeatService", exception.GetType().Name, description, args);
			}
		}
	}
}
