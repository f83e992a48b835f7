/*
 * Stores the users' role bindings as a JSON list and hands them out as a dictionary keyed by
 * MemberIdentity; the generic interface leaves the key type open.
 */
using DraroVia.Common.Storage;

namespace RoleBasedAccessControlProvider.Stores
{
    public interface IMemberRolesDataProvider<TKey>
    {
        Dictionary<TKey, DtoMemberRole> GetObject();

        void SetObject(Dictionary<TKey, DtoMemberRole> memberRoles);
    }

    internal interface IUserRolesDataProvider : IMemberRolesDataProvider<MemberIdentity>
    {
    }

    /// <summary>
    /// Role bindings of the users, kept as a JSON list in the persistent storage.
    /// </summary>
    internal class UserRolesDataProvider : IUserRolesDataProvider
    {
        private const string DataUid = "UserRolesAccessData";
        private readonly JsonObjectDataProvider<List<DtoMemberRole>> _dataProvider;

        public UserRolesDataProvider(IPersistStorage persistStorage)
        {
            _dataProvider = new JsonObjectDataProvider<List<DtoMemberRole>>(persistStorage, DataUid);
        }

        public Dictionary<MemberIdentity, DtoMemberRole> GetObject()
        {
            // Returns null when nothing is stored. The key is built from each entry's id, name and
            // origin, so two entries with the same id and origin make ToDictionary throw
            // ArgumentException.
            return _dataProvider.GetObject()?.ToDictionary(p => new MemberIdentity(p.InternalMemberId, p.MemberName, p.Origin));
        }

        public void SetObject(Dictionary<MemberIdentity, DtoMemberRole> memberRoles)
        {
            // Only the values are written and the keys are dropped, so each DtoMemberRole must
            // itself carry the id, name and origin its key is rebuilt from.
            _dataProvider.SetObject(memberRoles.Values.ToList());
        }
    }
}
