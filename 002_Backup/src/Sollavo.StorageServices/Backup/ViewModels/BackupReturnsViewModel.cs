/*
 * Lists the returns in the database and backs up the ones the user selects. Returns are sorted by
 * name, filtered by the base class's search and shown one page at a time. The backup goes to the
 * server unless ChooseFolder has set a valid BackupPath; after that it goes to the file system.
 * Backup publishes a BackupProgressViewModel through RequestProgressDialog, and ChooseFolder
 * publishes the folder check through ValidationResult. Both use Rx subjects, which do not replay,
 * so the view has to subscribe before these run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Commands;
using Raven.Client;
using Unity;
using Sollavo.Core.Data;
using Sollavo.Core.Document;
using Sollavo.Core.Metadata;
using Sollavo.Core.Model;
using Sollavo.Core.Preferences;
using Sollavo.ServerHost.Client.BackupRestore;
using Sollavo.UI.Wpf.UI.Progress;

namespace Sollavo.StorageServices.Backup.ViewModels
{
	public class BackupReturnsViewModel : BackupRestoreViewModelBase
	{
		/// <summary>
		/// ChooseFolder publishes these results, and RestoreReturnsViewModel reuses them for its
		/// own folder check.
		/// </summary>
		public enum BackupPathValidationResult
		{
			Valid,
			FolderMissing,
			MissingWritePermissions
		}

		/// <summary>
		/// This value is used when the page-size preference is empty.
		/// </summary>
		private const int DefaultPageSize = 50;

		private readonly IUnityContainer _container;
		private readonly PreferenceRepository _preferences;
		private readonly IDocumentStore _documentStore;
		private readonly IBackupService _backupService;
		private readonly IList<Selectable<BackupFormsetItemViewModel>> _returns;
		private readonly Subject<BackupProgressViewModel> _requestProgressDialog = new Subject<BackupProgressViewModel>();
		private readonly Subject<BackupPathValidationResult> _validationResult = new Subject<BackupPathValidationResult>();
		private IList<Selectable<BackupFormsetItemViewModel>> _items;
		private bool _allSelected;

		public BackupReturnsViewModel(IUnityContainer container, PreferenceRepository preferences, IDatabase database, IDocumentStore documentStore, IBackupService backupService)
		{
			_container = container;
			_preferences = preferences;
			_documentStore = documentStore;
			_backupService = backupService;
			// The returns and their lock state are read once, here. Filtering and paging then work
			// on this snapshot.
			_returns = database.GetFormsets(LockingService.Current.GetLocks)
				.OrderBy(f => f.Name)
				.Select(f => new Selectable<BackupFormsetItemViewModel>(f))
				.ToList();

			BackupCommand = new DelegateCommand<object>(async _ => await Backup());
			ChooseFolderCommand = new DelegateCommand<object>(_ => ChooseFolder());
			PageSize = GetPageSize(preferences, BackupPreferences.BackupPageSize);
		}

		public IObservable<BackupProgressViewModel> RequestProgressDialog
		{
			get { return _requestProgressDialog; }
		}

		public IObservable<BackupPathValidationResult> ValidationResult
		{
			get { return _validationResult; }
		}

		public DelegateCommand<object> BackupCommand { get; private set; }

		public DelegateCommand<object> ChooseFolderCommand { get; private set; }

		// the folder the backups are copied to; null while the server keeps them
		public string BackupPath { get; private set; }

		public IList<Selectable<BackupFormsetItemViewModel>> Items
		{
			get { return _items; }
			private set
			{
				_items = value;
				OnPropertyChanged("Items");
			}
		}

		// checks or unchecks every return the search shows that is not locked
		public bool AllSelected
		{
			get { return _allSelected; }
			set
			{
				_allSelected = value;
				OnPropertyChanged("AllSelected");
				// Every matching return is changed, including rows on pages other than the current
				// one.
				Filtered.Where(r => r.Item.CanBackup).ForEach(r => r.IsSelected = value);
			}
		}

		private IEnumerable<Selectable<BackupFormsetItemViewModel>> Filtered
		{
			// This is a live query. Matches is re-evaluated against the current search each time
			// the result is enumerated.
			get { return _returns.Where(r => Matches(r.Item.Name)); }
		}

		protected override void RefreshItems()
		{
			var filtered = Filtered.ToList();
			FilteredCount = filtered.Count;
			// Page counts from zero. With Page 2 and PageSize 50, rows 100 to 149 of the filtered
			// list are shown, and FilteredCount holds the full total for the pager.
			Items = filtered.Skip(Page * PageSize).Take(PageSize).ToList();
		}

		public async Task Backup()
		{
			// Selection is read from all returns, not only the filtered ones, so a selected return
			// hidden by the current search is still backed up. An empty selection returns before
			// any context or dialog is created.
			var selected = _returns.Where(r => r.IsSelected && r.Item.CanBackup).Select(r => r.Item).ToList();
			if (selected.Count == 0)
			{
				return;
			}

			var context = BackupPath == null
				? (IBackupContext)new RavenBackupContext(_backupService, _documentStore)
				: new FileSystemBackupContext(_backupService, BackupPath, null);
			var cancellation = new CancellationTokenSource();
			var manifests = new List<IObservable<BackupManifest>>();
			foreach (var item in selected)
			{
				// The backups are started one after another, and all of them share the same
				// cancellation source.
				manifests.Add(await context.BackupAsync(item.ToBackupManifest(), cancellation));
			}

			// There is a single "Returns" section whose total is the number of selected returns.
			// The manifest streams are merged so that the adapter sees one sequence.
			var adapter = new BackupProgressAdapter(new[] { new SectionProgress("Returns") { TotalItems = selected.Count } }, manifests.Merge());
			// Cancelling from the dialog trips the shared token and asks the service to cancel
			// every manifest the adapter has seen.
			adapter.ViewModel.Token.Register(() =>
			{
				cancellation.Cancel();
				_backupService.CancelBackupsAsync(adapter.Manifests.ToList());
			});
			_requestProgressDialog.OnNext(adapter.ViewModel);
		}

		private void ChooseFolder()
		{
			// The picker starts from the last saved folder. A null result means nothing was
			// chosen; state is left unchanged and no result is published.
			var path = _container.Resolve<BackupSyncPathSelector>()(_preferences.Metadata[BackupPreferences.BackupSyncFolder].AsString);
			if (path == null)
			{
				return;
			}

			// The missing-folder check runs first, so write permission is tested only on a folder
			// that exists.
			var result = !Directory.Exists(path) ? BackupPathValidationResult.FolderMissing
				: !new DirectoryInfo(path).HasWritePermissions() ? BackupPathValidationResult.MissingWritePermissions
				: BackupPathValidationResult.Valid;
			if (result == BackupPathValidationResult.Valid)
			{
				BackupPath = path;
				OnPropertyChanged("BackupPath");
				// The folder is saved as a preference only when it is valid.
				_preferences.Metadata[BackupPreferences.BackupSyncFolder] = path;
			}

			// Every non-null choice publishes its result, including the failures.
			_validationResult.OnNext(result);
		}

		internal static int GetPageSize(PreferenceRepository preferences, MetadataKey key)
		{
			var pageSize = preferences.Metadata[key];
			// A stored value such as "25" gives 25. An empty entry falls back to 50.
			return pageSize.IsEmpty ? DefaultPageSize : Convert.ToInt32(pageSize.AsObject);
		}
	}
}
