using System;
using Sollavo.Core.Identity;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.Runtime.Structure.Forms.Common;

namespace Sollavo.StorageServices.Backup
{
	// The database document of a return: FormsetDescriptors/{guid}.
	public class FormsetDescriptor : IFormsetDescriptor
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public DateTimeOffset? SavedLast { get; set; }

		/// <summary>
		/// Throws unless the id is the prefix followed by a guid; the prefix length is skipped
		/// without checking its text.
		/// </summary>
		FormsetId IDescriptor<FormsetId>.Id
		{
			get { return new FormsetId(Guid.Parse(Id.Substring("FormsetDescriptors/".Length))); }
		}
	}
}
