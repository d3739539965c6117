using Sollavo.Core.Metadata;
using System;
using System.Collections.Generic;
using Sollavo.Core.Values;

namespace Sollavo.StorageServices
{
    /// <summary>
    /// A class used to provide a lightweight mechanism for storing machine specific settings.
    /// </summary>
    /// <remarks>
    /// <para>The intended purpose of the <see cref="MachinePreferences"/> class is to provide a mechanism whereby
    /// a plugin can easily store information unique to an individual client machine in the database
    /// and then retrieve that information at a later time, when needed.  This is different from a
    /// <see cref="IUserPreference"/> instance in that the <see cref="IUserPreference"/> is intended
    /// as a way to track information unique to the current user while grouping it by editor.
    /// Sometimes, however, the information present in the <see cref="IUserPreference"/> is specific
    /// to the machine on which the operations are being run, so then there needs to be a distinction
    /// between the two pools of config data.  With the <see cref="MachinePreferences"/>, you are guaranteed
    /// to retrieve server settings and global settings that pertain only to the current machine.
    /// </para>
    /// </remarks>
    public static class MachinePreferences
    {
        // NOTE:  Every metadata key in this class must be defined with the PersistValue property as TRUE.  That defines
        // the value as persistable in the database and gives each MetadataKey the ability to track its values in the
        // database.
        
        /// <summary>
        /// The last backup paths
        /// </summary>
        public static readonly MetadataKey LastBackupPaths = new MetadataKey {
            Name = "LastBackupPaths", 
            PersistValue = true,
            IntrinsicType = typeof(Dictionary<string, DateTime>), 
            Metadata = 
            { 
                { PreferenceMetadata.Type, "Machine" }
            }
        };
    }

}
