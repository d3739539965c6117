/*
 * Code-behind for a dialog over BackupReturnsViewModel that reacts to the view model's
 * observables. A progress request opens a modal progress dialog owned by this window, and a failed
 * path validation shows a warning message. SetFindTextBoxFocusCommand moves keyboard focus to the
 * search box.
 */
using System;
using System.Reactive;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using Sollavo.StorageServices.Backup.ViewModels;
using Sollavo.UI.Wpf.UI;
using Sollavo.UI.Wpf.UI.Progress;
using System.Windows.Controls;

namespace Sollavo.StorageServices.Backup.UI
{
    public partial class BackupReturnsDialog : StandardDialog
    {
        public DelegateCommand<object> SetFindTextBoxFocusCommand { get; private set; }

        public BackupReturnsDialog(BackupReturnsViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
            SetFindTextBoxFocusCommand = new DelegateCommand<object>(_ =>
            {
                SearchTextBox.Focus();
            });

            // Each value these observables push is handled by the methods below for as long as the
            // subscriptions last.
            viewModel.RequestProgressDialog.Subscribe(ShowProgressDialog);
            viewModel.ValidationResult.Subscribe(ValidationResult);
        }

        private void ValidationResult(BackupReturnsViewModel.BackupPathValidationResult result)
        {
            // Only FolderMissing and MissingWritePermissions show a message; any other result is
            // ignored.
            switch(result)
            {
                case BackupReturnsViewModel.BackupPathValidationResult.FolderMissing:
                    SimpleMessage.ShowDialog(null, "Invalid path", "Selected path does not exist. Please choose another path.",
                                             SollavoDialogIcons.Exclamation);
                    break;

                case BackupReturnsViewModel.BackupPathValidationResult.MissingWritePermissions:
                    SimpleMessage.ShowDialog(null, "Invalid path", "You do not have access to this path. Please choose another path.",
                                             SollavoDialogIcons.Exclamation);
                    break;
            }
        }

        private void ShowProgressDialog(BackupProgressViewModel vm)
        {
            ProgressDialog<BackupEventArgs> dialog = new ProgressDialog<BackupEventArgs>(vm)
                {
                    Owner = this
                };

            // ShowDialog blocks until the progress dialog closes.
            dialog.ShowDialog();
        }
    }
}
