/*
 * Identifies a command's caller by id and name and carries an open-ended collection of named
 * parameters. The collection starts as an empty list, so it is never null until someone assigns
 * null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DraroVia.Common.DTO
{
    public class DtoCommandMetadata : DraroVia.DTO.DtoBase
    {
        [DataMember]
        public string CallerId { get; set; }

        [DataMember]
        public string CallerName { get; set; }

        [DataMember]
        public virtual ICollection<DtoNamedParameter> MetadataCollection
        {
            get;
            set;
        } = new List<DtoNamedParameter>();

        protected object _syncObj = new object();
    }
}
