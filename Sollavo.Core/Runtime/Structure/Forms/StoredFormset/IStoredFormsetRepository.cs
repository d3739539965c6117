/*
 * Repository that exposes the collection of stored formsets.
 */
namespace Sollavo.Runtime.Structure.Forms.StoredFormset
{
    public interface IStoredFormsetRepository
    {
        IStoredFormsetCollection StoredFormsets { get; }
    }
}
