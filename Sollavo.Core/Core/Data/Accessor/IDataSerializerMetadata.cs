/*
 * MEF metadata view that DataSerializerAttribute fills with the serializer's TargetType.
 */
using System;

namespace Sollavo.Core.Data.Accessor
{
    public interface IDataSerializerMetadata
    {
        Type TargetType { get; }
    }
}
