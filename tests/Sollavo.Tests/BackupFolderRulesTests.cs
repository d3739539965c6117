/*
 * Walks BackupAndFilesPreferencesViewModel through backup and files locations under a fresh temp
 * root, checking its error message and what it writes back to the preference. A backup folder
 * inside the files folder, a files folder inside the backup folder, or the two being the same all
 * give the same error; while the pair is invalid the stored value stays as it was, and once it is
 * valid both locations are written.
 */
using System;
using System.IO;
using System.Linq;
using Sollavo.Core.Preferences;
using Sollavo.Core.Values;
using Sollavo.StorageServices;
using Sollavo.StorageServices.Backup.UI;
using Xunit;

namespace Sollavo.Tests
{
    public class BackupFolderRulesTests
    {
        private const string IllegalSubfolder = "File Server and Backup/Restore Server locations cannot be set to the same folder or a sub-folder of one another.";

        /// <summary>
        /// Never created, so the checks run on paths that do not exist on disk.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        [Fact]
        public void BackupAndFilesFoldersMustNotBeTheSameOrInsideOneAnother()
        {
            var files = Path.Combine(_root, "Files");
            var item = new PreferenceItem(new PreferenceRepository(), UserPreferences.BackupAndFilesSettings, Variant.Empty);
            // The preference holds the backup folder first and the files folder second, as the
            // later asserts read it.
            item.Value = Variant.Create(new Variant[] { Path.Combine(_root, "Backups"), files });
            var viewModel = new BackupAndFilesPreferencesViewModel { Preference = item };
            Assert.True(viewModel.IsServer);

            viewModel.BackupLocation = Path.Combine(files, "Backups");
            Assert.Equal(IllegalSubfolder, viewModel.ErrorMessage);
            // The ".." resolves to root/Files/Backups/Data, inside the backup folder set just
            // before, so the error stays.
            viewModel.FilesLocation = Path.Combine(_root, "Files", "..", "Files", "Backups", "Data");
            Assert.Equal(IllegalSubfolder, viewModel.ErrorMessage);
            // Neither invalid location reached the preference: the stored backup folder is still
            // root/Backups.
            Assert.Equal(Path.Combine(_root, "Backups"), item.Value.AsValueList.First().AsString);

            // FilesBackups begins with the same characters as Files but is not inside it, so it
            // gives no error.
            viewModel.BackupLocation = Path.Combine(_root, "FilesBackups");
            viewModel.FilesLocation = files + Path.DirectorySeparatorChar;

            Assert.Empty(viewModel.ErrorMessage);
            // The trailing separator is stored as typed.
            Assert.Equal(new[] { Path.Combine(_root, "FilesBackups"), files + Path.DirectorySeparatorChar }, item.Value.AsValueList.Select(v => v.AsString));

            viewModel.FilesLocation = Path.Combine(_root, "FilesBackups");
            Assert.Equal(IllegalSubfolder, viewModel.ErrorMessage);

            // Clearing the preference leaves the last backup location on the view model.
            viewModel.Preference = null;
            Assert.Equal(Path.Combine(_root, "FilesBackups"), viewModel.BackupLocation);
        }
    }
}
