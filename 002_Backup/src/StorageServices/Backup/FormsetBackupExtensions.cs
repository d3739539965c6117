using System;
using System.Collections.Generic;
using System.Linq;
using Sollavo.Core.Data;
using Sollavo.Core.Document;
using Sollavo.ServerHost.Client.BackupRestore;
using Sollavo.StorageServices.Backup.ViewModels;
using Sollavo.StorageServices.Document;

namespace Sollavo.StorageServices.Backup
{
	public static class FormsetBackupExtensions
	{
		// A return is locked under its guid while it is open.
		public static IEnumerable<BackupFormsetItemViewModel> GetStaleFormsets(this IDatabase database, TimeSpan staleAfter)
		{
			using (var session = database.OpenSession())
			{
				var lastBackups = session.Query<BackupManifest>()
					.Where(m => m.Status == BackupStatus.Completed)
					.ToList()
					.SelectMany(m => m.BackupDocuments.Select(id => new { id, m.SubmittedTimestamp }))
					.GroupBy(b => b.id, b => b.SubmittedTimestamp)
					.ToDictionary(g => g.Key, g => g.Max());
				var formsets = session.Query<FormsetDescriptor>().ToList();
				var locks = session.Load<Lock>(formsets.Select(f => "Locks/" + f.Id.Substring("FormsetDescriptors/".Length)));
				var userKey = DocumentStorage.UserKey;

				return formsets
					.Select((f, i) =>
					{
						DateTimeOffset? backedUp;
						lastBackups.TryGetValue(f.Id, out backedUp);
						return new BackupFormsetItemViewModel(f.Id, f.Name, f.SavedLast, backedUp, locks[i], userKey);
					})
					.Where(f => f.BackupSavedLast == null || f.SavedLast - f.BackupSavedLast > staleAfter)
					.ToList();
			}
		}
	}
}
