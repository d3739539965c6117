using System.Windows.Controls;
using Sollavo.Core.Preferences;
using Sollavo.StorageServices.Network.ViewModels;

namespace Sollavo.StorageServices.Network.UI
{
    using System.Windows.Forms;
    using System.Windows;

    /// <summary>
    /// Interaction logic for DocumentStorePreferences.xaml
    /// </summary>
    public partial class DocumentStorePreferences : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The control's own DataContext stays the PreferenceItem read in OnApplyTemplate. Only the
        /// combo box and button bind to the view model.
        /// </summary>
        public DocumentStorePreferences(NetworkPreferencesViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();

            pathComboBox.DataContext = viewModel;
            BrowseButton.DataContext = viewModel;
        }

        public NetworkPreferencesViewModel ViewModel { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Forcefully update the combo box binding as it doesn't want to cooperate and do it on its own.
            if(ViewModel != null)
            {
                // This is null when the DataContext is not a PreferenceItem.
                ViewModel.Preference = DataContext as PreferenceItem;

                // The selected path has to get updated after the Preference is updated or it doesn't work right.
                pathComboBox.SelectedItem = ViewModel.SelectedPath;
            }

        }

        /// <summary>
        /// Opens a folder browser for the user.
        /// </summary>
        /// <param name="sender">
        /// The button being clicked.
        /// </param>
        /// <param name="e">
        /// Arguments indicating the event of the button click.
        /// </param>
        private void BrowseButtonClick(object sender, RoutedEventArgs e)
        {
            // Marking the click handled stops it routing to parent elements.
            e.Handled = true;

            using (var fd = new FolderBrowserDialog())
            {
                // Cancelling the dialog leaves the path history unchanged.
                if (fd.ShowDialog() != DialogResult.OK) return;

                ViewModel.UpdateNetworkPathHistory(fd.SelectedPath);
            }
        }
    }
}
