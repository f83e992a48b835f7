using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using DraroVia.Common.Data.Model;
using DraroVia.DTO;

namespace DraroVia.Common.Log.Internal
{
    /// <summary>
    /// Contract resolver that serializes all public members of DTO and model types (not only their data members).
    /// </summary>
    internal sealed class DtoContractResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            // OptOut serializes every public member not marked JsonIgnore, even on DataContract
            // types. Derived types are included, and other types keep the caller's mode.
            bool isDto = typeof(DtoBase).IsAssignableFrom(type) || typeof(ModelBase).IsAssignableFrom(type);
            return base.CreateProperties(type, isDto ? MemberSerialization.OptOut : memberSerialization);
        }
    }
}
