/*
 * Plain data carrier for a backup event: the service action, its result and event type, plus
 * process name, count, name and location.
 */
using System;
using Sollavo.Core;
using Sollavo.Runtime.Backup;

namespace Sollavo.StorageServices.Backup
{
	public class BackupEventArgs
	{
		public ServiceAction Action {get; set;}
		public Result<Object> Result {get; set;}
		public Type EventType {get; set;}
		public string ProcessName { get; set; }
		public int Count { get; set; }
		public string Name { get; set; }
		public string Location { get; set; }
	}
}
