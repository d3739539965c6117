/*
 * Code-behind for the restore dialog over RestoreReturnsViewModel. It shares the progress and
 * path-validation reactions of the backup dialog and also answers two questions the view model
 * raises. ConfirmRestoreAll asks before restoring all returns and answers through the
 * CancelEventArgs. HandleReturnAlreadyExists asks how to treat an item that already exists and
 * writes the answer back into the event args as a ServiceAction. SetFindTextBoxFocusCommand
 * focuses the search box.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Structure.Forms.Common;
using Sollavo.StorageServices.Backup.ViewModels;
using Sollavo.UI.Wpf.UI;
using Sollavo.UI.Wpf.UI.Progress;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Sollavo.StorageServices.Backup.UI
{
    public partial class RestoreReturnsDialog : StandardDialog
    {
        public DelegateCommand<object> SetFindTextBoxFocusCommand { get; private set; }

        public RestoreReturnsDialog(RestoreReturnsViewModel model) : base(model)
        {
            InitializeComponent();
            SetFindTextBoxFocusCommand = new DelegateCommand<object>(_ =>
                {
                    SearchTextBox.Focus();
                });

            model.RequestProgressDialog.Subscribe(ShowProgressDialog);
            model.RestoreReturnsAlreadyExists.Subscribe(HandleReturnAlreadyExists);
            model.ValidationResult.Subscribe(ValidationResult);

            // A plain event rather than an observable; the handler's decision goes back to the
            // view model through e.Cancel.
            model.ConfirmRestoreAll += ConfirmRestoreAll;
        }

        /// <summary>
        /// Uses the backup view model's result enum; only the two failure cases show a message.
        /// </summary>
        private void ValidationResult(BackupReturnsViewModel.BackupPathValidationResult result)
        {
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

        private void ShowProgressDialog(RestoreProgressViewModel vm)
        {
            ProgressDialog<BackupEventArgs> dialog = new ProgressDialog<BackupEventArgs>(vm)
                {
                    Owner = this
                };

            dialog.ShowDialog();
        }

        private void ConfirmRestoreAll(object sender, CancelEventArgs e)
        {
            string result =
                SimpleMessage.ShowDialog(Application.Current.MainWindow, "Restore All Returns",
                    "Restoring the latest backed up version of all your returns may take some time. Are you sure you want to restore all returns?",
                    SollavoDialogIcons.Information, "_Restore All Returns", "_Cancel");
            // Only the Cancel button cancels; any other returned text lets the restore go ahead.
            e.Cancel = result == "_Cancel";
        }

        private void HandleReturnAlreadyExists(RestoreEventArgs<IFormsetDescriptor> e)
        {
            string name;
            // Maps the item type to the noun used in the prompt, and any type not listed reads as
            // "return".
            switch(e.ItemType)
            {
                case "Company":
                    name = "company";
                    break;
                case "Payer":
                    name = "payer";
                    break;
                case "Preparer":
                    name = "preparer";
                    break;
                case "FormRate":
                    name = "form rate";
                    break;
                case "HourlyRate":
                    name = "hourly rate";
                    break;
                default:
                    name = "return";
                    break;
            }

            // The button labels double as the option values compared after the dialog closes.
            ButtonBase[] buttons = ButtonBuilder.Build(new[] { "_Replace", "Replace _All", "_Skip", "_Cancel" }, "_Replace", "_Cancel").ToArray();

            // For example, ItemType "Payer" and ItemName "Main" give: A payer named 'Main' already
            // exists. Do you want to replace this payer?
            string message = "A {0} named '{1}' already exists. \n\nDo you want to replace this {0}?"
                .FormatWith(name, e.ItemName);

            SimpleMessageViewModel vm = new SimpleMessageViewModel("Confirm Replace", message,
                                                          SollavoDialogIcons.Warning, buttons);

            SimpleMessage restoreReturn = new SimpleMessage(vm, this);
            LeftJustifyMessage(restoreReturn);

            restoreReturn.ShowDialog();
            // The choice is returned by setting e.Action: Replace gives Replace_Skip, Replace All
            // gives ModifyAll_ReplaceAll and Skip gives Ignore_SkipAll. Cancel or no selection
            // falls to StopProcessing_CancelAll.
            switch((string)vm.SelectedOption)
            {
                case "_Replace":
                    e.Action = ServiceAction.Replace_Skip;
                    break;
                case "Replace _All":
                    e.Action = ServiceAction.ModifyAll_ReplaceAll;
                    break;
                case "_Skip":
                    e.Action = ServiceAction.Ignore_SkipAll;
                    break;
                default:
                    e.Action = ServiceAction.StopProcessing_CancelAll;
                    break;
            }
        }

        private void LeftJustifyMessage(SimpleMessage dialog)
        {
            // Only TextBlock content is realigned; any other content is left as it is.
            TextBlock tb = dialog.Content as TextBlock;
            
            if (tb != null)
            {
                tb.HorizontalAlignment = HorizontalAlignment.Left;
            }
        }
    }
}
