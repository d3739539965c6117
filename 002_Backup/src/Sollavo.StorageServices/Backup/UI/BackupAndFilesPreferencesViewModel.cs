/*
 * Edits a preference whose value is a two-entry list, with the backup location at index 0 and the
 * files location at index 1. Assigning Preference loads that list and tracks the item's ValueReset
 * event. Each location setter normalises the new path, stores it locally and checks the two
 * locations against each other. It writes the whole list back to the preference only when both
 * checks pass. A failed check keeps the new path on screen with ErrorMessage set and leaves the
 * preference unchanged. The browse commands pick either folder through a folder dialog once the
 * change warnings are accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using Sollavo.Core;
using Sollavo.Core.Diagnostics;
using Sollavo.Core.Model;
using Sollavo.Core.Preferences;
using Sollavo.Core.Values;
using Sollavo.ServerHost.Client.Configuration;

namespace Sollavo.StorageServices.Backup.UI
{
    public class BackupAndFilesPreferencesViewModel : ViewModelBase
    {
        /// <summary>
        /// Shown instead of the exception's own text when validation throws
        /// IllegalSubFolderException.
        /// </summary>
        private const string illegalSubfolderMessage = "File Server and Backup/Restore Server locations cannot be set to the same folder or a sub-folder of one another.";

        private PreferenceItem _preference;
        /// <summary>
        /// Local copy of the preference's values. It stays null until a non-null Preference is
        /// assigned, so the location getters need that assignment first and at least two values.
        /// </summary>
        private List<string> _backupAndFilesLocations;

        public PreferenceItem Preference
        {
            get { return _preference; }
            set
            {
                // Detach from the outgoing item before replacing it, so a reset on the old item no
                // longer reloads this view model.
                if(_preference != null)
                {
                    _preference.ValueReset -= PreferenceValueResetHandler;
                }

                _preference = value;
                InitializeValues();

                if(_preference != null)
                {
                    _preference.ValueReset += PreferenceValueResetHandler;
                }
            }
        }
        public string FilesLocation
        {
            get { return _backupAndFilesLocations[1]; }
            set 
            { 
                // The normalised path is stored before validation so the entered value stays
                // visible even when it is rejected, and so the checks below read it through the
                // getters.
                string path = DirectoryHelper.GetFilesPath(value);
                _backupAndFilesLocations[1] = path;

                try
                {
                    // Both directions are checked, files against backup and backup against files.
                    // The first failure skips UpdatePreferenceItem, so nothing is saved.
                    DirectoryHelper.ValidateFilesPath(path, BackupLocation);
                    DirectoryHelper.ValidateBackupPath(BackupLocation, path);
                    UpdatePreferenceItem();
                    ErrorMessage = string.Empty;
                }
                catch(IllegalSubFolderException)
                {
                    ErrorMessage = illegalSubfolderMessage;
                }
                catch(Exception ex)
                {
                    ErrorMessage = ex.Message;
                }

                OnPropertyChanged("ErrorMessage");
                // Both locations are announced because the pair is validated together.
                OnPropertyChanged("FilesLocation");
                OnPropertyChanged("BackupLocation");
            }
        }

        public string BackupLocation
        {
            get { return _backupAndFilesLocations[0]; }
            set
            {
                string path = DirectoryHelper.GetBackupPath(value);
                _backupAndFilesLocations[0] = path;

                try
                {
                    DirectoryHelper.ValidateBackupPath(path, FilesLocation);
                    DirectoryHelper.ValidateFilesPath(FilesLocation, path);
                    UpdatePreferenceItem();
                    ErrorMessage = string.Empty;
                }
                catch(IllegalSubFolderException)
                {
                    ErrorMessage = illegalSubfolderMessage;
                }
                catch(Exception ex)
                {
                    ErrorMessage = ex.Message;
                }

                OnPropertyChanged("ErrorMessage");
                OnPropertyChanged("BackupLocation");
                OnPropertyChanged("FilesLocation");
            }
        }

        public bool IsServer
        {
            get
            {
                // True when the client is not using a remote server.
                return !ClientNetworkConfiguration.UsingRemoteServer;
            }
        }
        public string ErrorMessage { get; private set; }

        #region Commands
        public DelegateCommand<string> BrowseBackupLocationCommand { get; private set; }
        public DelegateCommand<string> BrowseFilesLocationCommand { get; private set; }
        #endregion

        public BackupAndFilesPreferencesViewModel()
        {
            BrowseBackupLocationCommand = new DelegateCommand<string>(BrowseBackupLocation);
            BrowseFilesLocationCommand = new DelegateCommand<string>(BrowseFilesLocation);
        }

        /// <summary>
        /// A reset of the preference's value reloads both locations and clears the error, which
        /// discards a rejected path that was never saved.
        /// </summary>
        protected virtual void PreferenceValueResetHandler(object sender, EventArgs args)
        {
            InitializeValues();
        }
        private void InitializeValues()
        {
            // With no preference, any earlier list is kept as it was.
            if (_preference == null)
                return;

            _backupAndFilesLocations = new List<string>();
            // Each value in the preference's list becomes a string in the same order; for example,
            // a list of two paths gives entry 0 for backup and entry 1 for files.
            _backupAndFilesLocations.AddRange(_preference.Value.AsValueList.Select(l => l.AsString));
            ErrorMessage = string.Empty;

            OnPropertyChanged("BackupLocation");
            OnPropertyChanged("FilesLocation");
            OnPropertyChanged("ErrorMessage");
        }
        private void UpdatePreferenceItem()
        {
            if (Preference == null)
                return;

            // Writes the whole list as a list Variant in index order, not just the entry that
            // changed.
            Preference.Value = Variant.Create(_backupAndFilesLocations.Select(Variant.Create));
        }

        private void BrowseBackupLocation(string str)
        {
            // Leaves without opening the dialog when the change warnings are not accepted.
            if (!DirectoryHelper.DisplayChangeLocationWarnings())
                return;

            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog starts at the current location when there is one.
            if (!string.IsNullOrEmpty(BackupLocation))
                fbd.SelectedPath = BackupLocation;

            // Assigning through the property setter applies normalisation, validation and saving,
            // exactly as typing the path would.
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                BackupLocation = fbd.SelectedPath;
        }
        private void BrowseFilesLocation(string str)
        {
            // Same flow as BrowseBackupLocation, for the files location.
            if (!DirectoryHelper.DisplayChangeLocationWarnings())
            return;

            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            if (!string.IsNullOrEmpty(FilesLocation))
                fbd.SelectedPath = FilesLocation;

            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                FilesLocation = fbd.SelectedPath;
        }
    }
}
