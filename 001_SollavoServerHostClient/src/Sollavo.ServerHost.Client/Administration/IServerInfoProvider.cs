using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace Sollavo.ServerHost.Client.Administration
{
    /// <summary>
    /// Represents information about servers.
    /// </summary>
    public interface IServerInfoProvider : IEnumerable<ServerInfo>, INotifyCollectionChanged
    {
        /// <summary>
        /// Gets server information from data source.
        /// </summary>
        Task Refresh();

        /// <summary>
        /// Gets expected time of startup completion. <see cref="DateTime"/> is UTC.
        /// </summary>
        DateTimeOffset ExpectedStartupTime { get; }

        /// <summary>
        /// Goes true when all servers are ready.
        /// </summary>
        bool AllReady { get; }

        /// <summary>
        /// Gets specified <see cref="ServerInfo"/> by id.
        /// </summary>
        ServerInfo this[string serverId] { get; }

        /// <summary>
        /// Gets version of ServerInfoProvider instance.
        /// </summary>
        Version Version { get; }

        /// <summary>
        /// Gets required features to operate correctly.
        /// </summary>
        IEnumerable<string> RequiredFeatures { get; }

        /// <summary>
        /// Stops a server.
        /// </summary>
        Task Stop(ServerInfo serverInfo);


        /// <summary>
        /// Starts a server.
        /// </summary>
        Task Start(ServerInfo serverInfo);

        /// <summary>
        /// Configure a server.
        /// </summary>
        Task Configure(ServerInfo serverInfo, NameValueCollection values);

        /// <summary>
        /// Performs an action on a server.
        /// </summary>
        Task PerformAction(ServerInfo serverInfo, string action, NameValueCollection args = null);
    }
}
