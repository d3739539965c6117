/*
 * Loads server host information at construction and again on each Init, and exposes three endpoint
 * strings under the keys "raven", "WebServer" and "data". Init builds a fresh provider through the
 * supplied factory, and GetServers blocks on its refresh, waiting briefly when startup is nearly
 * due. After a successful load, the endpoints, Version and RequiredFeatures are copied from that
 * provider and listeners receive a Reset notification.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;

namespace Sollavo.ServerHost.Client.Administration
{
    /// <summary>
    /// Encapsulates the retrieval, updating, and initialization of network information.
    /// </summary>
    public class ServerInfoInitializer : IEnumerable<string>, INotifyCollectionChanged
    {
        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged = (sender, args) => { };

        /// <summary>
        /// Maps a server id ("raven", "WebServer" or "data") to its endpoint string.
        /// </summary>
        readonly Dictionary<string, string> _endPoints = new Dictionary<string, string>();
        readonly Func<IServerInfoProvider> _createServerInfo;

        /// <summary>
        /// Construction makes blocking network calls through Init, so it throws if the servers are
        /// not ready in time or their endpoints are missing.
        /// </summary>
        public ServerInfoInitializer(Func<IServerInfoProvider> create)
        {
            if (create == null)
                throw new ArgumentNullException("Function to create IServerHostInfoProvider can not be null.");
            _createServerInfo = create;
            Version = new Version (0, 0, 0, 0);
            RequiredFeatures = Enumerable.Empty<string>();
            Init();
        }


        /// <summary>
        /// Forces the network settings to be reloaded.
        /// </summary>
        public void Init()
        {
            try
            {
                // State is reset before loading, so a failed Init leaves no endpoints and a
                // version of 0.0.0.0.
                _endPoints.Clear();
                Version = new Version(0, 0, 0, 0);
                RequiredFeatures = Enumerable.Empty<string>();

                var servers = GetServers();

                var raven = servers["raven"];
                var webServer = servers["WebServer"];

                // Both entries must exist and have a non-blank endpoint; the data endpoint is
                // stored without any check.
                if (raven == null || webServer == null || raven.EndPoint.IsNullOrWhiteSpace() || webServer.EndPoint.IsNullOrWhiteSpace())
                    throw new ServerInitializerException("Server endpoints are empty");
                string dataEndpoint = webServer.Info["DataEndpoint"];
                _endPoints.Add("raven", raven.EndPoint);
                _endPoints.Add("WebServer", webServer.EndPoint);
                _endPoints.Add("data", dataEndpoint);

                Version = servers.Version;
                RequiredFeatures = servers.RequiredFeatures;
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

            }
            catch (AggregateException e)
            {
                // Wait wraps failures in AggregateException. A single inner exception is rethrown
                // on its own so callers see the underlying error, such as a WebException, while
                // several are rethrown still wrapped.
                if (e.InnerExceptions.Count == 1)
                {
                    throw e.InnerException;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Gets an instance of a IServerInfoProvider initialized with current network endpoint.
        /// </summary>
        IServerInfoProvider GetServers()
        {
            var servers = _createServerInfo();
            servers.Refresh().Wait();
            if (servers.AllReady) return servers;

            bool startingSoon = false;

            // Waits only when startup is due within two seconds or is already overdue. For
            // example, a time 1 s ahead leads to polling, while a time 30 s ahead throws at once.
            if (servers.ExpectedStartupTime < DateTime.UtcNow.AddSeconds(2))
            {
                // Refreshes in a loop for at most 2000 ms; SpinUntil returns false if the servers
                // are still not all ready by then.
                startingSoon = SpinWait.SpinUntil(() =>
                {
                    servers.Refresh().Wait();
                    return servers.AllReady;
                }, 2000);
            }

            if (!startingSoon)
            {
                throw new ServerInitializerException("Network Initialization Error.  Timeout attempting to initialize server host information.");
            }
            return servers;
        }

        /// <summary>
        /// Yields only the endpoint strings, not their ids.
        /// </summary>
        public IEnumerator<string> GetEnumerator()
        {
            return _endPoints.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public string this[string serverId]
        {
            get { return GetInfo(serverId); }
        }

        /// <summary>
        /// Returns null for an unknown id; the lookup is case-sensitive.
        /// </summary>
        public string GetInfo(string serverId)
        {
            string endpoint;
            if (_endPoints.TryGetValue(serverId, out endpoint))
                return endpoint;

            return null;
        }

        public Version Version { get; private set; }
        public IEnumerable<string> RequiredFeatures { get; private set; }
    }
}
