/*
 * Makes Json.NET write IMetadata and Variant values through MetadataConverter and
 * VariantConverter. ResolveContract checks each TypeMap converter before it falls back to the
 * default resolution.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using Sollavo.Core.Metadata;
using System.Collections.Generic;
using Sollavo.Core.Values;

namespace Sollavo.StorageServices.Raven
{
    public class DictionaryContractResolver : DefaultContractResolver
    {
        public DictionaryContractResolver()
        {
            TypeMap = new Dictionary<Type, JsonConverter>
            {
                {typeof (IMetadata), new MetadataConverter() },
                {typeof (Variant), new VariantConverter() }
            };
        }

        public Dictionary<Type, JsonConverter> TypeMap { get; private set; }

        public override JsonContract ResolveContract(Type type)
        {
            // The first converter whose CanConvert accepts the type wins. DynamicMetadata is
            // refused by MetadataConverter, so it reaches base.ResolveContract. A new contract is
            // built on every call.
            foreach (var pair in TypeMap)
            {
                if (pair.Value.CanConvert(type))
                {
                    return new JsonObjectContract(type) { Converter = pair.Value };
                }
            }
            
            return base.ResolveContract(type);
        }
    }
}
