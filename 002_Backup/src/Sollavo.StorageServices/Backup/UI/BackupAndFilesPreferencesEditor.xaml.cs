using System.Windows.Controls;
using Sollavo.Core.Preferences;

namespace Sollavo.StorageServices.Backup.UI
{
    public partial class BackupAndFilesPreferencesEditor : UserControl
    {
        private readonly BackupAndFilesPreferencesViewModel _viewModel = new BackupAndFilesPreferencesViewModel();

        public BackupAndFilesPreferencesEditor()
        {
            InitializeComponent();
            LayoutRoot.DataContext = _viewModel;
            // The preference arrives as this control's DataContext while the layout binds to the
            // view model. DataContext values that are not a PreferenceItem are ignored.
            DataContextChanged += (sender, e) =>
            {
                var preference = e.NewValue as PreferenceItem;
                if (preference != null)
                {
                    _viewModel.Preference = preference;
                }
            };
        }
    }
}
