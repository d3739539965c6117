/*
 * Contract for a step that maps an input of type T to an output of type T.
 */
namespace Sollavo.Core.Storage
{
    public interface IOperation<T>
    {
        T Execute(T input);
    }
}
