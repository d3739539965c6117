/*
 * Holds the shared, persisted string key named "Name".
 */
namespace Sollavo.Core.Metadata
{
    public static class StandardMetadataTypes
    {
        public static readonly MetadataKey Name = new MetadataKey { Name = "Name", PersistValue = true, IntrinsicType = typeof(string) };
    }
}
