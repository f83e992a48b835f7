using System;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Attributes
{
    /// <summary>
    /// Marks a model member that the UI shows, with the id of its display resource.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class VisibleMemberAttribute : Attribute
    {
        /// <summary>
        /// The resource id is stored as given, with no check for null or empty.
        /// </summary>
        public VisibleMemberAttribute(string resourceId)
        {
            ResourceId = resourceId;
        }

        public string ResourceId { get; }
    }
}
