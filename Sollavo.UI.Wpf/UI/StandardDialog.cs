/*
 * Base WPF dialog window, centred on its owner and kept off the taskbar. The constructors chain,
 * so each sets the view model as DataContext and, when given, the owner. Setting ContentIcon also
 * replaces the window's Icon with the matching system icon.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Sollavo.UI.Wpf.UI
{
    public class StandardDialog : Window
    {
        private SollavoDialogIcons _contentIcon;

        public StandardDialog()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
        }

        public StandardDialog(StandardDialogViewModel viewModel)
            : this()
        {
            DataContext = viewModel;
        }

        public StandardDialog(StandardDialogViewModel viewModel, Window owner)
            : this(viewModel)
        {
            Owner = owner;
        }

        public SollavoDialogIcons ContentIcon
        {
            get { return _contentIcon; }
            set
            {
                _contentIcon = value;
                Icon = GetIconImage(value);
            }
        }

        internal static ImageSource GetIconImage(SollavoDialogIcons icon)
        {
            // Information and Warning map directly; Exclamation and any other value get the
            // exclamation icon.
            var systemIcon = icon == SollavoDialogIcons.Information ? SystemIcons.Information
                : icon == SollavoDialogIcons.Warning ? SystemIcons.Warning
                : SystemIcons.Exclamation;
            // Converts the GDI icon handle into a WPF image source over the whole image.
            return Imaging.CreateBitmapSourceFromHIcon(systemIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
