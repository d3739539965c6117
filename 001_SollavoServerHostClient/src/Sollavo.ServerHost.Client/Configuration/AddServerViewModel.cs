/*
 * Lets the user pick a server and then tests whether it can be reached. BrowseCommand only raises
 * LaunchBrowseDialog, so the view opens the picker and writes the result back into SelectedPath.
 * AddServerCommand builds the endpoint-list address from that path and blocks while a
 * ServerInfoProvider refreshes from it. It then raises HandleServerConnection on success or
 * HandleServerFailure on failure.
 */
using System;
using Microsoft.Practices.Prism.Commands;
using Sollavo.Core.Model;
using Sollavo.ServerHost.Client.Administration;

namespace Sollavo.ServerHost.Client.Configuration
{
    public class AddServerViewModel : ViewModelBase
    {
        private readonly string _endpointsUriFormat;
        private string _selectedPath;

        /// <summary>
        /// The three events start as empty delegates, so raising them with no subscriber does not
        /// throw.
        /// </summary>
        public event EventHandler LaunchBrowseDialog = (sender, args) => { };
        public event EventHandler HandleServerFailure = (sender, args) => { };
        public event EventHandler HandleServerConnection = (sender, args) => { };

        // endpointsUriFormat: address of a server's endpoint list, {0} standing for the server name
        public AddServerViewModel(string endpointsUriFormat)
        {
            _endpointsUriFormat = endpointsUriFormat;
            BrowseCommand = new DelegateCommand<object>(o => LaunchBrowseDialog(this, EventArgs.Empty));
            AddServerCommand = new DelegateCommand<object>(AddServer);
        }

        public string SelectedPath
        {
            get { return _selectedPath; }
            set
            {
                _selectedPath = value;
                OnPropertyChanged("SelectedPath");
            }
        }

        public DelegateCommand<object> BrowseCommand { get; private set; }

        public DelegateCommand<object> AddServerCommand { get; private set; }

        private void AddServer(object obj)
        {
            // Leading backslashes are trimmed, so "\\SERVER1" fills the format with "SERVER1". A
            // null path becomes an empty name.
            var servers = new ServerInfoProvider(_endpointsUriFormat.FormatWith((SelectedPath ?? "").TrimStart('\\')));
            try
            {
                // Wait blocks the calling thread and wraps a faulted refresh in
                // AggregateException. Exceptions of any other type are not caught here.
                servers.Refresh().Wait();
            }
            catch (AggregateException)
            {
                HandleServerFailure(this, EventArgs.Empty);
                return;
            }
            HandleServerConnection(this, EventArgs.Empty);
        }
    }
}
