/*
 * Converts objects to and from UTF-8 JSON bytes with Json.NET's default settings, decoding the
 * bytes to text before deserializing into the requested target type.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Sollavo.Core.Data.Accessor;

namespace Sollavo.ServerHost.Client
{
    public class JsonDataSerializer : IDataSerializer
    {
        public object Deserialize(byte[] bytes, Type targetType, string id = null)
        {
            var text = Encoding.UTF8.GetString(bytes);
            return JsonConvert.DeserializeObject(text, targetType);
        }

        public byte[] Serialize(object obj)
        {
            var text = JsonConvert.SerializeObject(obj);
            return Encoding.UTF8.GetBytes(text);
        }
    }
}
