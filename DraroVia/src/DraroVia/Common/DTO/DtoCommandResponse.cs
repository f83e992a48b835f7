/*
 * Wraps a command's name, an arbitrary context object and a DtoBase response for data-contract and
 * XML serialization.
 */
using DraroVia.DTO;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace DraroVia.Common.DTO
{
    [DataContract]
    public class DtoCommandResponse : DtoBase
    {
        [DataMember]
        public string CommandName { get; set; }

        /// <summary>
        /// NotMapped keeps this object-typed member out of Entity Framework mapping, while
        /// DataMember still serializes it.
        /// </summary>
        [DataMember]
        [NotMapped]
        public object Context { get; set; }

        private DtoBase response;
        [DataMember]
        public DtoBase Response
        {
            get { return response; }
            set { response = value; }
        }

        /// <summary>
        /// XmlSerializer treats a bool named ResponseSpecified as the presence flag for Response,
        /// so a null Response is omitted from XML. XmlIgnore keeps the flag itself out of the
        /// output.
        /// </summary>
        [XmlIgnore]
        public bool ResponseSpecified
        {
            get { return Response != null; }
        }
    }
}
