/*
 * Discovers servers on the local network by sending a UDP broadcast every five seconds and
 * listening for JSON replies that carry hostname, address and endpoints fields. A complete reply
 * whose name is not yet listed is inserted into Servers just before the trailing manual-entry
 * placeholder, on the UI dispatcher. Every receive callback, valid or not, also pushes a result to
 * ServerNotification until the object is disposed. ChangePort lets a PromptForNewPort subscriber
 * pick another broadcast port, which triggers an immediate broadcast and restarts the timer. The
 * constructor starts detection, so a WPF Application must already exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Practices.Prism.Commands;
using Sollavo.Core.Data.Accessor;
using Sollavo.Core.Model;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Threading;
using Gibraltar.Agent;


namespace Sollavo.Max.Shell.UI
{
    /// <summary>
    /// Handles detection of servers
    /// </summary>
    public class ServerConfigurationViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// One discovered server; ServerName is the key for skipping duplicates, and a ServerName
        /// equal to AddServerManually marks the placeholder entry.
        /// </summary>
        public class AtxServerInfo
        {
            /// <summary>
            /// Shared all-null instance, published when a receive throws before any reply is
            /// parsed.
            /// </summary>
            public static AtxServerInfo InvalidServer = new AtxServerInfo()
            {
                ServerName = null,
                ServerLocation = null,
                EndpointsPath = null
            };
            public string ServerName { get; set; }
            public string ServerLocation { get; set; }
            public string EndpointsPath { get; set; }
        }

        /// <summary>
        /// Bound to _clientPort and used both to send broadcasts and for the receive loop.
        /// </summary>
        private UdpClient _client;
        private DispatcherTimer _broadcastTimer;

        /// <summary>
        /// Text of the placeholder that stays the last item of Servers; discovered servers are
        /// inserted ahead of it.
        /// </summary>
        public const string AddServerManually = "Add ATX Tax Server";
        /// <summary>
        /// Serialises the duplicate check and insert, since receive callbacks run on thread-pool
        /// threads.
        /// </summary>
        private Object _lockObject = new object();

        private int _clientPort = 62149;
        private int _broadcastPort = 60636;
        /// <summary>
        /// Set by Dispose and checked in ReceiveCallback's finally, so nothing is pushed into the
        /// subject after it is completed and disposed.
        /// </summary>
        private bool _disposed = false;
        private readonly Subject<AtxServerInfo> _serverNotification;
        
        // Properties
        public IObservable<AtxServerInfo> ServerNotification { get { return _serverNotification; } }

        public ServerConfigurationViewModel(int clientPort = 62149, int broadcastPort = 60636)
        {
            _clientPort = clientPort;
            _broadcastPort = broadcastPort;
            // Servers starts with only the placeholder, so Servers.Count - 1 in ReceiveCallback is
            // always the placeholder's slot.
            Servers = new ObservableCollection<AtxServerInfo>()
            {
                new AtxServerInfo()
                {
                    ServerName = AddServerManually
                }
            };

            // Created before BeginNetworkDetect, because a reply can be handled as soon as
            // receiving starts.
            _serverNotification = new Subject<AtxServerInfo>();
            ChangePortCommand = new DelegateCommand<object>(ChangePort);

            
            BeginNetworkDetect();
        }

        public bool IsNextEnabled
        {
            get
            {
                // True once any entry is selected, including the placeholder.
                return SelectedServer != null;
            }
        }

        public DelegateCommand<object> ChangePortCommand
        {
            get;
            private set;
        }

        public IList<AtxServerInfo> Servers
        {
            get;
            private set;
        }

        private AtxServerInfo _selectedServer;
        public AtxServerInfo SelectedServer
        {
            get
            {
                return _selectedServer;
            }
            set
            {
                _selectedServer = value;
                OnPropertyChanged("IsNextEnabled");
            }
        }

        /// <summary>
        /// The first broadcast goes out before the receive loop is armed; the timer then repeats it
        /// on the application's dispatcher.
        /// </summary>
        public void BeginNetworkDetect()
        {
            _client = new UdpClient(_clientPort)
            {
                EnableBroadcast = true,
            };
            SendBroadcast(null,EventArgs.Empty);
            _client.BeginReceive(ReceiveCallback, null);

            _broadcastTimer = new DispatcherTimer(TimeSpan.FromSeconds(5),DispatcherPriority.Normal,SendBroadcast,Application.Current.Dispatcher);
            _broadcastTimer.Start();
        }

        /// <summary>
        /// Matches the EventHandler shape so it can serve as the timer's tick handler and also be
        /// called directly with null and EventArgs.Empty.
        /// </summary>
        private void SendBroadcast(object obj, EventArgs args)
        {
            var bytes = System.Text.Encoding.ASCII.GetBytes("Test");
            _client.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Broadcast, _broadcastPort));
        }

        private void ReceiveCallback(IAsyncResult result)
        {
            var serverInfo = AtxServerInfo.InvalidServer;
            try
            {
                IPEndPoint endpoint = null;
                var bytes = _client.EndReceive(result, ref endpoint);
                // Re-armed before parsing, so a malformed reply that throws below still leaves the
                // loop listening.
                _client.BeginReceive(ReceiveCallback, null);


                var response = JObject.Parse(System.Text.Encoding.ASCII.GetString(bytes));
                // A missing key or non-JSON payload throws here and ends in the catch, logged as
                // an invalid response.
                string serverName = response["hostname"].Value<string>();
                string serverLocation = response["address"].Value<string>();
                string endpointsPath = response["endpoints"].Value<string>();


                // Incomplete replies are logged and published with their partial fields but never
                // added to Servers.
                if (serverName.IsNullOrEmpty() || serverLocation.IsNullOrEmpty() || endpointsPath.IsNullOrEmpty())
                {
                    serverInfo = new AtxServerInfo()
                    {
                        ServerName = serverName,
                        ServerLocation = serverLocation,
                        EndpointsPath = endpointsPath
                    };
                    Log.Warning(LogWriteMode.Queued, "ServerConfiguration", "Server response", "Incomplete response");

                    return;
                }
                serverInfo = new AtxServerInfo()
                {
                    ServerName = serverName,
                    ServerLocation = serverLocation,
                    EndpointsPath = endpointsPath
                };
                lock (_lockObject)
                {
                    // Matching is by ServerName alone, so a second reply with the same hostname
                    // from another address is ignored.
                    if (!Servers.Any(item => item.ServerName == serverInfo.ServerName))
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // Example: with [A, placeholder], Count - 1 is 1, so B gives [A, B,
                            // placeholder].
                            Servers.Insert(Servers.Count - 1, serverInfo);
                        });
                        OnPropertyChanged("Servers");
                    }
                }
            }
            catch (Exception ex)
            {
                // Such errors arise for instance after Dispose closes the socket; they are dropped
                // silently, and no further receive is armed if EndReceive failed.
                if (ex is ObjectDisposedException || ex is SocketException)
                {
                    return;
                }
                Log.Warning(ex, LogWriteMode.Queued, "ServerConfiguration", "Server response", "Invalid response");
            }
            finally
            {
                if (!_disposed)
                {
                    // Runs on every path, including the early returns above.
                    _serverNotification.OnNext(serverInfo);
                }
            }
            
        }

        /// <summary>
        /// Does nothing without a subscriber; the handler gets the current port in args.Item and
        /// writes the new one back, and zero or less keeps the current port.
        /// </summary>
        private void ChangePort(object obj)
        {
            if (PromptForNewPort == null)
            {
                return;
            }
            
            var args = new CancelEventArgs<int>
            {
                Item = _broadcastPort
            };

            PromptForNewPort(this, args);
            if (args.Item <= 0)
            {
                return;
            }

            _broadcastPort = args.Item;
            SendBroadcast(null, EventArgs.Empty);
            _broadcastTimer.Stop();
            // Restarting makes the next automatic broadcast a full five seconds after the one just
            // sent.
            _broadcastTimer.Start();
        }

        public EventHandler<CancelEventArgs<int>> PromptForNewPort;

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Set before closing the socket so a callback woken by the close skips OnNext.
            _disposed = true;

            _broadcastTimer.Stop();
            _client.Close();
            // Completed before disposal so subscribers see the end of the stream.
            _serverNotification.OnCompleted();
            _serverNotification.Dispose();
        }
    }
}
