/*
 * Lists the backups of returns and restores a chosen set of them. At construction it reads backups
 * from the server; once ChooseFolder accepts a folder, it reads them from that folder instead.
 * Before any restore starts, each backup whose return already exists in the database is offered to
 * the view through RestoreReturnsAlreadyExists. The subscriber's chosen Action decides whether to
 * skip it, replace it or stop. The accepted backups are then restored through the current context,
 * and one RestoreProgressViewModel is published for the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Commands;
using Raven.Client;
using Unity;
using Sollavo.Core.Data;
using Sollavo.Core.Model;
using Sollavo.Core.Preferences;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Structure.Forms.Common;
using Sollavo.ServerHost.Client.BackupRestore;
using Sollavo.UI.Wpf.UI.Progress;

namespace Sollavo.StorageServices.Backup.ViewModels
{
	public class RestoreReturnsViewModel : BackupRestoreViewModelBase
	{
		private readonly IUnityContainer _container;
		private readonly PreferenceRepository _preferences;
		private readonly IDatabase _database;
		private readonly IBackupService _backupService;
		private readonly Subject<RestoreProgressViewModel> _requestProgressDialog = new Subject<RestoreProgressViewModel>();
		private readonly Subject<RestoreEventArgs<IFormsetDescriptor>> _restoreReturnsAlreadyExists = new Subject<RestoreEventArgs<IFormsetDescriptor>>();
		private readonly Subject<BackupReturnsViewModel.BackupPathValidationResult> _validationResult = new Subject<BackupReturnsViewModel.BackupPathValidationResult>();
		/// <summary>
		/// Load sets this field. Restores always use whichever context was loaded last, the server
		/// or a folder.
		/// </summary>
		private IBackupContext _context;
		private IList<Selectable<BackupManifest>> _backups;
		private IList<Selectable<BackupManifest>> _items;
		private bool _allSelected;

		public RestoreReturnsViewModel(IUnityContainer container, PreferenceRepository preferences, IDatabase database, IDocumentStore documentStore, IBackupService backupService)
		{
			_container = container;
			_preferences = preferences;
			_database = database;
			_backupService = backupService;
			// Load has to run before the list is used, because Filtered reads the _backups field
			// that Load fills.
			Load(new RavenBackupContext(backupService, documentStore));

			RestoreCommand = new DelegateCommand<object>(async _ => await Restore());
			RestoreAllCommand = new DelegateCommand<object>(async _ => await RestoreAll());
			ChooseFolderCommand = new DelegateCommand<object>(_ => ChooseFolder());
			PageSize = BackupReturnsViewModel.GetPageSize(preferences, BackupPreferences.RestorePageSize);
		}

		/// <summary>
		/// RestoreAll goes ahead unless a handler sets Cancel.
		/// </summary>
		public event EventHandler<CancelEventArgs> ConfirmRestoreAll;

		public IObservable<RestoreProgressViewModel> RequestProgressDialog
		{
			get { return _requestProgressDialog; }
		}

		public IObservable<RestoreEventArgs<IFormsetDescriptor>> RestoreReturnsAlreadyExists
		{
			get { return _restoreReturnsAlreadyExists; }
		}

		public IObservable<BackupReturnsViewModel.BackupPathValidationResult> ValidationResult
		{
			get { return _validationResult; }
		}

		public DelegateCommand<object> RestoreCommand { get; private set; }

		public DelegateCommand<object> RestoreAllCommand { get; private set; }

		public DelegateCommand<object> ChooseFolderCommand { get; private set; }

		// the folder the backups are read from; null while they are read from the server
		public string BackupPath { get; private set; }

		public IList<Selectable<BackupManifest>> Items
		{
			get { return _items; }
			private set
			{
				_items = value;
				OnPropertyChanged("Items");
			}
		}

		public bool AllSelected
		{
			get { return _allSelected; }
			set
			{
				_allSelected = value;
				OnPropertyChanged("AllSelected");
				// Unlike the backup list, there is no lock check here, so every matching backup is
				// selected.
				Filtered.ForEach(b => b.IsSelected = value);
			}
		}

		private IEnumerable<Selectable<BackupManifest>> Filtered
		{
			// Backups are searched by Description, while the backup screen searches returns by
			// Name.
			get { return _backups.Where(b => Matches(b.Item.Description)); }
		}

		protected override void RefreshItems()
		{
			var filtered = Filtered.ToList();
			FilteredCount = filtered.Count;
			Items = filtered.Skip(Page * PageSize).Take(PageSize).ToList();
		}

		public Task Restore()
		{
			// Selection is taken from all loaded backups, not only the current page or search.
			return Restore(_backups.Where(b => b.IsSelected).Select(b => b.Item).ToList());
		}

		// restores the latest backup of every return
		public async Task RestoreAll()
		{
			var e = new CancelEventArgs();
			ConfirmRestoreAll.RaiseEvent(this, e);
			if (e.Cancel)
			{
				return;
			}

			// RestoreAll ignores both selection and search, and keeps the newest backup per Name.
			// For example, two backups of one return from 09:00 and 10:00 leave only the 10:00
			// one. A null timestamp sorts last.
			await Restore(_backups.Select(b => b.Item).GroupBy(m => m.Name).Select(g => g.OrderByDescending(m => m.SubmittedTimestamp).First()).ToList());
		}

		private async Task Restore(IList<BackupManifest> backups)
		{
			var toRestore = new List<BackupManifest>();
			// After the user picks ModifyAll_ReplaceAll, the existence lookup is skipped for the
			// rest of the loop.
			var replaceAll = false;
			using (var session = _database.OpenSession())
			{
				foreach (var backup in backups)
				{
					// The backup's Name is used as the id of the return's document in the
					// database.
					var existing = replaceAll ? null : session.Load<FormsetDescriptor>(backup.Name);
					if (existing != null)
					{
						// The default action is Ignore_SkipAll. If no subscriber changes it, an
						// existing return is skipped. The subject calls its subscribers
						// synchronously, so their choice is in e.Action when OnNext returns.
						var e = new RestoreEventArgs<IFormsetDescriptor>(existing, "Return", existing.Name) { Action = ServiceAction.Ignore_SkipAll };
						_restoreReturnsAlreadyExists.OnNext(e);
						if (e.Action == ServiceAction.StopProcessing_CancelAll)
						{
							// Stopping here abandons the whole batch. Nothing has been restored
							// yet, because restores start only after this loop.
							return;
						}
						if (e.Action == ServiceAction.Ignore_SkipAll)
						{
							continue;
						}
						// Any other action restores this backup. Only ModifyAll_ReplaceAll also
						// stops the later prompts.
						replaceAll = e.Action == ServiceAction.ModifyAll_ReplaceAll;
					}
					toRestore.Add(backup);
				}
			}

			// If every backup was skipped, no dialog is shown.
			if (toRestore.Count == 0)
			{
				return;
			}

			var manifests = new List<IObservable<RestoreManifest>>();
			foreach (var backup in toRestore)
			{
				// The restores are started one after another, using the context that is current at
				// that moment.
				manifests.Add(await _context.RestoreAsync(backup));
			}

			var adapter = new RestoreProgressAdapter(new[] { new SectionProgress("Returns") { TotalItems = toRestore.Count } }, manifests.Merge());
			// There is no local token here. Cancelling from the dialog only asks the service to
			// cancel the manifests the adapter has seen.
			adapter.ViewModel.Token.Register(() => _backupService.CancelRestoresAsync(adapter.Manifests.ToList()));
			_requestProgressDialog.OnNext(adapter.ViewModel);
		}

		private void ChooseFolder()
		{
			var path = _container.Resolve<BackupSyncPathSelector>()(_preferences.Metadata[BackupPreferences.BackupSyncFolder].AsString);
			if (path == null)
			{
				return;
			}

			// restoring only reads the folder
			var result = Directory.Exists(path) ? BackupReturnsViewModel.BackupPathValidationResult.Valid : BackupReturnsViewModel.BackupPathValidationResult.FolderMissing;
			if (result == BackupReturnsViewModel.BackupPathValidationResult.Valid)
			{
				BackupPath = path;
				OnPropertyChanged("BackupPath");
				// Changing the folder replaces the backup list and context, then moves paging back
				// to the first page of the new list.
				Load(new FileSystemBackupContext(_backupService, path, null));
				GotoFirstPage();
			}

			_validationResult.OnNext(result);
		}

		// the backups of returns the context keeps, by return name and newest first
		private void Load(IBackupContext context)
		{
			_context = context;
			// ToList gathers the filtered backups into a single list, and Wait blocks until the
			// source completes. An empty source still yields an empty list.
			_backups = context.RestoreInfo.GetExistingBackups()
				.Where(m => m.Name.StartsWith("FormsetDescriptors/"))
				.ToList()
				.Wait()
				.OrderBy(m => m.Description)
				.ThenByDescending(m => m.SubmittedTimestamp)
				.Select(m => new Selectable<BackupManifest>(m))
				.ToList();
		}
	}
}
