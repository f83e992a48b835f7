/*
 * Empty data contracts for a distributed lock's descriptor and identity.
 */
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.DistributedLock
{
    [DataContract] public class LockDescriptor { }
    [DataContract] public class LockIdentity { }
}
