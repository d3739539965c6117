/*
 * One metadata entry: its fixed key and its read-write Variant value.
 */
using Sollavo.Core.Values;

namespace Sollavo.Core.Metadata
{
    public interface IMetadataValue
    {
        MetadataKey Key { get; }

        Variant Value { get; set; }
    }
}
