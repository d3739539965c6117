using Newtonsoft.Json;
using Sollavo.Core;
using Sollavo.Core.Metadata;
using Sollavo.Core.Storage;
using Sollavo.Core.Values;
using System;

namespace Sollavo.StorageServices.Raven
{
    /// <summary>
    /// A JSON converter class for serializing <see cref="IMetadata"/> instances.
    /// </summary>
    public class MetadataConverter : JsonConverter
    {
        /// <summary>
        /// Writes the JSON representation of the object.
        /// </summary>
        /// <param name="writer">The <see cref="T:Newtonsoft.Json.JsonWriter"/> to write to.</param>
        /// <param name="o">The value.</param>
        /// <param name="serializer">The calling serializer.</param>
        public override void WriteJson(JsonWriter writer, object o, JsonSerializer serializer)
        {
            // Both null and a value that is not IMetadata are written as JSON null.
            var metadata = o as IMetadata;

            if (metadata == null)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteStartObject();

            foreach (var association in metadata)
            {
                // Only keys marked PersistValue with a non-empty value are written, so empty
                // values are dropped on save and are absent when read back.
                if (association.Key.PersistValue && !association.Value.IsEmpty)
                {
                    writer.WritePropertyName(association.Key.Name);
                    serializer.Serialize(writer, association.Value);
                }
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Reads the JSON representation of the object.
        /// </summary>
        /// <param name="reader">The <see cref="T:Newtonsoft.Json.JsonReader"/> to read from.</param>
        /// <param name="type">Type of the object.</param>
        /// <param name="o">The existing value of object being read.</param>
        /// <param name="serializer">The calling serializer.</param>
        /// <returns>The object value.</returns>
        public override object ReadJson(JsonReader reader, Type type, object o, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // Start reading...
            reader.Read();
            var metadata = new DictionaryMetadata();

            // First, build the metadata keys for the dict.
            while (reader.TokenType == JsonToken.PropertyName)
            {
                // Names not yet in the registry are added as keys of type object.
                var key = MetadataKeyRegistry.LookupOrAddMetadataKey<object>(reader.Value as string);

                // Move to the next token, this will be the actual value
                reader.Read();

                var value = serializer.Deserialize<Variant>(reader);

                // A stored string whose text is exactly "Empty" comes back as Variant.Empty rather
                // than as that string.
                if (value.IsString && value.AsString == "Empty")
                {
                    metadata[key] =  Variant.Empty;
                }
                else
                {
                    metadata[key] = value;
                }
                
                // Move to the next token...should be the next property name or the end object token
                reader.Read();
            }
            
            // The reader is left on EndObject, as Json.NET expects of a converter. The result is
            // always a DictionaryMetadata, whatever type was requested.
            return metadata;
        }

        /// <summary>
        /// Determines whether this instance can convert the specified object type.
        /// </summary>
        /// <param name="type">Type of the object.</param>
        /// <returns>
        /// Returns true if this instance can convert the specified object type; otherwise, false.
        /// </returns>
        public override bool CanConvert(Type type)
        {
            // DynamicMetadata is excluded so it goes through normal serialization instead of this
            // converter.
            return typeof (IMetadata).IsAssignableFrom(type) && type != typeof (DynamicMetadata);
        }

    }
}
