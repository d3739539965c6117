/*
 * Starts backups, with a cancellation source, and restores, each returning an observable of
 * manifest updates, and exposes the existing backups.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sollavo.ServerHost.Client.BackupRestore
{
    public interface IBackupContext
    {
        IRestoreInfoProvider RestoreInfo { get; }

        Task<IObservable<BackupManifest>> BackupAsync(BackupManifest manifest, CancellationTokenSource cancellationTokenSource);
        Task<IObservable<RestoreManifest>> RestoreAsync(BackupManifest manifest);
    }
}
