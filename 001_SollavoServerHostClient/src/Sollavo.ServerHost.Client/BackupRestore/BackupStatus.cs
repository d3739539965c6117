/*
 * Backup job states; Completed, Failed, Cancelled and Skipped end a status stream.
 */
namespace Sollavo.ServerHost.Client.BackupRestore
{
    public enum BackupStatus
    {
        Pending = 0,
        InProgress = 1,
        Completed = 2,
        Failed = 3,
        Cancelled = 4,
        Skipped = 5
    }
}
