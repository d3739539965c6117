/*
 * Gives access to the factory that loads formset data from streams and to the stored-formset
 * repository.
 */
using Sollavo.Runtime.Structure.Forms.Data;
using Sollavo.Runtime.Structure.Forms.StoredFormset;

namespace Sollavo.Runtime.Structure.Forms.Client
{
    public interface IFormsetEnvironment
    {
        IFormsetDataFactory FormsetDataFactory { get; }
        IStoredFormsetRepository StoredFormsetRepository { get; }
    }
}
