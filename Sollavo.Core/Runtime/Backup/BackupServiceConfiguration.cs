/*
 * Settings for a backup service: a version limit fixed at construction, plus two settable flags.
 */
namespace Sollavo.Runtime.Backup
{
    public class BackupServiceConfiguration
    {
        public BackupServiceConfiguration(int maxVersionCount)
        {
            MaxVersionCount = maxVersionCount;
        }

        public int MaxVersionCount { get; private set; }

        public bool UseVersionedId { get; set; }

        public bool SkipVersioningCheck { get; set; }
    }
}
