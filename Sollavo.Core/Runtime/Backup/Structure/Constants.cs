/*
 * Shared string constants for the backup structure code.
 */
namespace Sollavo.Runtime.Backup.Structure
{
    public static class Constants
    {
        public const string Aggregate = "Aggregate";
        public const string ImportFormsets = "ExportFormsets";
    }
}
