/*
 * Runs FileSystemBackupContext against a hosted server, using the service, seeding and result
 * helpers of ServerBackupServiceTests. One test backs up two items with the same description into
 * a folder, lists the backups and restores one of them; the other gives the service a second
 * server's port and expects the awaited final result to fault with HttpRequestException.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sollavo.ServerHost.Client.BackupRestore;
using Xunit;

namespace Sollavo.Tests
{
    public class BackupContextTests
    {
        [Fact]
        public async Task FileSystem_BackupsLandInTheFolder_AreListedAndRestored()
        {
            using (var server = new HostedServer())
            {
                // A subfolder of its own keeps the file listing at the end down to the two backup
                // files.
                var folder = Directory.CreateDirectory(Path.Combine(server.Folder, "Local")).FullName;
                var context = new FileSystemBackupContext(ServerBackupServiceTests.Service(server), folder, null);
                var first = ServerBackupServiceTests.Seed(server, "Smith 2023");
                // Same description as the first, so the two backup files need distinct names: the
                // assert expects one of them to carry a " (1)" suffix.
                var second = ServerBackupServiceTests.Seed(server, "Smith 2023");

                await ServerBackupServiceTests.Final(context.BackupAsync(first, new CancellationTokenSource()));
                await ServerBackupServiceTests.Final(context.BackupAsync(second, new CancellationTokenSource()));
                // Listed before the first item is removed, so both backups are present; the
                // restore then picks the first one by Id.
                var existing = await context.GetExistingBackups().ToList();
                ServerBackupServiceTests.Remove(server, first);
                var restore = await ServerBackupServiceTests.Final(context.RestoreAsync(existing.Single(m => m.Id == first.Id)));

                Assert.Equal(new[] { "Smith 2023 (1).atxbackup", "Smith 2023.atxbackup" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
                Assert.Equal(new[] { first.Id, second.Id }.OrderBy(id => id), existing.Select(m => m.Id).OrderBy(id => id));
                Assert.Equal(RestoreStatus.Completed, restore.Status);
                Assert.Equal(new[] { "Smith 2023", "Smith 2023" }, ServerBackupServiceTests.Restored(server, first));
            }
        }

        [Fact]
        public async Task FileSystem_DownloadFailing_EndsTheBackupWithTheError()
        {
            using (var server = new HostedServer())
            using (var silent = new HostedServer(false))
            {
                // The second server is made with false, the same flag that makes the add-server
                // tests fail to connect; only its port is passed on.
                var service = ServerBackupServiceTests.Service(server, silent.Port);
                var context = new FileSystemBackupContext(service, server.Folder, null);

                await Assert.ThrowsAsync<HttpRequestException>(() => ServerBackupServiceTests.Final(context.BackupAsync(ServerBackupServiceTests.Seed(server, "Smith"), new CancellationTokenSource())));
            }
        }
    }
}
