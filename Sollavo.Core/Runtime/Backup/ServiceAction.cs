/*
 * Actions and outcomes recorded for backup and restore items. Cancel is an alias that shares
 * Cancelled's value, so the two compare equal.
 */
namespace Sollavo.Runtime.Backup
{
    public enum ServiceAction
    {
        Write,
        Read,
        ReadMetadata,
        Export,
        Import,
        Full,
        Skipped,
        Failed,
        Cancelled,
        Cancel = Cancelled,
        FalseNegative,
        Replace_Skip,
        ModifyAll_ReplaceAll,
        Ignore_SkipAll,
        StopProcessing_CancelAll
    }
}
