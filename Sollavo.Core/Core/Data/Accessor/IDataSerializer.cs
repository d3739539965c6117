/*
 * Converts objects to bytes and back. Deserialize is given the target type and the item's id.
 */
using System;

namespace Sollavo.Core.Data.Accessor
{
    public interface IDataSerializer
    {
        byte[] Serialize(object obj);

        object Deserialize(byte[] bytes, Type targetType, string id);
    }
}
