/*
 * Read-only identity of a resource: its owner, resource name and command.
 */
namespace AccessControlProvider
{
    public interface IResourceIdentity
    {
        public string ResourceOwnerId { get; }
        public string ResourceName { get; }
        public string CommandName { get; }
    }
}
