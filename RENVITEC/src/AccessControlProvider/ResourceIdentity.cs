/*
 * Immutable IResourceIdentity whose three values are fixed by the constructor.
 */
namespace AccessControlProvider
{
    public class ResourceIdentity : IResourceIdentity
    {
        /// <summary>
        /// Stores the arguments as given, without null or empty checks.
        /// </summary>
        public ResourceIdentity(string resourceOwnerId, string resourceName, string commandName)
        {
            ResourceOwnerId = resourceOwnerId;
            ResourceName = resourceName;
            CommandName = commandName;
        }

        public string ResourceOwnerId { get; }
        public string ResourceName { get; }
        public string CommandName { get; }
    }
}
