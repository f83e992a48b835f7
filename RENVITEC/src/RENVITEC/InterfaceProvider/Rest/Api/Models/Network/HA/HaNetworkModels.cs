/*
 * Declares the data-contract types that IHaNetworkValidator takes and returns to validate, prepare
 * and roll back node networks. None of them declares members.
 */
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Network.HA
{
    [DataContract] public class HaNetworksValidationConfig { }
    [DataContract] public class HaNetworksConfig { }
    [DataContract] public class NetworkValidationResult { }
    [DataContract] public class NetworkValidationPreparingResult { }
    [DataContract] public class Transaction { }
}
