using System;
using Newtonsoft.Json;

namespace DraroVia.Common.Storage
{
    /// <summary>
    /// Reads and writes one object, serialized as JSON, under its uid in a <see cref="IPersistStorage"/>.
    /// </summary>
    public class JsonObjectDataProvider<T> where T : class
    {
        private readonly IPersistStorage _storage;
        private readonly string _objUid;
        private readonly Func<string, T> _defaultObjectFactory;

        /// <summary>
        /// The uid is kept as given, null included, and is passed to the factory when nothing is
        /// stored under it.
        /// </summary>
        public JsonObjectDataProvider(IPersistStorage storage, string objUid, Func<string, T> defaultObjectFactory = null)
        {
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
            _objUid = objUid;
            _defaultObjectFactory = defaultObjectFactory;
        }

        /// <summary>
        /// Returns the stored object, or the default object (null without a factory) if none is stored.
        /// </summary>
        public T GetObject()
        {
            var json = _storage.ReadObject(_objUid);
            // Only a missing entry (null) yields the default object. Stored text "null"
            // deserializes to null without calling the factory.
            return json == null ? _defaultObjectFactory?.Invoke(_objUid) : JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// The whole object is serialized and replaces whatever was stored under the uid.
        /// </summary>
        public void SetObject(T obj)
        {
            _storage.WriteObject(_objUid, JsonConvert.SerializeObject(obj));
        }
    }
}
