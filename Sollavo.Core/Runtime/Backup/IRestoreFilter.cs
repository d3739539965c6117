/*
 * Contract that maps a sequence of descriptors to a filtered sequence.
 */
using System.Collections.Generic;

namespace Sollavo.Runtime.Backup
{
    public interface IRestoreFilter<TDescriptor, TId>
    {
        IEnumerable<TDescriptor> Filter(IEnumerable<TDescriptor> descriptors);
    }
}
