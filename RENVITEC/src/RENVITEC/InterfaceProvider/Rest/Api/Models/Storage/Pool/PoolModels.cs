/*
 * Declares member-less data-contract types for storage pools, pool identities and the parameters
 * to create, delete, rebuild and edit pools.
 */
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.Pool
{
    [DataContract] public class StoragePool { }
    [DataContract] public class PoolIdentity { }
    [DataContract] public class CreationPoolsParamsModel { }
    [DataContract] public class DeletePoolParams { }
    [DataContract] public class RebuildPoolParams { }
    [DataContract] public class EditingPoolParams { }
}
