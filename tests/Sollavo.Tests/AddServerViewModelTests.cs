/*
 * Checks that AddServerViewModel's add command raises HandleServerConnection when a hosted server
 * answers at its endpoints address, and HandleServerFailure when the server is made with false,
 * with or without a selected path. One helper builds the view model for a server's port, runs the
 * command and returns which of the two events fired last.
 */
using Sollavo.ServerHost.Client.Configuration;
using Xunit;

namespace Sollavo.Tests
{
    public class AddServerViewModelTests
    {
        /// <summary>
        /// Only the port is filled in here; the {0} placeholder is passed on to the view model
        /// unformatted.
        /// </summary>
        static string AddServer(HostedServer server, string path = @"\\127.0.0.1")
        {
            var viewModel = new AddServerViewModel("http://{0}:" + server.Port + "/admin/endpoints") { SelectedPath = path };
            // The result is read as soon as Execute returns, so the tests rely on the command
            // raising its event before returning; "none" means neither event fired.
            var raised = "none";
            viewModel.HandleServerConnection += (sender, args) => raised = "connection";
            viewModel.HandleServerFailure += (sender, args) => raised = "failure";
            viewModel.AddServerCommand.Execute(null);
            return raised;
        }

        [Fact]
        public void AddServer_ServerAnswers_RaisesHandleServerConnection()
        {
            using (var server = new HostedServer())
            {
                Assert.Equal("connection", AddServer(server));
            }
        }

        [Fact]
        public void AddServer_NoServerAnswers_RaisesHandleServerFailure()
        {
            using (var server = new HostedServer(false))
            {
                Assert.Equal("failure", AddServer(server));
                // A null selected path must end in the failure event too, not in an exception.
                Assert.Equal("failure", AddServer(server, null));
            }
        }
    }
}
