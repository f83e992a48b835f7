using System.Text;
using Newtonsoft.Json;

namespace DraroVia.Utils.Serialization
{
    /// <summary>
    /// Object to bytes and back (JSON, as BinaryFormatter no longer exists; type names in the bytes are not followed).
    /// </summary>
    public static class BinarySerializationHelper
    {
        /// <summary>
        /// $id/$ref markers keep shared and cyclic references across a round trip. The serializing
        /// and deserializing sides must use the same settings.
        /// </summary>
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects
        };

        public static byte[] ObjectToByteArray(object obj)
        {
            return obj == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj, s_settings));
        }

        public static T ByteArrayToObject<T>(byte[] bytes)
        {
            // Null or empty bytes give default(T) instead of a parse error.
            return bytes == null || bytes.Length == 0
                ? default
                : JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes), s_settings);
        }
    }
}
