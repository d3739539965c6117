/*
 * Code-behind for a dialog that adds a server. The view model is both the DataContext and the
 * source of three events: a browse request opens a computer picker and writes the chosen name into
 * SelectedPath as "\\name"; a failure shows a message naming that path; a success confirms the
 * path and closes the dialog with a true result.
 */
using System;
using System.Windows;
using Sollavo.ServerHost.Client.Configuration.ComputerBrowser;
using Sollavo.UI.Wpf.UI;

namespace Sollavo.ServerHost.Client.Configuration
{
    /// <summary>
    /// Interaction logic for AddServerDialog.xaml
    /// </summary>
    public partial class AddServerDialog
    {
        private readonly AddServerViewModel _viewModel;

        public AddServerDialog(AddServerViewModel viewModel)
        {
            _viewModel = viewModel;
            // DataContext is set before InitializeComponent, so bindings created while the XAML
            // loads already resolve against the view model.
            DataContext = viewModel;

            ContentIcon = SollavoDialogIcons.Information;

            InitializeComponent();

            _viewModel.LaunchBrowseDialog += LaunchBrowseDialog;
            _viewModel.HandleServerFailure += ServerNotFound;
            _viewModel.HandleServerConnection += ServerConfiguredSuccessfully;
        }

        private void LaunchBrowseDialog(object sender, EventArgs e)
        {
            string targetComputer = ComputerBrowser.ComputerBrowser.GetComputerName(String.Empty);

            if (!String.IsNullOrEmpty(targetComputer))
            {
                // A picked name of SRV01 gives SelectedPath "\\SRV01". A null or empty result
                // leaves the current path as it was.
                _viewModel.SelectedPath = @"\\" + targetComputer;
            }
        }

        private void ServerNotFound(object sender, EventArgs e)
        {
            SimpleMessage.ShowDialog(this, "Server Not Found",
                "The ATX Tax Server named {0} could not be found. Please verify the name or add the name of another ATX Tax Server."
                    .FormatWith(_viewModel.SelectedPath),
                SollavoDialogIcons.Exclamation, "_OK");
        }

        private void ServerConfiguredSuccessfully(object sender, EventArgs e)
        {
            SimpleMessage.ShowDialog(this, "Add ATX Tax Server",
                "You have successfully added the following ATX Tax Server:\n\n{0}"
                    .FormatWith(_viewModel.SelectedPath), SollavoDialogIcons.Information, "_Finish");

            // A true DialogResult tells the caller of ShowDialog that the server was added. The
            // failure handler does not set it, so the dialog stays open for another name.
            DialogResult = true;
            Close();
        }
    }
}
