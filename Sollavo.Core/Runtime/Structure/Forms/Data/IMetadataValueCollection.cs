/*
 * Looks up a single metadata value by its MetadataKey.
 */
using Sollavo.Core.Metadata;

namespace Sollavo.Runtime.Structure.Forms.Data
{
    public interface IMetadataValueCollection
    {
        IMetadataValue GetItem(MetadataKey key);
    }
}
