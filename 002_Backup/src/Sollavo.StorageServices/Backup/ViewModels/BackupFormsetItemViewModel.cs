/*
 * Wraps one formset in the backup list: it holds the id, the name and the save stamps in local
 * time, works out lock state and status text from an optional lock and the current user's key, and
 * builds the backup manifest for the formset. Items compare equal by Id.
 */
using Sollavo.Core.Document;
using Sollavo.ServerHost.Client.BackupRestore;

namespace Sollavo.StorageServices.Backup.ViewModels
{
	//Represents a formset available for backup
	public class BackupFormsetItemViewModel
	{
		private readonly Lock _formsetLock;
		private readonly string _userKey;

		public string Id { get; set; }

		public string Name { get; set; }

	    /// <summary>
	    /// Names the formset document and its data file, e.g. Id "FormsetDescriptors/abc" gives
	    /// file "FormsetData/{abc}"; the collection initializers add to the manifest's lists rather
	    /// than replace them.
	    /// </summary>
	    public BackupManifest ToBackupManifest()
	    {
	        var manifest = new BackupManifest
	        {
	            Name = Id,
	            Description = Name,
	            BackupDocuments = { Id },
	            BackupFiles = { Id.Replace("FormsetDescriptors/", "FormsetData/{") + "}" }
	        };

	        return manifest;
	    }

	    public BackupFormsetItemViewModel(string formsetId, string name, System.DateTimeOffset? savedLast, System.DateTimeOffset? backupSavedLast, Lock formsetLock, string userKey)
		{
			Id = formsetId;
			Name = name;
			SavedLast = savedLast?.ToLocalTime();
			BackupSavedLast = backupSavedLast?.ToLocalTime();
		    _formsetLock = formsetLock;
			_userKey = userKey;
	    }

	    public System.DateTimeOffset? SavedLast { get; set; }

	    public System.DateTimeOffset? BackupSavedLast { get; set; }

	    public bool CanBackup
	    {
	        get { return !IsLocked; }
	    }

	    /// <summary>
	    /// Any lock makes this true and CanBackup false, even a lock held by the current user.
	    /// </summary>
	    public bool IsLocked
	    {
            get { return _formsetLock != null; }
	    }

	    public string Details
	    {
	        get
	        {
	            // "Open" when _userKey holds the lock, the holder's name for another holder, and
	            // empty text when there is no lock.
	            return IsLocked ? _formsetLock.LockedBy.Equals(_userKey) ? "Open" : "Locked by " + _formsetLock.LockedBy : "";
	        }
	    }

	    public override int GetHashCode()
		{
			return Id != null ? Id.GetHashCode() : 0;
		}

		public override bool Equals(object obj)
		{
			if (obj == null) { return false; }
			if (GetType() != obj.GetType()) { return false; }
			var other = obj as BackupFormsetItemViewModel;
			// An item with a null Id equals nothing, not even itself, and its hash is 0.
			if (other.Id == null || Id == null) { return false; }
			return Id == other.Id;
		}
	}
}
