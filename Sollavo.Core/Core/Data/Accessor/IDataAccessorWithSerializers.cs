/*
 * Marker interface that adds no members to IDataAccessor.
 */
namespace Sollavo.Core.Data.Accessor
{
    public interface IDataAccessorWithSerializers : IDataAccessor
    {
    }
}
