using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ServerHostStandIn;
using Sollavo.ServerHost.Client.Administration;

namespace Sollavo.Tests
{
    // The server host stand-in started on a free 127.0.0.1 port over a fresh temp folder (so its Raven database is new).
    sealed class HostedServer : IDisposable
    {
        public HostedServer(bool start = true)
        {
            Folder = Path.Combine(Path.GetTempPath(), "sollavo-host-" + Guid.NewGuid().ToString("N"));
            // Port 0 lets the OS choose a free port, which is read back from the listener's
            // endpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Host = new Host(Port, Folder);
            if (start)
            {
                Host.Start();
            }
        }

        public Host Host { get; private set; }

        public string Folder { get; private set; }

        public int Port { get; private set; }

        public ServerInfoProvider Servers()
        {
            var servers = new ServerInfoProvider(Host.EndpointsUrl);
            // Blocks until the refresh finishes, so the caller gets a provider whose server list
            // is already filled.
            servers.Refresh().Wait();
            return servers;
        }

        public void Dispose()
        {
            Host.Dispose();
            // The folder may never have been created, for example when the host was not started.
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }
    }
}
