/*
 * Modal dialog asking for one line of text. Callers use the static ShowDialog, which falls back to
 * the application's main window as owner, optionally relabels the OK button, and returns the view
 * model's Input when the dialog closes with a true result, or null otherwise. OkButtonHandler
 * supplies that true result, and each constructor selects the input box's text when the dialog
 * opens.
 */
using Microsoft.Practices.Prism.Commands;
using System.Collections.Generic;
using Sollavo.UI.Wpf.UI;
using System.Windows;

namespace Sollavo.ServerHost.Client.UI
{
    /// <summary>
    /// Interaction logic for SimpleInputDialog.xaml
    /// </summary>
    public partial class SimpleInputDialog : StandardDialog
    {
        private readonly SimpleInputDialogViewModel _viewModel;

        /// <summary>
        /// Private; dialogs are created only through the static ShowDialog methods.
        /// </summary>
        private SimpleInputDialog(SimpleInputDialogViewModel viewModel, Window owner) : base(viewModel, owner)
        {
            InitializeComponent();
            OkButtonHandler = new DelegateCommand<object>(HandleOK);
            _viewModel = viewModel;
            // set keyboard focus
            InputBox.SelectAll();
        }

        private SimpleInputDialog(SimpleInputDialogViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
            OkButtonHandler = new DelegateCommand<object>(HandleOK);
            _viewModel = viewModel;
            // set keyboard focus
            InputBox.SelectAll();
        }

        public static string ShowDialog(Window owner, SimpleInputDialogViewModel viewModel)
        {
            // An empty button text leaves the OK button's caption unchanged.
            return ShowDialog(owner, viewModel, string.Empty);
        }

        public static string ShowDialog(Window owner, SimpleInputDialogViewModel viewModel, string buttonText)
        {
            if (owner == null)
            {
                owner = Application.Current.MainWindow;
            }

            var dialog = new SimpleInputDialog(viewModel, owner);
            if(!string.IsNullOrEmpty(buttonText)){
                dialog.OkButton.Content = buttonText;
            }
            var result = dialog.ShowDialog();

            // A null or false result both count as cancelled and yield null.
            if (result.GetValueOrDefault(false))
            {
                return viewModel.Input;
            }
            return null;

        }

        public DelegateCommand<object> OkButtonHandler { get; private set; }

        /// <summary>
        /// Marks the dialog accepted, which makes the static ShowDialog return the input.
        /// </summary>
        public void HandleOK(object obj)
        {
            DialogResult = true;
            Close();
        }


    }
}
