/*
 * Exposes the inherited ReversableDataConverter conversion as a restore filter, so filtering a
 * descriptor sequence just runs Convert over it and returns the result.
 */
using Sollavo.Core.Storage;
using System;
using System.Collections.Generic;

namespace Sollavo.StorageServices.Export
{
    using Sollavo.Core.Storage;
    using Sollavo.Core.Values;
    using Sollavo.Runtime.Backup;

    public class DescriptorRestoreFilter :
        ReversableDataConverter<IEnumerable<IStoredItemDescriptor>>, IRestoreFilter<IStoredItemDescriptor, Variant>
    {
        public IEnumerable<IStoredItemDescriptor> Filter(IEnumerable<IStoredItemDescriptor> descriptors)
        {
            return Convert(descriptors);
        }
    }
}
