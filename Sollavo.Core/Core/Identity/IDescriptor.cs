/*
 * Contract for a descriptor exposing a read-only Id of type TId.
 */
namespace Sollavo.Core.Identity
{
    public interface IDescriptor<TId>
    {
        TId Id { get; }
    }
}
