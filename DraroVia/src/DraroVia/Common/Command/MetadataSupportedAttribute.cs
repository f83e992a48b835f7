/*
 * An attribute that can carry an IMetadataSupported converter, plus a generic base converter. The
 * converter stores an object as one pair: its binary-serialized bytes in Base64 under a key that
 * defaults to the full name of T. CreateObjectByMetadata reverses this by looking up the same key,
 * so writer and reader must use the same key selector.
 */
using DraroVia.Utils.Serialization;
using System;
using System.Collections.Generic;

namespace DraroVia.Common.Command
{
    public class MetadataSupportedAttribute : Attribute
    {
        /// <summary>
        /// Null when the parameterless constructor is used, or when the given type does not
        /// implement IMetadataSupported.
        /// </summary>
        public readonly IMetadataSupported MetadataObjConverter = null;

        public MetadataSupportedAttribute()
        {

        }

		public MetadataSupportedAttribute(Type metadataObjConverterType)
        {
			// Activator.CreateInstance is called with no arguments, so the type needs a public
			// parameterless constructor.
			MetadataObjConverter = Activator.CreateInstance(metadataObjConverterType) as IMetadataSupported;
        }
    }

    public class MetadataSupportedBase<T> : IMetadataSupported
    {
        /// <summary>
        /// Called on every read and write to get the dictionary key.
        /// </summary>
        private Func<string> GetKey = null;

        public MetadataSupportedBase()
        {
            GetKey = DefaultKeySelector;
        }

        public MetadataSupportedBase(Func<string> keySelector)
        {
			// A null selector falls back to the full name of T.
			GetKey = (keySelector is null) ? DefaultKeySelector : keySelector;
		}

        private string DefaultKeySelector()
        { 
            return typeof(T).FullName;
		}

		public virtual IReadOnlyDictionary<string, string> GetObjectMetadata(object obj)
		{
            // A null object gives an empty map, which CreateObjectByMetadata turns back into
            // default(T).
            if (obj is null)
		        return new Dictionary<string, string>();

            var bytes = BinarySerializationHelper.ObjectToByteArray(obj);
            var keyName = GetKey();
			var valueString = Convert.ToBase64String(bytes);

			return new Dictionary<string, string>() { { keyName, valueString } };

		}

		/// <summary>
		/// Returns default(T) when the map is null, lacks the key or holds an empty value; a value
		/// that is not valid Base64 throws FormatException.
		/// </summary>
		public virtual T CreateObjectByMetadata(IReadOnlyDictionary<string, string> metadata)
        {
            if (metadata != null)
            {
				var keyName = GetKey();
				string keyValue = string.Empty;
				if (metadata.TryGetValue(keyName, out keyValue))
				{
					if (!string.IsNullOrEmpty(keyValue))
					{
						var bytes = Convert.FromBase64String(keyValue);
						return BinarySerializationHelper.ByteArrayToObject<T>(bytes);
					}
				}
			}
			return default(T);
		}

		/// <summary>
		/// Explicit implementation, so the interface returns object while the public method stays
		/// typed as T.
		/// </summary>
		object IMetadataSupported.CreateObjectByMetadata(IReadOnlyDictionary<string, string> metadata)
		{
            return CreateObjectByMetadata(metadata);
		}
	}
}
