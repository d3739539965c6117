/*
 * Counts, per backup service, the items that need backing up or are available for restore, and
 * returns them as (service id, count) pairs. The services come from the imported
 * ItemServiceProvider: its BackupServices first, then its FormsetBackupServices, each filtered by
 * BackupServiceQueries.QueryInclusive against the requested names. The synchronous methods catch
 * any exception, log a warning and return an empty sequence, so an unset provider also gives an
 * empty result. The async variants run the matching synchronous method on a background task and
 * pass its result to the callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Gibraltar.Agent;
using Sollavo.Core;
using Sollavo.Core.Storage;
using Sollavo.Core.Values;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.Runtime.Structure.Forms.Common;

namespace Sollavo.StorageServices.Backup
{
	[Export(typeof(IBackupCountingService))]
	public class BackupCountingService : IBackupCountingService
	{
		public BackupCountingService() { }

		#region Properties

		[Import]
		public IItemBackupServiceProvider ItemServiceProvider { get; set; }
		#endregion

		#region Methods

		public IEnumerable<Tuple<string, int>> NeedsBackupCount(IList<string> serviceNames)
		{
			try
			{
				// A null or empty name list returns at once, without touching the provider.
				if (serviceNames == null || !serviceNames.Any())
				{
					return Enumerable.Empty<Tuple<string, int>>();
				}

				var backupItems = new List<Tuple<string, int>>();
				// Count() walks each service's NeedsBackingUp sequence in full. Tuples from the
				// two service lists are appended one after the other and are not merged by id.
				BackupServiceQueries.QueryInclusive(ItemServiceProvider.BackupServices, serviceNames)
						   .ForEach(svc => backupItems.Add(new Tuple<string, int>(svc.Id.AsString, svc.NeedsBackingUp.Count())));

				BackupServiceQueries.QueryInclusive(ItemServiceProvider.FormsetBackupServices, serviceNames)
						   .ForEach(svc => backupItems.Add(new Tuple<string, int>(svc.Id.AsString, svc.NeedsBackingUp.Count())));

				return backupItems;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "BackupCountingService", "NeedsBackupCount(serviceNames)", "Unable to get the available backup items with the following error: {0}".FormatWith(ex.Message));
				return Enumerable.Empty<Tuple<string, int>>();
			}
		}

		public void GetNeedsBackupCountAsync(IList<string> serviceNames, Action<IEnumerable<Tuple<string, int>>> callback)
		{
			// Null arguments return without ever calling the callback. An empty list still starts
			// the task, and the callback then receives an empty sequence.
			if (serviceNames == null || callback == null)
			{
				return;
			}

			// The task is not kept, so this method returns before counting finishes, and the
			// callback runs on a thread-pool thread.
			Task.Factory.StartNew(
					() =>
					{
						callback(this.NeedsBackupCount(serviceNames));
					});
		}

		public IEnumerable<Tuple<string, int>> AvailableForRestoreCount(IList<string> serviceNames)
		{
			try
			{
				if (serviceNames == null || !serviceNames.Any())
				{
					return Enumerable.Empty<Tuple<string, int>>();
				}

				var backupItems = new List<Tuple<string, int>>();
				BackupServiceQueries.QueryInclusive(ItemServiceProvider.BackupServices, serviceNames)
						   .ForEach(svc => backupItems.Add(new Tuple<string, int>(svc.Id.AsString, svc.AvailableForRestore.Count())));

				BackupServiceQueries.QueryInclusive(ItemServiceProvider.FormsetBackupServices, serviceNames)
						   .ForEach(svc => backupItems.Add(new Tuple<string, int>(svc.Id.AsString, svc.AvailableForRestore.Count())));
				return backupItems;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "BackupCountingService", "AvailableForRestoreCount(serviceNames)", "Unable to get the available restore items with the following error: {0}".FormatWith(ex.Message));
				return Enumerable.Empty<Tuple<string, int>>();
			}
		}

		public void GetAvailableForRestoreCountAsync(IList<string> serviceNames, Action<IEnumerable<Tuple<string, int>>> callback)
		{
			if (serviceNames == null || callback == null)
			{
				return;
			}
			Task.Factory.StartNew(
					() =>
					{
						callback(this.AvailableForRestoreCount(serviceNames));
					});
		}

		#endregion
	}
}
