/*
 * Stores locks as RavenDB documents keyed "Locks/" plus the lock id, each recording the owner
 * user, machine, type, acquisition time and reason. Exclusive locks come from AcquireLock and are
 * released by disposing the returned handle. Persistent locks named "onlinelock." act as
 * heartbeats. CleanupLocks and IsUserOnline compare a heartbeat's age with the LoginLockExpiration
 * setting, then treat stale heartbeats as offline and delete them. Each method that reads or
 * writes lock documents opens its own session inside NetGuard.Default.Attempt.
 */
using System;
using System.Configuration;
using System.Linq;
using Raven.Abstractions.Commands;
using Raven.Abstractions.Data;
using Raven.Abstractions.Exceptions;
using Raven.Client;
using Sollavo.Core.Document;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Sollavo.ServerHost.Client;

namespace Sollavo.StorageServices.Document
{
	public class RavenLockingService : ILockingService
	{
		const string LockIdPrefix = "Locks/";


		readonly IDocumentStore _database;
		readonly string _application;
		readonly IHeartbeatService _heartbeat;

		public RavenLockingService(IDocumentStore database, IHeartbeatService heartbeat, string application)
		{
			_database = database;
			_heartbeat = heartbeat;
			_application = application;
		}

		/// <summary>
		/// Returns null rather than throwing when another user or machine holds the lock, or when
		/// the save loses a concurrency race. The caller owns the handle and must dispose it to
		/// release the lock.
		/// </summary>
		public IDisposable AcquireLock(string id, string reason)
		{
			if (!AcquireLock(id, reason, DocumentType.Exclusive))
			{
				return null;
			}

			return new DisposableLock(this, id);
		}

		public bool AcquirePersistentLock(string id, string reason)
		{
			return AcquireLock(id, reason, DocumentType.Persistent);
		}

		/// <summary>
		/// Minutes after which a heartbeat counts as stale. A missing, empty or non-numeric setting
		/// gives 5, so a heartbeat acquired 7 minutes ago is stale.
		/// </summary>
		static int GetLoginLockExpiration()
		{
			var s = ConfigurationManager.AppSettings["LoginLockExpiration"];
			int result;

			if (s.IsNullOrEmpty() || !Int32.TryParse(s, out result))
			{
				return 5;
			}
			else
			{
				return result;
			}
		}

		bool AcquireLock(string id, string reason, DocumentType lockType)
		{
			return NetGuard.Default.Attempt(() =>
			{
				using (var session = _database.OpenSession())
				{
					// With optimistic concurrency, SaveChanges throws ConcurrencyException if
					// someone else created or changed the document after Load. That becomes false
					// below instead of overwriting their lock.
					session.Advanced.UseOptimisticConcurrency = true;

					var lockObj = session.Load<Lock>(LockIdPrefix + id);

					if (lockObj != null)
						{
							// Acquiring a lock again for the same user and machine succeeds and
							// refreshes its date and type, so a lock can switch between persistent
							// and exclusive.
							if (lockObj.LockedBy != DocumentStorage.UserKey || lockObj.LockedOnMachine != Environment.MachineName)
							{
								return false;
							}
							lockObj.LockAcquiredDate = DateTime.UtcNow;
							lockObj.DocType = lockType;
						}
						else
						{
							lockObj = new Lock(id, DocumentStorage.UserKey, Environment.MachineName, lockType,_application, reason);
						}

						try
						{
							session.Store(lockObj);
							session.SaveChanges();
							return true;
						}
						catch (ConcurrencyException)
						{
							return false;
						}
					}
				});
			}

		public IEnumerable<Lock> GetLocks(IEnumerable<string> ids)
		{
			return NetGuard.Default.Attempt(() =>
			{
				using (var session = _database.OpenSession())
				{
					var idList = ids.Select(id => LockIdPrefix + id);

					return session.Load<Lock>(idList);
				}
			});
		}

		public IDictionary<string, Lock> GetAllLocks()
		{
			return NetGuard.Default.Attempt(() =>
			{
				using (var session = _database.OpenSession())
				using (var keys = session.Advanced.Stream<Lock>(LockIdPrefix))
				{
					// ToDictionary throws ArgumentException if two lock documents share a
					// LockName.
					return keys.Select(d => d.Document).ToDictionary(c => c.LockName, t => t);
				}
			});
		}

		public Lock GetLockInfo(string id)
		{
			return NetGuard.Default.Attempt(() =>
			{
				using (var session = _database.OpenSession())
				{
					return session.Load<Lock>(LockIdPrefix + id);
				}
			});
		}

		public void ReleaseLock(string id)
		{
			NetGuard.Default.Attempt(() =>
			{
				using (var session = _database.OpenSession())
				{
					var lockObj = session.Load<Lock>(LockIdPrefix + id);
					// Only the owner on this machine can release the lock; a release by anyone
					// else returns without any change.
					if (lockObj == null || lockObj.LockedBy != DocumentStorage.UserKey || lockObj.LockedOnMachine != Environment.MachineName)
					{
						return;
					}

					session.Delete(lockObj);
					session.SaveChanges();
				}
			});
		}

