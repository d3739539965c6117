/*
 * Records one restore job and the backup it restores. ServerBackupService stamps the submit time,
 * stores the record and streams reloads of it until Status reaches a final value.
 */
using System;
using System.Collections.Generic;

namespace Sollavo.ServerHost.Client.BackupRestore
{
    public class RestoreManifest : Core.IIdentifiable<string>
    {
        public RestoreManifest(string backupId, string backupName, string backupDescription)
        {
            BackupId = backupId;
            BackupName = backupName;
            BackupDescription = backupDescription;

            // Log starts empty so entries can be appended without a null check.
            Log = new List<KeyValuePair<DateTimeOffset, string>>();
        }

        public string Id { get; set; }

        public string BackupId { get; set; }

        public string BackupName { get; set; }

        public string BackupDescription { get; set; }

        public DateTimeOffset? SubmittedTimestamp { get; set; }

        public DateTimeOffset? CompletedTimestamp { get; set; }

        public RestoreStatus Status { get; set; }

        public IList<KeyValuePair<DateTimeOffset, string>> Log { get; set; }

        /// <summary>
        /// Copies the backup's id, name and description. The restore's own Id stays unset, and
        /// Status starts as Pending because that is the enum's zero value.
        /// </summary>
        public static RestoreManifest FromBackup(BackupManifest backup)
        {
            if (backup == null)
                throw new ArgumentNullException("backup", "backup is null.");
            return new RestoreManifest(backup.Id, backup.Name, backup.Description);
        }
    }
}
