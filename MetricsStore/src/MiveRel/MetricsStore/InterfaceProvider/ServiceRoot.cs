/*
 * Describes the API service root. Its Id is fixed to "api/v1" and its protocol version is fixed,
 * while the display name comes from the optional constructor argument and may be null.
 */
using System.Runtime.Serialization;
using DraroVia.Common.InterfaceProvider.Rest.Model;

namespace MiveRel.MetricsStore.InterfaceProvider
{
    [DataContract]
    public class ServiceRoot : ModelServiceRoot
    {
        public const string ODataIdRoot = "api/v1";

        public const string ServiceRootId = "api/v1";

        public override string Id => ServiceRootId;

        public ServiceRoot(string rootName = null)
        {
            Name = rootName;
            ProtocolVersion = "1.0.0";
        }
    }
}
