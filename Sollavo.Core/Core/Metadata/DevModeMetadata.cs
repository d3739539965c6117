/*
 * Defines a boolean DevMode key and reads it either from the metadata attached to a value's key or
 * from the preference metadata.
 */
using Sollavo.Core.Preferences;

namespace Sollavo.Core.Metadata
{
    public static class DevModeMetadata
    {
        public static readonly MetadataKey DevMode = new MetadataKey { Name = "DevMode", IntrinsicType = typeof(bool) };

        public static bool GetIsDevMode(IMetadataValue value)
        {
            // A key without the flag reads Empty, and Empty's AsBool is false.
            return value.Key.Metadata[DevMode].AsBool;
        }

        public static bool IsDevModeEnabled(PreferenceRepository preferences)
        {
            return preferences.Metadata[DevMode].AsBool;
        }
    }
}
