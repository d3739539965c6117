/*
 * Describes one backup: its identity, name, description, submission time, status, the documents,
 * files and collections it covers, and a timestamped log. The constructor starts every list empty,
 * so code that builds a manifest can add to it without null checks. BackupCollection carries only
 * an item count.
 */
using System;
using System.Collections.Generic;

namespace Sollavo.ServerHost.Client.BackupRestore
{
    public class BackupManifest : Core.IIdentifiable<string>
    {
        public BackupManifest()
        {
            BackupDocuments = new List<string>();
            BackupFiles = new List<string>();
            BackupCollections = new List<BackupCollection>();
            BackupFileCollections = new List<BackupCollection>();

            // Each log entry pairs the time of an event with its message; entries keep the order
            // in which they were added.
            Log = new List<KeyValuePair<DateTimeOffset, string>>();
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public DateTimeOffset? SubmittedTimestamp { get; set; }

        public BackupStatus Status { get; set; }

        public ICollection<string> BackupDocuments { get; set; }

        public ICollection<string> BackupFiles { get; set; }

        public IList<BackupCollection> BackupCollections { get; set; }

        public IList<BackupCollection> BackupFileCollections { get; set; }

        public IList<KeyValuePair<DateTimeOffset, string>> Log { get; set; }
    }

    public class BackupCollection
    {
        public int Count { get; set; }
    }
}
