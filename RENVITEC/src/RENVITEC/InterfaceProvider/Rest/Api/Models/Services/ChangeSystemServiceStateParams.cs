/*
 * Declares the parameter type of IPartnerNodeClient.ChangeServiceStateAsync, with no members.
 */
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Services
{
    [DataContract] public class ChangeSystemServiceStateParams { }
}
