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
		// Every return with its last completed backup; a return is locked under its guid while it is open.
		public static IList<BackupFormsetItemViewModel> GetFormsets(this IDatabase database, Func<IEnumerable<string>, IEnumerable<Lock>> getLocks)
		{
			using (var session = database.OpenSession())
			{
				// Maps each document id to the newest submission time among completed manifests
				// that contain it. The grouping runs in memory after the query is fetched.
				var lastBackups = session.Query<BackupManifest>()
					.Where(m => m.Status == BackupStatus.Completed)
					.ToList()
					.SelectMany(m => m.BackupDocuments.Select(id => new { id, m.SubmittedTimestamp }))
					.GroupBy(b => b.id, b => b.SubmittedTimestamp)
					.ToDictionary(g => g.Key, g => g.Max());
				var formsets = session.Query<FormsetDescriptor>().ToList();
				// Locks are requested by bare guid in formset order. locks[i] relies on getLocks
				// returning exactly one entry per id, in that order.
				var locks = getLocks(formsets.Select(f => f.Id.Substring("FormsetDescriptors/".Length))).ToList();
				var userKey = DocumentStorage.UserKey;

				return formsets
					.Select((f, i) =>
					{
						DateTimeOffset? backedUp;
						// Stays null for a return that was never in a completed backup.
						lastBackups.TryGetValue(f.Id, out backedUp);
						return new BackupFormsetItemViewModel(f.Id, f.Name, f.SavedLast, backedUp, locks[i], userKey);
					})
					.ToList();
			}
		}

		/// <summary>
		/// Stale means never backed up, or saved more than staleAfter after the last backup. A null
		/// SavedLast makes the comparison false, so that return is not stale.
		/// </summary>
		public static IEnumerable<BackupFormsetItemViewModel> GetStaleFormsets(this IDatabase database, TimeSpan staleAfter)
		{
			return database
				.GetFormsets(guids =>
				{
					using (var session = database.OpenSession())
					{
						// Loading by many ids yields one result per id in input order, null where
						// no lock exists.
						return session.Load<Lock>(guids.Select(guid => "Locks/" + guid));
					}
				})
				.Where(f => f.BackupSavedLast == null || f.SavedLast - f.BackupSavedLast > staleAfter)
				.ToList();
		}
	}
}
