/*
 * Extends a named parameter with a type name and a description. The inherited Equals and
 * GetHashCode compare only Name and Value, so these two fields do not affect equality.
 */
using System;
using System.Runtime.Serialization;

namespace DraroVia.Common.DTO
{
    [Serializable]
    [DataContract]
    public class DtoParameterDescriptor: DtoNamedParameter
    {
        public DtoParameterDescriptor()
                :base()
        {
        }                        

        [DataMember]
        public string ValueType { get; set; }

        [DataMember]
        public string Description { get; set; }
    }
}
