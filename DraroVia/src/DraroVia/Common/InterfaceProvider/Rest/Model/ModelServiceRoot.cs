/*
 * Service root document for the REST interface. It inherits the id, name and OData fields and adds
 * protocol version, version and build strings.
 */
namespace DraroVia.Common.InterfaceProvider.Rest.Model
{
    using System;
    using System.Runtime.Serialization;
    using DraroVia.Common.Data.Model;


    [DataContract]
    public class ModelServiceRoot : ModelObject
    {
        /// <summary>
        /// With no Name given, the contract member name is the property name ProtocolVersion.
        /// </summary>
        [DataMember]
        public string ProtocolVersion { get; set; }


        [DataMember(Name = "version")]
        public string Version { get; set; }


        [DataMember(Name = "build")]
        public string Build { get; set; }
    }
}
