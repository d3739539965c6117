/*
 * Converter whose base Convert returns its input unchanged; subclasses may override it.
 */
namespace Sollavo.Core.Storage
{
    public class ReversableDataConverter<T>
    {
        public virtual T Convert(T value)
        {
            return value;
        }
    }
}
