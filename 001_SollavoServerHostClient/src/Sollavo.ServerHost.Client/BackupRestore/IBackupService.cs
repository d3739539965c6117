/*
 * Moves backup files to and from a server and queues, tracks and cancels backup and restore jobs;
 * the queue methods return observables of manifest updates.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Sollavo.ServerHost.Client.BackupRestore
{
    public interface IBackupService
    {
        Task<Stream> DownloadBackupAsync(string id);
        Task<BackupManifest> UploadBackupAsync(Stream stream);
        Task<System.IObservable<BackupManifest>> QueueBackupAsync(BackupManifest manifest);
        Task<System.IObservable<RestoreManifest>> QueueRestoreAsync(RestoreManifest manifest);
        Task<BackupManifest> GetBackupStatusAsync(string id);
        Task<RestoreManifest> GetRestoreStatusAsync(string id);
        /// <summary>
        /// Cancels jobs by manifest id; ServerBackupService changes only those that are still
        /// Pending.
        /// </summary>
        Task CancelBackupsAsync(IEnumerable<string> ids);
        Task CancelRestoresAsync(IEnumerable<string> ids);
    }
}
