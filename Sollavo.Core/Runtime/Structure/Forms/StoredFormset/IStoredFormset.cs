/*
 * Stored formset: a descriptor whose data can be loaded on demand through LoadSecure.
 */
using Sollavo.Runtime.Structure.Forms.Common;
using Sollavo.Runtime.Structure.Forms.Data;

namespace Sollavo.Runtime.Structure.Forms.StoredFormset
{
    public interface IStoredFormset : IFormsetDescriptor
    {
        IFormsetData LoadSecure();
    }
}
