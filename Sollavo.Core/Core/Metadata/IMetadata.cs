/*
 * Enumerable set of metadata values, with lookup of a single value by key.
 */
using System.Collections.Generic;

namespace Sollavo.Core.Metadata
{
    public interface IMetadata : IEnumerable<IMetadataValue>
    {
        IMetadataValue GetMetadataValue(MetadataKey key);
    }
}
