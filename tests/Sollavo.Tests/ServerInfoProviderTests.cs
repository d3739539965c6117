/*
 * Checks ServerInfoProvider through server.Servers(). The version and required features set on the
 * host come back unchanged, and endpoints are listed by Id. Configure updates an endpoint's info
 * and signals the static ServerConfigured stream. An action the endpoint lacks throws an exception
 * carrying the server's own error text.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Sollavo.ServerHost.Client.Administration;
using Xunit;

namespace Sollavo.Tests
{
    public class ServerInfoProviderTests
    {
        [Fact]
        public void Refresh_ReadsEndpointsVersionAndRequiredFeatures()
        {
            using (var server = new HostedServer())
            {
                server.Host.Version = new Version(14, 2, 1, 0);
                server.Host.RequiredFeatures.Add("Backups");
                server.Host.RequiredFeatures.Add("Returns");

                var servers = server.Servers();

                Assert.Equal(new Version(14, 2, 1, 0), servers.Version);
                Assert.Equal(new[] { "Backups", "Returns" }, servers.RequiredFeatures);
                Assert.True(servers.AllReady);
                // Ordinal order puts "WebServer" first, because uppercase 'W' sorts before
                // lowercase 'r'.
                Assert.Equal(new[] { "WebServer", "raven" }, servers.Select(s => s.Id).OrderBy(id => id, StringComparer.Ordinal));
                Assert.StartsWith("http://127.0.0.1:" + server.Port, servers["WebServer"].Info["DataEndpoint"]);
            }
        }

        [Fact]
        public async Task Configure_SetsTheServerInfoAndSignalsIt()
        {
            using (var server = new HostedServer())
            {
                var servers = server.Servers();
                // The subscription is made before Configure so the signal cannot be missed.
                // FirstAsync completes on the first value.
                var configured = ServerInfoProvider.ServerConfigured.FirstAsync().ToTask();

                await servers.Configure(servers["WebServer"], new NameValueCollection { { "BackupFolder", @"D:\Backups" } });
                // Refresh reads the info back from the server before it is asserted.
                await servers.Refresh();

                Assert.Equal(@"D:\Backups", servers["WebServer"].Info["BackupFolder"]);
                Assert.True(configured.IsCompleted);
            }
        }

        [Fact]
        public async Task PerformAction_UnknownAction_ThrowsTheServersErrorText()
        {
            using (var server = new HostedServer())
            {
                var servers = server.Servers();

                // xUnit's ThrowsAsync<Exception> matches only the exact type Exception, not
                // subclasses.
                var error = await Assert.ThrowsAsync<Exception>(() => servers.PerformAction(servers["raven"], "compact"));

                Assert.Equal("Endpoint 'raven' has no action 'compact'.", error.Message);
            }
        }
    }
}
