/*
 * Describes a plugin by name, description and whether it is initialized. Name and Description
 * start as empty strings, not null.
 */
using DraroVia.DTO;
using System;
using System.Runtime.Serialization;

namespace DraroVia.Common.DTO
{
    [Serializable]
    [DataContract]
    public class DtoPlugin: DtoBase
    {
        [DataMember]
        public bool Initialized { get; set; }

        [DataMember]
        public string Name { get; set; } = string.Empty;

        [DataMember]
        public string Description { get; set; } = string.Empty;
        
    }
}
