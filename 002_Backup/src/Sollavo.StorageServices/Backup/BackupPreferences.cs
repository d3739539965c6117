/*
 * Declares the persisted metadata keys for backup preferences: an application-level AutoBackup
 * flag shown in the Backup and Files group with a default of true, a user-level BackupSyncFolder
 * path, and integer page sizes for backup and restore.
 */
using Sollavo.Core;
using Sollavo.Core.Metadata;
using Sollavo.Core.Preferences;
using Sollavo.Core.Values;
using Sollavo.StorageServices.Backup.UI;

namespace Sollavo.StorageServices.Backup
{
	public class BackupPreferences
	{
		#region Constructors
		public BackupPreferences() {}
		#endregion

		#region Fields

		[Preference(
			 Group = @"Backup and Files",
			 Rank = 1,
			 UIEditorType = typeof (DefaultAutoBackupPreferences),
			 DefaultValue = true)]
		public static readonly MetadataKey AutoBackup = new MetadataKey
		{
			Name = "AutoBackup",
			PersistValue = true,
			IntrinsicType = typeof(bool),
			Metadata = { {PreferenceMetadata.Type, "Application"} }
		};

		/// <summary>
		/// Read by BackupModule to preselect the folder in the sync dialog. It is user-scoped,
		/// unlike AutoBackup.
		/// </summary>
		public static readonly MetadataKey BackupSyncFolder = new MetadataKey
		{
			Name = "BackupSyncFolder",
			PersistValue = true,
			IntrinsicType = typeof(string),
			Metadata = { { PreferenceMetadata.Type, "User" } }
		};

		public static readonly MetadataKey BackupPageSize = new MetadataKey
		{
			Name = "BackupReturns.PageSize",
			IntrinsicType = typeof(int),
			PersistValue = true
		};

		public static readonly MetadataKey RestorePageSize = new MetadataKey
		{
			Name = "RestoreReturns.PageSize",
			IntrinsicType = typeof(int),
			PersistValue = true
		};

		#endregion
	}
}
