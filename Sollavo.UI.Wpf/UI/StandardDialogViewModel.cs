/*
 * Empty base view model for standard dialogs that adds nothing to ViewModelBase.
 */
using Sollavo.Core.Model;

namespace Sollavo.UI.Wpf.UI
{
    public class StandardDialogViewModel : ViewModelBase
    {
    }
}
