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

        public string ValueType { get; set; }

        public string Description { get; set; }
    }
}
