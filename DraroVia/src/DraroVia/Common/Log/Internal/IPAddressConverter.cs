/*
 * Lets Json.NET write an IPAddress as its text form and read one back by parsing that text.
 */
using System;
using System.Net;
using Newtonsoft.Json;

namespace DraroVia.Common.Log.Internal
{
    internal sealed class IPAddressConverter : JsonConverter
    {
        /// <summary>
        /// Exact type comparison, so only values declared as IPAddress itself are matched.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IPAddress);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return IPAddress.Parse((string)reader.Value);
        }
    }
}
