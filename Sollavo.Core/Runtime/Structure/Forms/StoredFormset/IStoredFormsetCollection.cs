/*
 * Enumerable set of stored formsets. It adds lookup by FormsetId and a Store method that persists
 * data under a descriptor's id and name.
 */
using System.Collections.Generic;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.Runtime.Structure.Forms.Common;
using Sollavo.Runtime.Structure.Forms.Data;

namespace Sollavo.Runtime.Structure.Forms.StoredFormset
{
    public interface IStoredFormsetCollection : IEnumerable<IStoredFormset>
    {
        IStoredFormset GetItem(FormsetId id);

        void Store(IFormsetDescriptor descriptor, IFormsetData formsetData);
    }
}
