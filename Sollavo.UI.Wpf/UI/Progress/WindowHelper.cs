/*
 * Returns the application's first active window, falling back to MainWindow, which can itself be
 * null.
 */
using System.Linq;
using System.Windows;

namespace Sollavo.UI.Wpf.UI.Progress
{
    public static class WindowHelper
    {
        public static Window GetCurrentActiveWindow(Application application)
        {
            return application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? application.MainWindow;
        }
    }
}
