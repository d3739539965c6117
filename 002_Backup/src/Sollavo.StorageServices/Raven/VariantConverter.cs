/*
 * A Json.NET converter for Variant. It writes the wrapped object as plain JSON, except byte
 * arrays, which go inside a {"Bytes": ...} object. Reading maps arrays to Variant lists, and
 * objects to byte, app-defined or enhanced Variants. Round-trip date strings become DateTime and
 * GUID strings become Guid, while integers become int.
 */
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
            // Only Variants reach here, because CanConvert limits the converter to Variant types.
            object value = ((Variant)o).AsObject;
            if (value is byte[])
            {
                writer.WriteStartObject();
                writer.WritePropertyName("Bytes");
                serializer.Serialize(writer, value);
                writer.WriteEndObject();
            }
            else
            {
                serializer.Serialize(writer, value);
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
            var value = reader.Value;
            var s = value as string;
            if (s != null)
            {
                DateTime time;
                // The date format is tried before GUID; a string matching neither stays a string.
                if (DateTime.TryParseExact(s, "o", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                {
                    value = time;
                }
                else if (Guid.TryParse(s, out guid))
                {
                    value = guid;
                }
            }
            else if (value is long)
            {
                // Json.NET reports every JSON integer as long, so it is narrowed to int.
                // Floating-point numbers pass through unchanged.
                value = (int) ((long) value);
            }
            return Variant.CreateFromObject(value);
        }

        static object ReadComplexVariant(JsonReader reader, JsonSerializer serializer)
        {
            // Entered on StartObject; this Read moves onto the first property name, or onto
            // EndObject for {}, which ends the loop at once.
            reader.Read();
            Variant value = null;
            Variant extraData = null;
            int? appTypeNum = null;
            while (reader.TokenType == JsonToken.PropertyName)
            {
                if ((reader.Value as string) == "Bytes")
                {
                    reader.Read();
                    Variant bytes = Variant.Create(serializer.Deserialize<byte[]>(reader));
                    // Moves onto the object's EndObject so the reader finishes on the object's
                    // last token before returning.
                    reader.Read();
                    return bytes;
                }
                if ((reader.Value as string) == "Value")
                {
                    reader.Read();
                    value = serializer.Deserialize<Variant>(reader);
                }
                else if ((reader.Value as string) == "ExtraData")
                {
                    reader.Read();
                    extraData = serializer.Deserialize<Variant>(reader);
                }
                else if ((reader.Value as string) == "AppTypeNum")
                {
                    reader.Read();
                    // The value is expected to be a JSON integer, which Json.NET reports as long.
                    appTypeNum = (int) ((long) reader.Value);
                }
                else
                {
                    reader.Read();
                }
                // After each value, this Read moves to the next property name or to EndObject,
                // which stops the loop.
                reader.Read();
            }
            // With AppTypeNum present, an app-defined value is built and ExtraData is ignored;
            // otherwise an enhanced value is built. Value or ExtraData stays null when its
            // property is absent.
            return appTypeNum.HasValue ? Variant.CreateAppDefinedValue(appTypeNum.Value, value) : Variant.CreateEnhancedValue(value, extraData);
        }

        public override bool CanConvert(Type type)
        {
            // Accepts Variant and any type derived from it.
            return typeof (Variant).IsAssignableFrom(type);
        }
    }
}
