using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace Sollavo.ServerHost.Client.Administration
{
    /// <summary>
    /// Provides <see cref="ServerInfo"/> for all the standard Sollavo machine servers and provides
    /// methods to manipulate them.
    /// </summary>
    public class ServerInfoProvider : IServerInfoProvider
    {
        /// <summary>
        /// This is static, so subscribers are notified of Configure calls on every instance in the
        /// process.
        /// </summary>
        static readonly Subject<Unit> _serverConfigured = new Subject<Unit>();

        /// <summary>
        /// Triggered when a server is reconfigured, allowing the application to respond.
        /// </summary>
        public static IObservable<Unit> ServerConfigured { get { return _serverConfigured; } }

        /// <summary>
        /// Null until the first Refresh. Members that read it throw before then.
        /// </summary>
        Dictionary<string, ServerInfo> _servers;
        readonly string _networkPath;

        public event NotifyCollectionChangedEventHandler CollectionChanged = (sender, args) => { };


        public ServerInfoProvider(string networkPath)
        {
            _networkPath = networkPath;
            Version = new Version(0, 0, 0, 0);
            RequiredFeatures = Enumerable.Empty<string>();
        }

        public Version Version { get; private set; }
        public IEnumerable<string> RequiredFeatures { get; private set; }

        /// <summary>
        /// DownloadString blocks, so all the work is done before the task is returned.
        /// </summary>
        public async Task Refresh()
        {
            using (var wc = new WebClient())
            {
                // The body maps server id to ServerInfo. Each call replaces the whole set.
                _servers = JsonConvert.DeserializeObject<Dictionary<string, ServerInfo>>(wc.DownloadString(_networkPath));
                // Headers are read from the same WebClient, so they come from the response just
                // downloaded.
                Version = GetVersion(wc.ResponseHeaders);
                RequiredFeatures = GetRequiredFeatures(wc.ResponseHeaders);
            }
            CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }


        Version GetVersion(WebHeaderCollection headers)
        {
            return Version.Parse(headers.GetValueAsString("sollavo-server-version", "13.0.0.0"));
        }

        IEnumerable<string> GetRequiredFeatures(WebHeaderCollection headers)
        {
            // Empty entries are dropped: "a;;b" gives "a" and "b", and an empty value gives no
            // features.
            return headers.GetValueAsString("sollavo-required-features", string.Empty).Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Gets the expected time of startup completion. 
        /// </summary>
        public DateTimeOffset ExpectedStartupTime
        {
            // This is the latest time among all servers. Max throws InvalidOperationException on
            // an empty set.
            get { return _servers.Values.Max(x => x.ExpectedStartupTime); }
        }

        /// <summary>
        /// Goes true when all servers are started.
        /// </summary>
        public bool AllReady
        {
            // An empty set counts as ready, because All over no items is true.
            get { return _servers.Values.All(x => x.State == ServerState.Started); }
        }

        /// <summary>
        /// Gets the specified <see cref="ServerInfo"/> by id.
        /// </summary>
        public ServerInfo this[string serverId]
        {
            get { return GetInfo(serverId); }
        }

        /// <summary>
        /// Gets the specified <see cref="ServerInfo"/> by id.
        /// </summary>
        public ServerInfo GetInfo(string serverId)
        {
            ServerInfo info;
            if (_servers.TryGetValue(serverId, out info))
                return info;
            return null;
        }

        /// <summary>
        /// Stops the server described by the specified <see cref="ServerInfo"/>.
        /// </summary>
        public async Task Stop(ServerInfo serverInfo)
        {
            var uri = GetUri(serverInfo, "stop");
            using (var wc = new WebClient())
            {
                // The body is empty; the action travels in the URI.
                await wc.UploadStringTaskAsync(uri, "POST", "");
            }
        }

        /// <summary>
        /// Starts the server described by the specified <see cref="ServerInfo"/>.
        /// </summary>
        public async Task Start(ServerInfo serverInfo)
        {
            // Server state is not polled here; Refresh must be called to see it change.
            var uri = GetUri(serverInfo, "startasync");
            using (var wc = new WebClient())
            {
                await wc.UploadStringTaskAsync(uri, "POST", "");
            }
        }

        /// <summary>
        /// Sets configuration values in the specified <see cref="ServerInfo"/>.
        /// </summary>
        public async Task Configure(ServerInfo serverInfo, NameValueCollection values)
        {
            var uri = GetUri(serverInfo, "config");

            using (var wc = new WebClient())
            {
                await wc.UploadValuesTaskAsync(uri, "POST", values);
                // Listeners are told only after the POST succeeds. A failed upload throws before
                // this.
                _serverConfigured.OnNext(Unit.Default);
            }
        }

        /// <summary>
        /// Performs a REST action on a server.
        /// </summary>
        public async Task PerformAction(ServerInfo serverInfo, string action, NameValueCollection args = null)
        {
            var uri = GetUri(serverInfo, action);

            using (var wc = new WebClient())
            {
                try
                {
                    // A null args sends an empty form.
                    await wc.UploadValuesTaskAsync(uri, "POST", args ?? new NameValueCollection());
                }
                catch (WebException ex)
                {
                    // With no response, as on a connection failure, the WebException is rethrown
                    // as is. Otherwise the response body becomes the message of an Exception that
                    // wraps it.
                    if (ex.Response == null)
                        throw;
                    using (ex.Response)
                    using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                        throw new Exception(reader.ReadToEnd(), ex);
                }
            }
        }

        /// <summary>
        /// Gets the URI to call for an administrative action.
        /// </summary>
        /// <param name="serverInfo">
        /// The <see cref="ServerInfo"/> instance describing the remote service endpoint.
        /// </param>
        /// <param name="action">
        /// The service action (method) to call.
        /// </param>
        Uri GetUri(ServerInfo serverInfo, string action)
        {
            var uri = new UriBuilder(_networkPath);
            uri.Path = "admin/endpoints/{0}/{1}".FormatWith(serverInfo.Id, action);
            return uri.Uri;
        }

        public IEnumerator<ServerInfo> GetEnumerator()
        {
            // The enumerator holds the dictionary current at this call. A later Refresh swaps in a
            // new one and does not affect it.
            return _servers.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

}
