/*
 * Collapses backup and restore manifest statuses into a tri-state result: true for a successful
 * end, false for an unsuccessful end, and null otherwise.
 */
using Sollavo.ServerHost.Client.BackupRestore;

namespace Sollavo.StorageServices.Backup
{
    public static class ManifestExtensions
    {
        public static bool? GetCompletionStatus(this BackupManifest manifest)
        {
            // Skipped counts as success alongside Completed.
            if (manifest.Status == BackupStatus.Completed || manifest.Status == BackupStatus.Skipped) return true;
            if (manifest.Status == BackupStatus.Failed || manifest.Status == BackupStatus.Cancelled) return false;
            return null;
        }

        public static bool? GetCompletionStatus(this RestoreManifest manifest)
        {
            if (manifest.Status == RestoreStatus.Completed) return true;
            // Only Conficted and Cancelled give false; any other status besides Completed,
            // including Failed and Skipped, yields null.
            if (manifest.Status == RestoreStatus.Conficted || manifest.Status == RestoreStatus.Cancelled) return false;
            return null;
        }
    }
}
