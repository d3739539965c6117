/*
 * Holds a backup's path and date and converts them to and from a single "path?date" string.
 */
using System;
namespace Sollavo.ServerHost.Client.BackupRestore
{
	public class RestorableBackup
	{
		public string Path
		{
			get;
			private set;
		}
		public DateTimeOffset Date
		{
			get;
			private set;
		}
		public RestorableBackup(string path, DateTimeOffset date)
		{
			Path = path;
			Date = date;
		}
		public string Serialize()
		{
			return "{0}?{1}".FormatWith(Path, Date);
		}
		public static RestorableBackup Deserialize(string serialized)
		{
			// Splits at the first '?' into at most two parts; a missing '?' or a date that
			// DateTimeOffset cannot parse makes Deserialize return null.
			var parts = serialized.Split(new[] { '?' }, 2);
			if (parts.Length < 2)
			{
				return null;
			}
			DateTimeOffset date;
			if (!DateTimeOffset.TryParse(parts[1], out date))
			{
				return null;
			}
			return new RestorableBackup(parts[0], date);
		}
	}
}
