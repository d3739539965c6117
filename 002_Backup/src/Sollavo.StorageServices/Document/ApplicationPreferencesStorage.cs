/*
 * Saves preferences under the "__Application" key, keeping only application preferences that are
 * not dev-mode values.
 */
using System.Collections.Generic;
using System.Linq;
using Sollavo.Core.Data;
using Sollavo.Core.Document;
using Sollavo.Core.Metadata;
using Sollavo.Core.Preferences;

namespace Sollavo.StorageServices.Document
{
    public class ApplicationPreferencesStorage : DatabasePreferencesStorage
    {
        public ApplicationPreferencesStorage(IDatabase database) : base(database, "__Application")
        {
        }

		public override void Save(IEnumerable<IMetadataValue> metadata)
		{
			// Dev-mode values and non-application preferences are dropped before the base save.
			metadata = metadata.Where(mv => !DevModeMetadata.GetIsDevMode(mv) && PreferenceMetadata.IsApplicationPreference(mv));

			base.Save(metadata);
		}
    }
}
