/*
 * Restore job states; only Completed, Failed, Cancelled and Skipped are final, so Conficted is
 * not.
 */
namespace Sollavo.ServerHost.Client.BackupRestore
{
    public enum RestoreStatus
    {
        Pending = 0,
        InProgress = 1,
        Conficted = 2,
        Completed = 3,
        Failed = 4,
        Cancelled = 5,
        Skipped = 6
    }
}
