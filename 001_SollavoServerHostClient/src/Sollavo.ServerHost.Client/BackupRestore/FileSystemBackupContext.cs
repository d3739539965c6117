/*
 * Keeps server backups as local *.atxbackup files in one directory and restores from them. The
 * first read of ExistingBackups starts a background scan of that directory. A ReplaySubject caches
 * the results for the life of the instance, so each caller sees the same set, and files written
 * later by BackupAsync are not added to it. BackupAsync queues a backup on the service and passes
 * progress manifests through. Once the backup completes, it downloads the archive into a new,
 * uniquely named file. RestoreAsync finds a matching scanned file, uploads it, and queues a
 * restore based on the manifest the server returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Sollavo.Core.Diagnostics;
namespace Sollavo.ServerHost.Client.BackupRestore
{
	public class FileSystemBackupContext : IBackupContext, IRestoreInfoProvider
	{
		private readonly IBackupService _backupService;
		private readonly string _path;
		private readonly Sollavo.Core.Security.ICipherLayerProvider _cipherLayerProvider;
		private readonly Action _couldNotStoreFileAction;
		private static readonly Sollavo.Core.Diagnostics.ILog Logger = LogFactory.GetCurrentClassLogger();
		/// <summary>
		/// Cached scan result as pairs of full file path and manifest; null until ExistingBackups
		/// is first read.
		/// </summary>
		private System.IObservable<Tuple<string, BackupManifest>> _existingBackups;
		private System.IObservable<Tuple<string, BackupManifest>> ExistingBackups
		{
			get
			{
				if (_existingBackups == null)
				{
					// A ReplaySubject lets subscribers that arrive after the scan has finished
					// still receive every manifest found, and the completion or error.
					var subject = new ReplaySubject<Tuple<string, BackupManifest>>();
					Task.Run(() =>
					{
						try
						{
							foreach (var file in new DirectoryInfo(_path).GetFiles("*.atxbackup"))
							{
								var manifest = ExtractManifest(file);
								// Files whose manifest extracts as null are skipped; an exception
								// from any file ends the whole scan through OnError.
								if (manifest != null)
								{
									subject.OnNext(Tuple.Create(file.FullName, manifest));
								}
							}
							subject.OnCompleted();
						}
						catch (Exception ex)
						{
							subject.OnError(ex);
						}
					});
					_existingBackups = subject;
				}
				return _existingBackups;
			}
		}
		public IRestoreInfoProvider RestoreInfo
		{
			get { return this; }
		}
		public FileSystemBackupContext(IBackupService backupService, string path, Sollavo.Core.Security.ICipherLayerProvider cipherLayerProvider, Action couldNotStoreFileAction = null)
		{
			_backupService = backupService;
			_path = path;
			_cipherLayerProvider = cipherLayerProvider;
			_couldNotStoreFileAction = couldNotStoreFileAction;
		}
		/// <summary>
		/// Extracts all manifests out of *.atxbackup files at the construction path and
		/// returns them as an observable of manifests.
		/// </summary>
		public System.IObservable<BackupManifest> GetExistingBackups()
		{
			return ExistingBackups.Select(s => s.Item2);
		}
		private BackupManifest ExtractManifest(FileInfo file)
		{
			using (var stream = File.OpenRead(file.FullName))
			{
				return BackupExtensions.ExtractManifest(stream, _cipherLayerProvider);
			}
		}
		private void ForwardManifestAndComplete(System.IObserver<BackupManifest> observer, BackupManifest manifest)
		{
			observer.OnNext(manifest);
			observer.OnCompleted();
		}
		/// <summary>
		/// When cancellation has been requested, this marks the manifest Cancelled, completes the
		/// observer and returns true, so the caller must stop handling that notification.
		/// </summary>
		private bool CheckIfCanceled(System.IObserver<BackupManifest> observer, BackupManifest manifest, System.Threading.CancellationTokenSource cts)
		{
			if (cts.IsCancellationRequested)
			{
				manifest.Status = BackupStatus.Cancelled;
				ForwardManifestAndComplete(observer, manifest);
				return true;
			}
			return false;
		}
		public async System.Threading.Tasks.Task<System.IObservable<BackupManifest>> BackupAsync(BackupManifest manifest, System.Threading.CancellationTokenSource cancellationTokenSource)
		{
			var obs = await _backupService.QueueBackupAsync(manifest);
			// Each subscriber gets its own subscription to the service observable; non-final
			// manifests are relayed, a final non-Completed one ends the stream, and Completed
			// triggers the download.
			return Observable.Create<BackupManifest>(observer => obs.Subscribe(async backupManifest =>
			{
				try
				{
					if (CheckIfCanceled(observer, backupManifest, cancellationTokenSource))
					{
						return;
					}
					if (ServerBackupService.NotInFinalState(backupManifest))
					{
						observer.OnNext(backupManifest);
						return;
					}
					if (backupManifest.Status != BackupStatus.Completed)
					{
						ForwardManifestAndComplete(observer, backupManifest);
						return;
					}
					// The download uses the Id of the manifest passed to BackupAsync, not the one
					// in the notification.
					var download = await _backupService.DownloadBackupAsync(manifest.Id);
					if (CheckIfCanceled(observer, backupManifest, cancellationTokenSource))
					{
						download.Dispose();
						return;
					}
					// Description is preferred for the file name and Name is used when Description
					// is null or empty, with invalid file name characters removed.
					var manifestName = (string.IsNullOrEmpty(manifest.Description) ? manifest.Name : manifest.Description).RemoveInvalidFileNameCharacters();
					// Picks the first name not on disk: for "Nightly" it tries
					// "Nightly.atxbackup", then "Nightly (1).atxbackup", "Nightly (2).atxbackup"
					// and so on.
					var fileName = Enumerable.Range(0, int.MaxValue)
						.Select(i => Path.Combine(_path, manifestName + (i == 0 ? "" : " (" + i + ")") + ".atxbackup"))
						.FirstOrDefault(f => !File.Exists(f));
					try
					{
						using (download)
						using (var fileStream = File.Create(fileName))
						{
							await download.CopyToAsync(fileStream);
						}
					}
					catch (Exception ex)
					{
						// On a write failure the shared token is cancelled, so later checks
						// against it report Cancelled; the observer gets a Cancelled manifest, the
						// error is logged as Critical, and the optional callback runs.
						cancellationTokenSource.Cancel();
						backupManifest.Status = BackupStatus.Cancelled;
						ForwardManifestAndComplete(observer, backupManifest);
						Logger.WriteException(LogEventType.Critical, "Could not save backup to local storage", ex);
						if (_couldNotStoreFileAction != null)
						{
							_couldNotStoreFileAction();
						}
						return;
					}
					ForwardManifestAndComplete(observer, backupManifest);
				}
				catch (Exception ex)
				{
					// Errors from the service calls, including the download, reach the subscriber
					// as OnError.
					observer.OnError(ex);
				}
			}, observer.OnError));
		}
		public async System.Threading.Tasks.Task<System.IObservable<RestoreManifest>> RestoreAsync(BackupManifest manifest)
		{
			// Waits on the directory scan until the first entry whose Id, Name and
			// SubmittedTimestamp all equal the requested manifest's.
			var existing = await ExistingBackups.FirstOrDefaultAsync(t =>
				t.Item2.Id == manifest.Id &&
				t.Item2.Name == manifest.Name &&
				t.Item2.SubmittedTimestamp == manifest.SubmittedTimestamp);
			if (existing == null)
			{
				// If no local file matches, nothing is uploaded and the returned stream completes
				// without items.
				return Observable.Empty<RestoreManifest>();
			}
			BackupManifest uploaded;
			// The local file stays open only for the upload and is closed before the restore is
			// queued.
			using (var file = File.OpenRead(existing.Item1))
			{
				uploaded = await _backupService.UploadBackupAsync(file);
			}
			var restoreManifest = RestoreManifest.FromBackup(uploaded);
			return await _backupService.QueueRestoreAsync(restoreManifest);
		}
	}
}
