/*
 * Declares a member-less data-contract type for a virtual volume.
 */
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Volumes;

[DataContract] public class VirtualVolume { }
