/*
 * Code-behind for a WPF user control with no logic beyond construction.
 */
using System.Windows.Controls;

namespace Sollavo.StorageServices.Network.UI
{
	public partial class NetworkModePreferences : UserControl
	{
		public NetworkModePreferences()
		{
			// Loads the paired XAML markup; without this call the control stays empty.
			this.InitializeComponent();
		}
	}
}
