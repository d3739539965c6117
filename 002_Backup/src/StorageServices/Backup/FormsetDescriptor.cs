using System;

namespace Sollavo.StorageServices.Backup
{
	// The database document of a return: FormsetDescriptors/{guid}.
	public class FormsetDescriptor
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public DateTimeOffset? SavedLast { get; set; }
	}
}
