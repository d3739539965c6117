/*
 * Code-built WPF window that mirrors a ProgressViewModel. Each property change on the view model
 * triggers Refresh, which rewrites the title, texts, progress bar, button caption and section list
 * from the current state. The dialog counts as finished once the overall status is neither
 * NotStarted nor InProgress, and that switch selects the completed variant of every text. One
 * button sends the view model's CancelCommand while the operation runs and closes the window
 * afterwards. The layout runs top to bottom: header, location, action, sections, progress bar,
 * button.
 */
using System.Windows;
using System.Windows.Controls;

namespace Sollavo.UI.Wpf.UI.Progress
{
    public class ProgressDialog<T> : Window
    {
        private readonly ProgressViewModel<T> _viewModel;
        private readonly TextBlock _header = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 8) };
        private readonly TextBlock _location = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
        private readonly TextBlock _action = new TextBlock();
        private readonly StackPanel _sections = new StackPanel { Margin = new Thickness(0, 4, 0, 8) };
        private readonly ProgressBar _progressBar = new ProgressBar { Height = 18, Maximum = 100 };
        private readonly Button _button = new Button { MinWidth = 75, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };

        public ProgressDialog(ProgressViewModel<T> viewModel)
        {
            _viewModel = viewModel;
            Width = 450;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var layout = new StackPanel { Margin = new Thickness(10) };
            layout.Children.Add(_header);
            layout.Children.Add(_location);
            layout.Children.Add(_action);
            layout.Children.Add(_sections);
            layout.Children.Add(_progressBar);
            layout.Children.Add(_button);
            Content = layout;

            _button.Click += (sender, e) =>
            {
                if (IsFinished)
                {
                    Close();
                }
                else
                {
                    _viewModel.CancelCommand.Execute(null);
                }
            };
            // Closing while the operation runs requests cancellation, but e.Cancel is not set, so
            // the window closes anyway.
            Closing += (sender, e) =>
            {
                if (!IsFinished)
                {
                    _viewModel.CancelCommand.Execute(null);
                }
            };
            // Refresh touches WPF elements, so PropertyChanged has to be raised on the thread that
            // owns this window.
            _viewModel.PropertyChanged += (sender, e) => Refresh();
            // Initial call so the window shows the current state before any property changes.
            Refresh();
        }

        private bool IsFinished
        {
            get { return _viewModel.OverallStatus != OperationStatus.NotStarted && _viewModel.OverallStatus != OperationStatus.InProgress; }
        }

        private void Refresh()
        {
            var finished = IsFinished;
            Title = finished ? _viewModel.CompletedTitle : _viewModel.InProgressTitle;
            // Running shows the in-progress header. Success and Cancelled get their own text, and
            // any other finished status, such as Failed, shows the with-errors header.
            _header.Text = !finished ? _viewModel.InProgressHeader
                : _viewModel.OverallStatus == OperationStatus.Success ? _viewModel.CompletedSuccessfullyHeader
                : _viewModel.OverallStatus == OperationStatus.Cancelled ? _viewModel.CancelDescription
                : _viewModel.CompletedWithErrorsHeader;
            // The location line joins a description and Location with one space;
            // LocationNotDisplayed hides the whole line instead of blanking it.
            _location.Text = (finished ? _viewModel.CompletedLocationDescription : _viewModel.InProgressLocationDescription) + " " + _viewModel.Location;
            _location.Visibility = _viewModel.LocationNotDisplayed ? Visibility.Collapsed : Visibility.Visible;
            _action.Text = finished ? _viewModel.CompletedActionDescription : _viewModel.InProgressActionDescription;
            _progressBar.Value = _viewModel.CompletionPercentage;
            _button.Content = finished ? "_Close" : "_Cancel";

            // The list is rebuilt on every refresh: each section's Description, then its failed
            // items indented by 16.
            _sections.Children.Clear();
            foreach (var section in _viewModel.Sections)
            {
                _sections.Children.Add(new TextBlock { Text = section.Description, TextWrapping = TextWrapping.Wrap });
                foreach (var failure in section.FailedItems)
                {
                    _sections.Children.Add(new TextBlock { Text = failure, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(16, 0, 0, 0) });
                }
            }
        }
    }
}
