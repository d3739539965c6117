/*
 * Defines the PreferenceType key and tests whether a value's key is marked as an application
 * preference.
 */
namespace Sollavo.Core.Metadata
{
    public static class PreferenceMetadata
    {
        public static readonly MetadataKey Type = new MetadataKey { Name = "PreferenceType", IntrinsicType = typeof(string) };

        public static bool IsApplicationPreference(IMetadataValue value)
        {
            return value.Key.Metadata[Type].AsString == "Application";
        }
    }
}
