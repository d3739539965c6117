/*
 * MEF metadata attribute that exposes TargetType through IDataSerializerMetadata. Imports can then
 * choose a serializer by the type it handles.
 */
using System;
using System.ComponentModel.Composition;

namespace Sollavo.Core.Data.Accessor
{
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public class DataSerializerAttribute : Attribute, IDataSerializerMetadata
    {
        public DataSerializerAttribute(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; private set; }
    }
}
