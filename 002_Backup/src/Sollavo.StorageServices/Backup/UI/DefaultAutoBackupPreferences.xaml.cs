using System.Windows;
using System.Windows.Controls;
using Sollavo.Core.Preferences;
using Sollavo.Core.Values;

namespace Sollavo.StorageServices.Backup.UI
{
    public partial class DefaultAutoBackupPreferences : UserControl
    {
        public DefaultAutoBackupPreferences()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the checkbox state as a boolean Variant. An unchecked or indeterminate box stores
        /// false. DataContext must be a PreferenceItem, or the cast throws.
        /// </summary>
        private void AutoBackupCheckBoxClick(object sender, RoutedEventArgs e)
        {
            ((PreferenceItem)DataContext).Value = Variant.Create(AutoBackupCheckBox.IsChecked == true);
        }
    }
}
