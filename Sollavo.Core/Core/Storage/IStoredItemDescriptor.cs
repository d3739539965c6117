/*
 * Descriptor whose Id is a Variant and which exposes its metadata.
 */
using Sollavo.Core.Identity;
using Sollavo.Core.Metadata;
using Sollavo.Core.Values;

namespace Sollavo.Core.Storage
{
    public interface IStoredItemDescriptor : IDescriptor<Variant>
    {
        IMetadata Metadata { get; }
    }
}
