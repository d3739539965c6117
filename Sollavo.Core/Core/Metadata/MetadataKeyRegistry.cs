/*
 * Shares one MetadataKey per name across the process, created as persistent with T as its type.
 */
using System.Collections.Concurrent;

namespace Sollavo.Core.Metadata
{
    public static class MetadataKeyRegistry
    {
        private static readonly ConcurrentDictionary<string, MetadataKey> Keys = new ConcurrentDictionary<string, MetadataKey>();

        public static MetadataKey LookupOrAddMetadataKey<T>(string name)
        {
            // The first caller's T wins; a later call with another T gets the stored key
            // unchanged.
            return Keys.GetOrAdd(name, n => new MetadataKey { Name = n, PersistValue = true, IntrinsicType = typeof(T) });
        }
    }
}
