using System.Collections.Generic;
using Sollavo.Core;
using Sollavo.Core.Metadata;
using Sollavo.Core.Preferences;
using Sollavo.StorageServices.Backup.UI;

namespace Sollavo.StorageServices
{
    /// <summary>
    /// MetadataConverter writes only keys with PersistValue set, so a key declared here without it
    /// would never be saved.
    /// </summary>
    public static class UserPreferences
    {
        // NOTE:  Every metadata key in this class must be defined with the PersistValue property as TRUE.  That defines
        // the value as persistable in the database and gives each MetadataKey the ability to track its values in the
        // database.

        [Preference(Group = "Backup and Files", Rank = 2.0, UIEditorType = typeof(BackupAndFilesPreferencesEditor))]
        public static readonly MetadataKey BackupAndFilesSettings = new MetadataKey
        {
            Name = "BackupAndFilesSettings",
            PersistValue = true,
            IntrinsicType = typeof(IEnumerable<string>),
            Metadata =
            {
                { PreferenceMetadata.Type, "BackupAndFiles"}
            }
        };

    }
}
