/*
 * Contract for any object exposing a read-only Id of type T.
 */
namespace Sollavo.Core
{
    public interface IIdentifiable<T>
    {
        T Id { get; }
    }
}
