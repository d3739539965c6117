using System;
using System.Globalization;
using Newtonsoft.Json;
using Sollavo.Core.Values;

namespace Sollavo.StorageServices.Raven
{
    public class VariantConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object o, JsonSerializer serializer)
        {
            object obj2 = ((Variant)o).AsObject;
            if (obj2 is byte[])
            {
                writer.WriteStartObject();
                writer.WritePropertyName("Bytes");
                serializer.Serialize(writer, obj2);
                writer.WriteEndObject();
            }
            else
            {
                serializer.Serialize(writer, obj2);
            }
        }

        public override object ReadJson(JsonReader reader, Type type, object o, JsonSerializer serializer)
        {
            Guid guid;
            if (reader.TokenType == JsonToken.StartArray)
            {
                return Variant.Create(serializer.Deserialize<Variant[]>(reader));
            }

            if (reader.TokenType == JsonToken.StartObject)
            {
                return ReadComplexVariant(reader, serializer);
            }
            var str = reader.Value;
            var s = str as string;
            if (s != null)
            {
                DateTime time;
                if (DateTime.TryParseExact(s, "o", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                {
                    str = time;
                }
                else if (Guid.TryParse(s, out guid))
                {
                    str = guid;
                }
            }
            else if (str is long)
            {
                str = (int) ((long) str);
            }
            return Variant.CreateFromObject(str);
        }

        static object ReadComplexVariant(JsonReader reader, JsonSerializer serializer)
        {
            reader.Read();
            Variant variant = null;
            Variant variant2 = null;
            int? nullable = null;
            while (reader.TokenType == JsonToken.PropertyName)
            {
                if ((reader.Value as string) == "Bytes")
                {
                    reader.Read();
                    Variant variant3 = Variant.Create(serializer.Deserialize<byte[]>(reader));
                    reader.Read();
                    return variant3;
                }
                if ((reader.Value as string) == "Value")
                {
                    reader.Read();
                    variant = serializer.Deserialize<Variant>(reader);
                }
                else if ((reader.Value as string) == "ExtraData")
                {
                    reader.Read();
                    variant2 = serializer.Deserialize<Variant>(reader);
                }
                else if ((reader.Value as string) == "AppTypeNum")
                {
                    reader.Read();
                    nullable = (int) ((long) reader.Value);
                }
                else
                {
                    reader.Read();
                }
                reader.Read();
            }
            return nullable.HasValue ? Variant.CreateAppDefinedValue(nullable.Value, variant) : Variant.CreateEnhancedValue(variant, variant2);
        }

        public override bool CanConvert(Type type)
        {
            return typeof (Variant).IsAssignableFrom(type);
        }
    }
}
