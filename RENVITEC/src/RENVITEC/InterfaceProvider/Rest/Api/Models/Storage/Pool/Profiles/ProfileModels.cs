/*
 * Declares member-less data-contract types for availability profiles and pool profiles.
 */
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.Pool.Profiles
{
    [DataContract] public class AvailabilityProfilesInfo { }
    [DataContract] public class PoolProfile { }
}
