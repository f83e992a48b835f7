/*
 * Empty data contracts for environment info and host time-zone settings.
 */
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Environment
{
    [DataContract] public class EnvironmentInfo { }
    [DataContract] public class HostTimeZoneSettingsModel { }
}
