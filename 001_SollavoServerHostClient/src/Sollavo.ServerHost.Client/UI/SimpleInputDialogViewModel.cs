/*
 * Data for SimpleInputDialog: caption, message, optional icon and an editable Input that starts
 * empty unless given. InputVisibility is computed from InputTitle and raises no change
 * notification, so InputTitle must be set before the dialog binds.
 */
using Sollavo.UI.Wpf.UI;
using System.Windows;

namespace Sollavo.ServerHost.Client.UI
{
    public class SimpleInputDialogViewModel : StandardDialogViewModel
    {
        public SimpleInputDialogViewModel(string caption, string message, string initialInput)
        {
            Caption = caption;
            Message = message;
            Input = initialInput;
        }

        public SimpleInputDialogViewModel(string caption, string message)
            : this(caption, message, string.Empty)
        { }

       


        public string Caption
        {
            get;
            private set;
        }

        public string Message
        {
            get;
            private set;
        }

        public FrameworkElement ContentIcon
        {
            get;
            set;
        }

        public string Input { get; set; }
        public string InputTitle { get; set; }
        public Visibility InputVisibility
        {
            get
            {
                // Visible only when InputTitle has text; otherwise Collapsed.
                if (!InputTitle.IsNullOrEmpty())
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
    }
}
