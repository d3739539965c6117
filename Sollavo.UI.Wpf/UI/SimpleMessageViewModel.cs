using System.Windows.Controls.Primitives;

namespace Sollavo.UI.Wpf.UI
{
    public class SimpleMessageViewModel
    {
        public SimpleMessageViewModel(string title, string message, SollavoDialogIcons icon, ButtonBase[] buttons)
        {
            Title = title;
            Message = message;
            Icon = icon;
            Buttons = buttons;
        }

        public string Title { get; private set; }

        public string Message { get; private set; }

        public SollavoDialogIcons Icon { get; private set; }

        public ButtonBase[] Buttons { get; private set; }

        // the Tag of the button pressed (its caption); null when the message was closed without one
        public object SelectedOption { get; internal set; }
    }
}
