/*
 * Backs up and restores through the backup service alone, with the server holding the backups and
 * RavenDB supplying the list. BackupAsync and RestoreAsync pass straight to the service, and
 * unlike the file context, restore has no upload step. GetExistingBackups streams the manifest
 * documents once on a background task, keeps the Completed ones, and caches them in a
 * ReplaySubject for all later calls.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Raven.Abstractions.Data;
using Raven.Client;
using Raven.Client.Document;
using Sollavo.Core.Diagnostics;
using Sollavo.Core.Security;
namespace Sollavo.ServerHost.Client.BackupRestore
{
	public class RavenBackupContext : IBackupContext, IRestoreInfoProvider
	{
		private readonly IBackupService _backupService;
		private readonly IDocumentStore _docStore;
		private System.IObservable<BackupManifest> _existingBackups;
		public IRestoreInfoProvider RestoreInfo
		{
			get { return this; }
		}
		public RavenBackupContext(IBackupService backupService, IDocumentStore docStore)
		{
			_backupService = backupService;
			_docStore = docStore;
		}
		public System.Threading.Tasks.Task<System.IObservable<BackupManifest>> BackupAsync(BackupManifest manifest, System.Threading.CancellationTokenSource cancellationTokenSource)
		{
			// The cancellation source is not used here; the service observable is returned
			// unchanged.
			return _backupService.QueueBackupAsync(manifest);
		}
		public System.Threading.Tasks.Task<System.IObservable<RestoreManifest>> RestoreAsync(BackupManifest manifest)
		{
			return _backupService.QueueRestoreAsync(RestoreManifest.FromBackup(manifest));
		}
		public System.IObservable<BackupManifest> GetExistingBackups()
		{
			if (_existingBackups == null)
			{
				var subject = new ReplaySubject<BackupManifest>();
				Task.Run(async () =>
				{
					try
					{
						using (var session = _docStore.OpenAsyncSession())
						{
							// Streams every document whose id starts with "BackupManifests/", from
							// index 0 with no practical page limit.
							using (var enumerator = await session.Advanced.StreamAsync<BackupManifest>("BackupManifests/", null, 0, int.MaxValue))
							{
								while (await enumerator.MoveNextAsync())
								{
									// Only manifests with status Completed are published; failed,
									// cancelled or running backups are left out.
									if (enumerator.Current.Document.Status == BackupStatus.Completed)
									{
										subject.OnNext(enumerator.Current.Document);
									}
								}
							}
						}
						subject.OnCompleted();
					}
					catch (Exception ex)
					{
						// A failure while opening the session or streaming ends the cached
						// observable with an error, and later calls replay that error.
						subject.OnError(ex);
					}
				});
				_existingBackups = subject;
			}
			return _existingBackups;
		}
	}
}
