/*
 * Supplies the existing backups as an observable sequence of manifests.
 */
using System;

namespace Sollavo.ServerHost.Client.BackupRestore
{
    public interface IRestoreInfoProvider
    {
        IObservable<BackupManifest> GetExistingBackups();
    }
}
