/*
 * Drives the backup and restore returns dialog view models against a HostedServer, its Raven
 * database and a ServerBackupService. A return is a FormsetDescriptor document plus a data file
 * named by the descriptor's GUID under the host's data folder. Helpers add, rename and delete both
 * parts, and read back the stored return names and manifests. Tests run a command or await a
 * method, capture the progress view model from RequestProgressDialog and poll for overall success
 * before checking manifests, restored returns and files. A locking service is set process-wide for
 * each test and cleared in Dispose, which is why the class sits in the ProcessWideServices
 * collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Raven.Client;
using Raven.Client.Document;
using Sollavo.Core.Document;
using Sollavo.Core.Preferences;
using Sollavo.Core.Values;
using Sollavo.Runtime.Backup;
using Sollavo.ServerHost.Client.BackupRestore;
using Sollavo.StorageServices.Backup;
using Sollavo.StorageServices.Backup.ViewModels;
using Sollavo.StorageServices.Document;
using Sollavo.StorageServices.Raven;
using Sollavo.UI.Wpf.UI.Progress;
using Unity;
using Xunit;
using PathResult = Sollavo.StorageServices.Backup.ViewModels.BackupReturnsViewModel.BackupPathValidationResult;

namespace Sollavo.Tests
{
    // The view models of the back up / restore returns dialogs over the server host stand-in and its Raven database.
    // Each test that makes a progress view model first drops the runner's synchronization context, so that the
    // view model handles each report as it is made; Dispose puts the runner's context back.
    [Collection(ProcessWideServices.Name)]
    public class ReturnsDialogsTests : IDisposable
    {
        /// <summary>
        /// Created for each test and disposed in Dispose.
        /// </summary>
        private readonly HostedServer _server = new HostedServer();
        private readonly IDocumentStore _store;
        private readonly RavenDatabase _database;
        private readonly ServerBackupService _backupService;
        private readonly PreferenceRepository _preferences = new PreferenceRepository();
        private readonly UnityContainer _container = new UnityContainer();
        /// <summary>
        /// Captured during construction, before any test clears the context, so Dispose can put it
        /// back.
        /// </summary>
        private readonly SynchronizationContext _runnerContext = SynchronizationContext.Current;
        /// <summary>
        /// Handed back by the registered folder selector, so tests set it before
        /// ChooseFolderCommand to play the user's choice; it stays null until then.
        /// </summary>
        private string _chosenFolder;

        public ReturnsDialogsTests()
        {
            // One store on the hosted server's Raven URL backs the database, the locking service
            // and every helper below.
            _store = new DocumentStore { Url = _server.Host.RavenUrl }.Initialize();
            _database = new RavenDatabase(_store);
            _backupService = new ServerBackupService(_database, _server.Servers());
            // The process-wide locking service is what lets a stored Lock mark a return as locked;
            // Dispose sets it back to null.
            LockingService.Current = new RavenLockingService(_store, new HeartbeatService(), "ATX");
            // what BackupModule registers: the user's folder choice
            _container.RegisterInstance<BackupSyncPathSelector>(rememberedPath => _chosenFolder);
        }

        public void Dispose()
        {
            // The locking service is cleared before the server whose database it uses is disposed.
            LockingService.Current = null;
            _server.Dispose();
            SynchronizationContext.SetSynchronizationContext(_runnerContext);
        }

        [Fact]
        public void BacksUpTheSelectedReturnsOnTheServer()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            AddReturn("Adams");
            AddReturn("Baker");
            AddReturn("Clark");
            var viewModel = BackupReturns();
            BackupProgressViewModel progress = null;
            viewModel.RequestProgressDialog.Subscribe(p => progress = p);

            // Items are listed by name, so indexes 0 and 2 are Adams and Clark.
            viewModel.Items[0].IsSelected = true;
            viewModel.Items[2].IsSelected = true;
            // The command starts the backup without the test awaiting it; Succeeds polls for the
            // outcome.
            viewModel.BackupCommand.Execute(null);

            Succeeds(() => progress);
            // The single section counts the two selected returns, not all three.
            Assert.Equal("Returns: 2 of 2", progress.Sections.Single().Description);
            Assert.Equal(new[] { "Adams", "Clark" }, Manifests<BackupManifest>().Where(m => m.Status == BackupStatus.Completed).Select(m => m.Description).OrderBy(n => n));
            // A new view model reads BackupSavedLast from the database, and it is set only for the
            // two returns backed up.
            Assert.Equal(new[] { "Adams", "Clark" }, BackupReturns().Items.Where(r => r.Item.BackupSavedLast != null).Select(r => r.Item.Name));
        }

        [Fact]
        public void ShowsAPageOfTheReturnsTheSearchFinds()
        {
            // Page size 2 over five returns gives three pages sorted by name: [Adams, Adler],
            // [Baker, Bakersfield], [Clark].
            _preferences.Metadata[BackupPreferences.BackupPageSize] = Variant.Create(2);
            foreach (var name in new[] { "Clark", "Baker", "Adams", "Bakersfield", "Adler" })
            {
                AddReturn(name);
            }
            var viewModel = BackupReturns();

            // FilteredCount counts every match, not only the current page.
            Assert.Equal(5, viewModel.FilteredCount);
            Assert.Equal(new[] { "Adams", "Adler" }, Names(viewModel));
            viewModel.NextPageCommand.Execute(null);
            Assert.Equal(new[] { "Baker", "Bakersfield" }, Names(viewModel));
            // Page 9 lies past the end; the view model shows the last page, which holds only
            // Clark.
            viewModel.Page = 9;
            Assert.Equal(new[] { "Clark" }, Names(viewModel));

            // New search text goes back to the first page; "BAKER" matches Baker and Bakersfield
            // regardless of case.
            viewModel.SearchText = "BAKER";
            Assert.Equal(0, viewModel.Page);
            Assert.Equal(2, viewModel.FilteredCount);
            // Select all marks the shown items; once the search is cleared, the returns shown on
            // the first page are unselected.
            viewModel.AllSelected = true;
            Assert.All(viewModel.Items, r => Assert.True(r.IsSelected));
            viewModel.SearchText = "";
            Assert.Equal(new[] { "Adams", "Adler" }, Names(viewModel));
            Assert.All(viewModel.Items, r => Assert.False(r.IsSelected));
        }

        [Fact]
        public async Task ALockedReturnIsNeitherSelectedNorBackedUp()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            AddReturn("Adams");
            var baker = AddReturn("Baker");
            // An exclusive lock on Baker held by another user and machine, stored under Baker's
            // GUID.
            Store(new Lock(GuidOf(baker), "Zed", "PC2", DocumentType.Exclusive, "ATX", "editing"));
            var viewModel = BackupReturns();
            BackupProgressViewModel progress = null;
            viewModel.RequestProgressDialog.Subscribe(p => progress = p);

            // Select all passes over the locked return, and its details name the lock holder.
            viewModel.AllSelected = true;
            Assert.False(viewModel.Items[1].IsSelected);
            Assert.Equal("Locked by Zed", viewModel.Items[1].Item.Details);
            // Even when selected by hand, the locked return is not backed up: only Adams gets a
            // manifest.
            viewModel.Items[1].IsSelected = true;
            await viewModel.Backup();

            Succeeds(() => progress);
            Assert.Equal(new[] { "Adams" }, Manifests<BackupManifest>().Select(m => m.Description));
        }

        [Fact]
        public void AChosenFolderThatIsMissingOrNotWritableIsRefused()
        {
            var viewModel = BackupReturns();
            var results = new List<PathResult>();
            viewModel.ValidationResult.Subscribe(results.Add);

            // First a folder under the server folder that does not exist, then the server folder
            // itself; both are refused, in that order, and BackupPath stays null.
            _chosenFolder = Path.Combine(_server.Folder, "Missing");
            viewModel.ChooseFolderCommand.Execute(null);
            // Mono has no Windows ACLs: HasWritePermissions answers false for every folder
            _chosenFolder = _server.Folder;
            viewModel.ChooseFolderCommand.Execute(null);

            Assert.Equal(new List<PathResult> { PathResult.FolderMissing, PathResult.MissingWritePermissions }, results);
            Assert.Null(viewModel.BackupPath);
        }

        [Fact]
        public async Task RestoresTheSelectedBackup()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            var adams = AddReturn("Adams");
            var baker = AddReturn("Baker");
            // Both returns are backed up and then removed, descriptor and file, so the restore has
            // to bring both parts back.
            await BackUpAll();
            Delete(adams, baker);
            var viewModel = RestoreReturns();
            RestoreProgressViewModel progress = null;
            viewModel.RequestProgressDialog.Subscribe(p => progress = p);

            // "bak" leaves only Baker shown, which Single depends on.
            viewModel.SearchText = "bak";
            viewModel.Items.Single().IsSelected = true;
            viewModel.RestoreCommand.Execute(null);

            Succeeds(() => progress);
            Assert.Equal(new[] { "Baker" }, Returns());
            // The data file held the return's name as written by AddReturn, so its content proves
            // the file came back.
            Assert.Equal("Baker", File.ReadAllText(DataFile(baker)));
        }

        [Fact]
        public async Task RestoresTheLatestBackupOfEveryReturnOnceConfirmed()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            var adams = AddReturn("Adams");
            var baker = AddReturn("Baker");
            await BackUpAll();
            // Adams is backed up under both names, so four backups exist in all, as FilteredCount
            // shows below.
            Rename(adams, "Adams Jr");
            await BackUpAll();
            Delete(adams, baker);
            var viewModel = RestoreReturns();
            RestoreProgressViewModel progress = null;
            viewModel.RequestProgressDialog.Subscribe(p => progress = p);
            var confirmed = false;
            // The handler cancels restore-all until confirmed is set, so the first call ends with
            // no progress dialog and no restore manifest.
            viewModel.ConfirmRestoreAll += (sender, e) => e.Cancel = !confirmed;

            await viewModel.RestoreAll();
            Assert.Null(progress);
            Assert.Empty(Manifests<RestoreManifest>());

            confirmed = true;
            await viewModel.RestoreAll();
            Succeeds(() => progress);
            Assert.Equal(4, viewModel.FilteredCount);
            // Only the latest backup of each return is restored, two of two, with Adams coming
            // back as "Adams Jr".
            Assert.Equal("Returns: 2 of 2", progress.Sections.Single().Description);
            Assert.Equal(new[] { "Adams Jr", "Baker" }, Returns());
        }

        [Fact]
        public async Task AReturnThatExistsIsSkippedOrReplacedAsAnswered()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            var adams = AddReturn("Adams");
            var baker = AddReturn("Baker");
            await BackUpAll();
            // Both returns still exist under new names, so restoring their backups meets existing
            // returns.
            Rename(adams, "Adams edited");
            Rename(baker, "Baker edited");
            var viewModel = RestoreReturns();
            RestoreProgressViewModel progress = null;
            viewModel.RequestProgressDialog.Subscribe(p => progress = p);
            var asked = new List<string>();
            // The handler sees each existing return once, in name order, and answers per return:
            // Ignore_SkipAll keeps the edited Adams, Replace_Skip puts back the backed-up Baker.
            viewModel.RestoreReturnsAlreadyExists.Subscribe(e =>
            {
                asked.Add(e.ItemName);
                e.Action = e.ItemName == "Adams edited" ? ServiceAction.Ignore_SkipAll : ServiceAction.Replace_Skip;
            });

            viewModel.AllSelected = true;
            await viewModel.Restore();

            Succeeds(() => progress);
            Assert.Equal(new[] { "Adams edited", "Baker edited" }, asked);
            // Only the replaced return counts as restored, 1 of 1.
            Assert.Equal("Returns: 1 of 1", progress.Sections.Single().Description);
            Assert.Equal(new[] { "Adams edited", "Baker" }, Returns());
        }

        [Fact]
        public async Task RestoresFromTheBackupsInAChosenFolder()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            var adams = AddReturn("Adams");
            await BackUpAll();
            Delete(adams);
            // The backup files are moved out of the server's Backups folder, so the restore can
            // only find them through the chosen folder.
            var folder = Directory.CreateDirectory(Path.Combine(_server.Folder, "Copied")).FullName;
            foreach (var file in Directory.GetFiles(Path.Combine(_server.Folder, "Backups")))
            {
                File.Move(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            var viewModel = RestoreReturns();
            RestoreProgressViewModel progress = null;
            viewModel.RequestProgressDialog.Subscribe(p => progress = p);
            var results = new List<PathResult>();
            viewModel.ValidationResult.Subscribe(results.Add);

            _chosenFolder = folder;
            viewModel.ChooseFolderCommand.Execute(null);
            viewModel.AllSelected = true;
            await viewModel.Restore();

            // The chosen folder is validated once and found Valid.
            Assert.Equal(new List<PathResult> { PathResult.Valid }, results);
            Succeeds(() => progress);
            Assert.Equal(new[] { "Adams" }, Returns());
        }

        private BackupReturnsViewModel BackupReturns()
        {
            // Each call builds a new view model over the shared container, preferences, database,
            // store and backup service, so it reads the current data.
            return new BackupReturnsViewModel(_container, _preferences, _database, _store, _backupService);
        }

        private RestoreReturnsViewModel RestoreReturns()
        {
            return new RestoreReturnsViewModel(_container, _preferences, _database, _store, _backupService);
        }

        /// <summary>
        /// Backs up every return through a new view model and waits for success; tests use it to
        /// prepare backups.
        /// </summary>
        private async Task BackUpAll()
        {
            var viewModel = BackupReturns();
            BackupProgressViewModel progress = null;
            viewModel.RequestProgressDialog.Subscribe(p => progress = p);
            viewModel.AllSelected = true;
            await viewModel.Backup();
            Succeeds(() => progress);
        }

        private static void Succeeds(Func<ProgressViewModel<BackupEventArgs>> progress)
        {
            // Polls for up to ten seconds until the progress view model exists and reports
            // Success, so a failed or late operation fails the assertion.
            Assert.True(SpinWait.SpinUntil(() => progress() != null && progress().OverallStatus == OperationStatus.Success, 10000));
        }

        private static IEnumerable<string> Names(BackupReturnsViewModel viewModel)
        {
            return viewModel.Items.Select(r => r.Item.Name);
        }

        // a return: its descriptor in the database and its data item on the data server
        private string AddReturn(string name)
        {
            // The id is the descriptor prefix plus a new GUID; GuidOf and DataFile both depend on
            // that prefix.
            var id = "FormsetDescriptors/" + Guid.NewGuid();
            Store(new FormsetDescriptor { Id = id, Name = name, SavedLast = DateTimeOffset.UtcNow });
            // Creates the FormsetData folder in case it is not there yet.
            Directory.CreateDirectory(Path.GetDirectoryName(DataFile(id)));
            File.WriteAllText(DataFile(id), name);
            return id;
        }

        private string DataFile(string id)
        {
            // For a descriptor with GUID g the file is DataFolder/FormsetData/{g}.
            return Path.Combine(_server.Host.DataFolder, "FormsetData", "{" + GuidOf(id) + "}");
        }

        private static string GuidOf(string id)
        {
            // Takes the part after the prefix, so it expects an id in the form AddReturn makes.
            return id.Substring("FormsetDescriptors/".Length);
        }

        private void Rename(string id, string name)
        {
            using (var session = _store.OpenSession())
            {
                session.Load<FormsetDescriptor>(id).Name = name;
                session.SaveChanges();
            }
        }

        private void Delete(params string[] ids)
        {
            using (var session = _store.OpenSession())
            {
                foreach (var id in ids)
                {
                    // Removes each descriptor and its data file together; the session saves all
                    // deletions once after the loop.
                    session.Delete(session.Load<FormsetDescriptor>(id));
                    File.Delete(DataFile(id));
                }
                session.SaveChanges();
            }
        }

        private void Store(object document)
        {
            using (var session = _store.OpenSession())
            {
                session.Store(document);
                session.SaveChanges();
            }
        }

        private IEnumerable<string> Returns()
        {
            using (var session = _store.OpenSession())
            {
                // ToList runs the query inside the session, and the names are sorted so
                // comparisons do not depend on storage order.
                return session.Query<FormsetDescriptor>().ToList().Select(f => f.Name).OrderBy(n => n).ToList();
            }
        }

        private List<T> Manifests<T>()
        {
            using (var session = _store.OpenSession())
            {
                // Lists every stored document of type T, so with BackupManifest or RestoreManifest
                // it returns all manifests saved so far.
                return session.Query<T>().ToList();
            }
        }
    }
}
