/*
 * Declares a member-less data-contract type for virtual-disk access-rights changes.
 */
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.VirtualDisk;

[DataContract] public class ChangeAccessRightsParamsModel { }
