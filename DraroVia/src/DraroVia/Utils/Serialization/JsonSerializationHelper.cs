/*
 * Converts objects to and from JSON strings in two ways. Methods suffixed New delegate to
 * Json.NET, while ToJson and the FromJson overloads use DataContractJsonSerializer through an
 * in-memory stream. The two serializers honour different attributes and settings, so output of one
 * family may not round-trip through the other.
 */
using Newtonsoft.Json;

using System;
using System.IO;
using System.Runtime.Serialization.Json;


namespace DraroVia.Utils.Serialization
{
    public class JsonSerializationHelper
    {
        public static T FromJsonNew<T>(string jsonObjectToDeserialize)
        {
            return JsonConvert.DeserializeObject<T>(jsonObjectToDeserialize);
        }

        /// <summary>
        /// The target type is supplied at runtime, so the result must be cast by the caller.
        /// </summary>
        public static object FromJsonNew(string jsonObjectToDeserialize, Type t)
        {
            return JsonConvert.DeserializeObject(jsonObjectToDeserialize, t);
        }
        public static string ToJsonNew(object o)
        {
            return JsonConvert.SerializeObject(o);
        }
        public static string ToJson<T>(T objectToSerialize)
        {
            using (var ms = new MemoryStream())
            {
                var ser = new DataContractJsonSerializer(typeof(T));
                ser.WriteObject(ms, objectToSerialize);
                // Rewinding is required because writing leaves the position at the end, and
                // reading from there would return an empty string.
                ms.Position = 0;
                using (var reader = new StreamReader(ms)) return reader.ReadToEnd();
            }
        }
        public static T FromJson<T>(string jsonObjectToDeserialize)
        {
            using (var ms = new MemoryStream())
            {
                var ser = new DataContractJsonSerializer(typeof(T));
                using (var writer = new StreamWriter(ms))
                {
                    // Flush pushes the StreamWriter's buffered text into the MemoryStream; without
                    // it the stream could still be empty when the position is reset and read.
                    writer.Write(jsonObjectToDeserialize); writer.Flush();
                    ms.Position = 0; return (T)ser.ReadObject(ms);
                }
            }
        }
        public static object FromJson(string jsonObjectToDeserialize, Type t)
        {
            using (var ms = new MemoryStream())
            {
                var ser = new DataContractJsonSerializer(t);
                using (var writer = new StreamWriter(ms))
                {
                    writer.Write(jsonObjectToDeserialize); writer.Flush();
                    // Same flow as the generic overload, but with the type chosen at runtime and
                    // the result left uncast.
                    ms.Position = 0; return ser.ReadObject(ms);
                }
            }
        }
    }

}