		public void ReleaseLockDirect(string id)
		{
			NetGuard.Default.Attempt(() =>
			{
				using (var session = _database.OpenSession())
				{
					// Deletes whoever owns the lock; the heartbeat service uses this to remove a
					// previous user's lock after UserKey has changed.
					var lockObj = session.Load<Lock>(LockIdPrefix + id); 
					if (lockObj == null)
					{
						return;
					}

					session.Delete(lockObj);
					session.SaveChanges();
				}
			});
		}

		public void CleanupLocks()
		{
			NetGuard.Default.Attempt(() =>
			{
				using (var session = _database.OpenSession())
				{
					var maxLockDurationMinutes = GetLoginLockExpiration();

					// Memoize buffers the streamed documents so the stream is read once while
					// locks and onlineLocks are each enumerated more than once below.
					using (var keys = session.Advanced.Stream<Lock>(LockIdPrefix))
					using (var locks = keys.Select(d => d.Document).Memoize())
					using (var onlineLocks = locks.Where(lockObj => lockObj.DocType == DocumentType.Persistent && lockObj.LockName.StartsWith("onlinelock.")).Memoize())
					{
						// Remove old locks
						foreach (var lockObj in onlineLocks.Where(lockObj => (DateTime.UtcNow - lockObj.LockAcquiredDate).TotalMinutes > maxLockDurationMinutes))
						{
							// Deletes are deferred and all committed by the single SaveChanges at
							// the end.
							session.Advanced.Defer(new DeleteCommandData {Key = lockObj.Id});
						}

						// Remove documents names that don't have a corresponding Persistent lock
						var onlineUsers = onlineLocks.Select(l => l.LockedBy).Distinct();

						// The GroupJoin keeps exclusive locks whose owner has no heartbeat at all.
						// onlineUsers still contains heartbeats deferred for deletion above, so
						// that owner's exclusive locks go only in a later pass.
						foreach (var lockObj in locks
							.Where(lockObj => lockObj.DocType == DocumentType.Exclusive)
							.GroupJoin(onlineUsers, t => t.LockedBy, u => u, (t, j) => new { t, j })
							.Where(a=>!a.j.Any())
							.Select(a=>a.t))
						{
							session.Advanced.Defer(new DeleteCommandData {Key = lockObj.Id});
						}

						session.SaveChanges();
					}
				}
			});
		}

		public bool IsUserOnline(string userName, out Lock currentLockObj) 
		{
			// The disposables end in reverse order: the stream closes, then the deferred deletes
			// are saved, then the session closes. This way the deletes are saved on every return
			// path, including the early nulls.
			currentLockObj = NetGuard.Default.Attempt(() =>
			{
				using (var session = _database.OpenSession())
				using (Disposable.Create(session.SaveChanges))
				using (var keys = session.Advanced.Stream<Lock>(LockIdPrefix))
				{
					var heartBeats = keys.Select(d => d.Document)
						.Where(l => l.DocType == DocumentType.Persistent
								&& l.LockName.StartsWith("onlinelock.")
								&& l.LockedBy.Equals(userName, StringComparison.OrdinalIgnoreCase)).ToList();
					
					// If the user has a heartbeat on this machine, heartbeats from other machines
					// are deleted, so the first remaining one is local and the result is null.
					if (heartBeats.Any(l => l.LockedOnMachine == Environment.MachineName))
					{
						foreach (var otherMachineLock in heartBeats.Where(l => l.LockedOnMachine != Environment.MachineName).ToList())
						{
							heartBeats.Remove(otherMachineLock);
							session.Advanced.Defer(new DeleteCommandData { Key = otherMachineLock.Id });
						}
					}
					// Only the first heartbeat found is examined; finding none means the user is
					// offline.
					var heartBeat = heartBeats.FirstOrDefault();

					if (heartBeat == null )
					{
					    return null;
					}

					if (heartBeat.LockedOnMachine == Environment.MachineName)
					{
						return null;
					}

					var maxLockDurationMinutes = GetLoginLockExpiration();

					// Heartbeat is not up-to-date
					if ((DateTime.UtcNow - heartBeat.LockAcquiredDate).TotalMinutes > maxLockDurationMinutes)
					{
						// A stale heartbeat is deleted and the user counts as offline.
						session.Advanced.Defer(new DeleteCommandData { Key = heartBeat.Id });
						return null;
					}

					return heartBeat;
				}
			});

			// True only when a fresh heartbeat exists from another machine; that lock is returned
			// through currentLockObj.
			return currentLockObj != null;
		}

		public IHeartbeatService Heartbeat
		{
			get { return _heartbeat; }
		}
		public IObservable<string> LockCreated
		{
			get
			{
				// A Put covers both new and updated documents, so refreshing a lock also emits
				// here. The prefix is stripped, so "Locks/abc" yields "abc".
				return _database.Changes().ForDocumentsStartingWith(LockIdPrefix)
					.Where(d => d.Type == DocumentChangeTypes.Put)
					.Select(s => s.Id.Substring(LockIdPrefix.Length));
			}
		}

		public IObservable<string> LockRemoved
		{
			get
			{
				// Emits the ids of deleted lock documents, with the "Locks/" prefix stripped in
				// the same way.
				return _database.Changes().ForDocumentsStartingWith(LockIdPrefix)
					.Where(d => d.Type == DocumentChangeTypes.Delete)
					.Select(s => s.Id.Substring(LockIdPrefix.Length));
			}
		}
	}

}
