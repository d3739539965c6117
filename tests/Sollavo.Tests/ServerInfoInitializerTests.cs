/*
 * Checks that ServerInfoInitializer resolves endpoints in its constructor and can then be indexed
 * by name. "raven" and "WebServer" match server.Servers(), and "data" maps to WebServer's
 * DataEndpoint info. Restart stops and starts one endpoint so that the host's StartupTime applies.
 * A 1-second startup is waited out, while a 1-minute startup or a stopped server makes the
 * constructor throw ServerInitializerException.
 */
using System;
using System.Threading.Tasks;
using Sollavo.ServerHost.Client.Administration;
using Xunit;

namespace Sollavo.Tests
{
    public class ServerInfoInitializerTests
    {
        [Fact]
        public void Init_ExposesTheEndpointsOfReadyServers()
        {
            using (var server = new HostedServer())
            {
                server.Host.Version = new Version(14, 0, 0, 0);

                var endpoints = new ServerInfoInitializer(() => new ServerInfoProvider(server.Host.EndpointsUrl));

                var servers = server.Servers();
                Assert.Equal(servers["raven"].EndPoint, endpoints["raven"]);
                Assert.Equal(servers["WebServer"].EndPoint, endpoints["WebServer"]);
                Assert.Equal(servers["WebServer"].Info["DataEndpoint"], endpoints["data"]);
                Assert.Equal(new Version(14, 0, 0, 0), endpoints.Version);
            }
        }

        [Fact]
        public async Task Init_WaitsForAServerThatIsStarting()
        {
            using (var server = new HostedServer())
            {
                // The startup delay is set before Restart so the restarted "raven" reports itself
                // as starting for about one second.
                server.Host.StartupTime = TimeSpan.FromSeconds(1);
                await Restart(server, "raven");

                var endpoints = new ServerInfoInitializer(() => new ServerInfoProvider(server.Host.EndpointsUrl));

                Assert.Equal(server.Servers()["raven"].EndPoint, endpoints["raven"]);
            }
        }

        [Fact]
        public async Task Init_ServerStartingLater_ThrowsTimeout()
        {
            using (var server = new HostedServer())
            {
                server.Host.StartupTime = TimeSpan.FromMinutes(1);
                await Restart(server, "raven");

                // The exception comes from the constructor itself, so no instance is ever created.
                var error = Assert.Throws<ServerInitializerException>(() => new ServerInfoInitializer(() => new ServerInfoProvider(server.Host.EndpointsUrl)));

                Assert.StartsWith("Network Initialization Error.", error.Message);
            }
        }

        [Fact]
        public async Task Init_StoppedServer_ThrowsTimeout()
        {
            using (var server = new HostedServer())
            {
                var servers = server.Servers();
                await servers.Stop(servers["WebServer"]);

                var error = Assert.Throws<ServerInitializerException>(() => new ServerInfoInitializer(() => new ServerInfoProvider(server.Host.EndpointsUrl)));

                Assert.StartsWith("Network Initialization Error.", error.Message);
            }
        }

        /// <summary>
        /// Stop and then Start on the same entry, each awaited so the second call sees the first
        /// one finished.
        /// </summary>
        static async Task Restart(HostedServer server, string id)
        {
            var servers = server.Servers();
            await servers.Stop(servers[id]);
            await servers.Start(servers[id]);
        }
    }
}
