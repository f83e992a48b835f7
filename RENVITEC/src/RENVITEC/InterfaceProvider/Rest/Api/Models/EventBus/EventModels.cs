/*
 * Empty data contracts for event-bus events, actionable alerts and event messages.
 */
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.EventBus
{
    [DataContract] public class EventModel { }
    [DataContract] public class ActionableAlert { }
    [DataContract] public class EventMessage { }
}
