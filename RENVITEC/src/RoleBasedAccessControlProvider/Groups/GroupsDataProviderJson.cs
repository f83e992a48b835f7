using DraroVia.Common.Storage;

namespace RoleBasedAccessControlProvider.Groups
{
    /// <summary>
    /// Access groups kept as JSON in the persistent storage.
    /// </summary>
    internal class GroupsDataProviderJson : JsonObjectDataProvider<List<Group>>
    {
        /// <summary>
        /// Storage key of the group list; changing it leaves groups saved under the old key unread.
        /// </summary>
        private const string DataUid = "AccessGroupsData";

        public GroupsDataProviderJson(IPersistStorage persistStorage) : base(persistStorage, DataUid)
        {
        }
    }
}
