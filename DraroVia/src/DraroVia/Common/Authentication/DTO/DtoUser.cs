/*
 * Serializable platform user. Its user name and Uid are read from Name and Id, and the password
 * hash is kept out of the data contract.
 */
using DraroVia.DTO;
using System.Runtime.Serialization;

namespace DraroVia.Common.Authentication.DTO
{
    /// <summary>
    /// Platform user (identity user of the platform user stores)
    /// </summary>
    [DataContract]
    public class DtoUser : DtoBase
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        public string UserName => Name;

        [IgnoreDataMember]
        public string PasswordHash { get; set; }

        [DataMember]
        public bool IsAuthenticated { get; set; }

        public override string Uid => Id;
    }
}
