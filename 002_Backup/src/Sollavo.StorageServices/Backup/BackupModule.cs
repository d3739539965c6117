/*
 * Prism module that sets up backup behaviour at startup. Initialize subscribes to
 * ReturnClosedEvent so that each close that was not canceled calls AutoBackup for that formset. It
 * also logs changes to the AutoBackup preference and registers ChooseBackupSyncPath in the Unity
 * container. AutoBackup checks the preference, then on a background task finds stale formset
 * descriptors that match the closed formset and queues a backup manifest for each.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Gibraltar.Agent;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Unity;
using Sollavo.Core.Data;
using Sollavo.Core.Document;
using Sollavo.Core.Metadata;
using Sollavo.Core.Preferences;
using Sollavo.ServerHost.Client.Administration;
using Sollavo.ServerHost.Client.BackupRestore;
using Sollavo.StorageServices.Backup.ViewModels;
using Sollavo.Taxes.Messages;

namespace Sollavo.StorageServices.Backup
{
	public class BackupModule : IModule
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly PreferenceRepository _preferences;
		private readonly IDatabase _database;
		private readonly IBackupService _backupService;
		private readonly ILockingService _lockingService;
		private readonly IUnityContainer _container;
		private readonly IServerInfoProvider _serverInfoProvider;
		public BackupModule(
			IEventAggregator eventAggregator,
			PreferenceRepository preferences,
			IBackupService backupService,
			IDatabase database,
			ILockingService lockingService,
			IServerInfoProvider serverInfoProvider,
			IUnityContainer container)
		{
			this._serverInfoProvider = serverInfoProvider;
			this._container = container;
			this._lockingService = lockingService;
            this._backupService = backupService;
            this._database = database;
			_eventAggregator = eventAggregator;
			_preferences = preferences;
		}

		public void Initialize()
		{
			_eventAggregator.GetEvent<ReturnClosedEvent>().SubscribeAsDisposable(e =>
			{
				if (!e.Canceled)
				{
					// Only close events that were not canceled trigger a backup, and only for the
					// formset that was just closed.
					AutoBackup(e.formset.Id);
				}
			}, true);

			// Log changes to the AutoBackup preference
			_preferences.MetadataChanged
				.Where(e => e.Key == BackupPreferences.AutoBackup)
				.Select(e => e.Value.Value.AsBool)
				.Subscribe(autoBackup =>
				{
					string message = "Auto-Backup changed to: {0}".FormatWith(autoBackup ? "On" : "Off");
					Log.Information("Information Messages", "AutoBackup", message);
				});

            var uri = _serverInfoProvider["WebServer"].EndPoint;
            UriBuilder uriBuilder = new UriBuilder(uri);
            uriBuilder.Path = "backupSync";
            
            // Makes ChooseBackupSyncPath available through the container as a
            // BackupSyncPathSelector delegate.
            _container.RegisterInstance<BackupSyncPathSelector>(new BackupSyncPathSelector(this.ChooseBackupSyncPath));
		}

		/// <summary>
		/// Shows a modal folder dialog, preselected with the stored BackupSyncFolder when that
		/// folder exists. It returns null on Cancel and the selected path for any other result.
		/// </summary>
		private string ChooseBackupSyncPath(string rememberedPath)
		{
			var folderBrowserDialog = new FolderBrowserDialog
			{
				ShowNewFolderButton = true,
				Description = "Select folder to copy backup data to."
			};

			string folderPath = _preferences.Metadata[BackupPreferences.BackupSyncFolder].AsString;
			if (!String.IsNullOrEmpty(folderPath) && System.IO.DirectoryEx.SafeExists(folderPath))
			{
				folderBrowserDialog.SelectedPath = folderPath;
			}
			if (folderBrowserDialog.ShowDialog() == DialogResult.Cancel)
			{
				return null;
			}

			return folderBrowserDialog.SelectedPath;
		}

		private void AutoBackup(Sollavo.Runtime.Structure.Forms.Client.FormsetId formsetId)
		{
			// The preference is read on the calling thread before any task starts, so turning
			// AutoBackup off stops later backups.
			if (!_preferences.Metadata[BackupPreferences.AutoBackup].AsBool)
				return;

            Task.Run(
				async () =>
				{
					try
					{
	                    // Only descriptors whose Id equals "FormsetDescriptors/" plus the closed
	                    // formset's id match, out of those GetStaleFormsets reports with a
	                    // 30-second span.
	                    var stringId = "FormsetDescriptors/" + formsetId.Id.ToString();
                        var staleFormsets = _database
                            .GetStaleFormsets(TimeSpan.FromSeconds(30))
                            .Where(f => f.Id == stringId);
	                    foreach (var formset in staleFormsets)
	                    {
	                        var manifest = formset.ToBackupManifest();
	                        // Manifests are queued one at a time, and each is awaited before the
	                        // next.
	                        await _backupService.QueueBackupAsync(manifest);
	                    }
					}
					catch (Exception ex)
					{
						// Failures are logged and not rethrown, and the task is not kept, so the
						// caller never sees them.
						Log.Warning(ex, "AutoBackup", "Autobackup failed", null);
					}
				});
		}

	}
}
