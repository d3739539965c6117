/*
 * Cache of serialized data keyed by DataAccessAttribute. It saves bytes synchronously or as a
 * task, keeps an ETag per key, and loads through a given serializer and version.
 */
using System.Threading.Tasks;

namespace Sollavo.Core.Data.Accessor
{
    public interface IDataAccessorCache
    {
        Task SaveAsync(byte[] data, DataAccessAttribute attribute);

        void Save(byte[] data, DataAccessAttribute attribute);

        void SetETag(DataAccessAttribute attribute, string eTag);

        string GetETag(DataAccessAttribute attribute);

        T Load<T>(DataAccessAttribute attribute, IDataSerializer serializer, int version);

        void Delete(DataAccessAttribute attribute);
    }
}
