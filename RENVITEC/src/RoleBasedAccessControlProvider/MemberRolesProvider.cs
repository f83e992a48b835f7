/*
 * Keeps an in-memory map from member identity to its DtoMemberRole. The map is loaded from the
 * data provider at construction and written back as a whole after each change. Because
 * TMemberIdentity derives from TKey, the identity passed to AddMember or UpdateMember is itself
 * the dictionary key, so lookups depend on TKey's equality. Mutating methods persist first and
 * then raise MemberRolesChanged with the affected key, and subclasses shape stored entries through
 * CreateMemberRoleData.
 */
using NLog;
using RoleBasedAccessControlProvider.Groups;
using RoleBasedAccessControlProvider.LocalizationResources;
using RoleBasedAccessControlProvider.Stores;
using DraroVia.Common.Log;
using DraroVia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace RoleBasedAccessControlProvider
{
    [DataContract]
    internal class MemberRolesProvider<TMemberIdentity, TKey> where TMemberIdentity : TKey where TKey : MemberIdentity
    {
        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger(); //NOSONAR
        private IMemberRolesDataProvider<TKey> _memberRolesDataProvider;
        /// <summary>
        /// The constructor replaces this with the loaded dictionary, so this first instance serves
        /// only as a default.
        /// </summary>
        private Dictionary<TKey, DtoMemberRole> _memberRoleLink = new Dictionary<TKey, DtoMemberRole>();
        public event Action<TKey> MemberRolesChanged;
        
        public MemberRolesProvider(IMemberRolesDataProvider<TKey> dataProvider)
        {
            _memberRolesDataProvider = dataProvider;
            InitMemberRolesLink();
        }

        /// <summary>
        /// An unknown member yields an empty sequence rather than null or an exception.
        /// </summary>
        public virtual IEnumerable<RoleType> GetRoles(TKey memberId)
        {
            if (!_memberRoleLink.ContainsKey(memberId))
            {
                return Enumerable.Empty<RoleType>();
            }

            return _memberRoleLink[memberId].Roles;
        }
        public virtual DtoMemberRole GetMember(TKey memberId)
        {
            if (!_memberRoleLink.ContainsKey(memberId))
            {
                return null;
            }

            // The stored object itself is returned, so edits to it change the cache but are not
            // persisted until another mutation saves.
            return _memberRoleLink[memberId];
        }

        public void AddMember(TMemberIdentity memberIdentity, IEnumerable<RoleType> roles)
        {
            _logger.Info($"Add member '{memberIdentity.Name}' with roles {StringUtil.JoinFilter(", ", roles)}");
            var userRoleData = CreateMemberRoleData(memberIdentity, roles);
            // Dictionary.Add throws ArgumentException for a key that is already present, before
            // anything is saved or the event is raised.
            _memberRoleLink.Add(memberIdentity, userRoleData);
            SaveDataToStorage();
            MemberRolesChanged?.Invoke(memberIdentity);
            _logger.Info($"Add member '{memberIdentity.Name}' with roles {StringUtil.JoinFilter(", ", roles)} is completed.");
        }

        public void UpdateMember(TMemberIdentity memberIdentity, IEnumerable<RoleType> roles)
        {
            _logger.Info($"Update member '{memberIdentity.Name}' with roles {StringUtil.JoinFilter(", ", roles)}");
            var member = CreateMemberRoleData(memberIdentity, roles);
            // Indexer assignment inserts or replaces, so UpdateMember also works for a member that
            // was never added.
            _memberRoleLink[memberIdentity] = member;
            SaveDataToStorage();
            MemberRolesChanged?.Invoke(memberIdentity);
            _logger.Info($"Update member '{memberIdentity.Name}' with roles {StringUtil.JoinFilter(", ", roles)} is completed.");
        }

        public void UpdateRoles(TKey memberId, IEnumerable<RoleType> rolesToInclude, IEnumerable<RoleType> rolesToExclude)
        {
            _logger.Info($"Change user access. RolesToInclude: {StringUtil.JoinFilter(", ", rolesToInclude)}");
            // Includes run before excludes, so a role in both lists ends up removed. For example,
            // roles [ConsoleUser] with include [GlobalAdministrator] and exclude [ConsoleUser]
            // leave [GlobalAdministrator] after two saves.
            if (rolesToInclude != null)
            {
                foreach (var role in rolesToInclude)
                {
                    // Throws for an unknown member, which stops the loop before any excludes and
                    // skips the event. A role the member already holds is logged and skipped.
                    AddRole(memberId, role);
                }
            }

            _logger.Info($"Change user access. RolesToExclude: {StringUtil.JoinFilter(", ", rolesToExclude)}");
            if (rolesToExclude != null)
            {
                foreach (var role in rolesToExclude)
                {
                    RemoveRole(memberId, role);
                }
            }

            // The event is raised once per call, even if no role actually changed.
            MemberRolesChanged?.Invoke(memberId);
        }

        public virtual bool RemoveMember(TKey memberId)
        {
            _logger.Info($"Remove member identity. [Member Id: {memberId.Id}, Name: {memberId.Name}, Origin: {memberId.OriginSystem}]");
            var result = _memberRoleLink.Remove(memberId);
            if (result)
            {
                SaveDataToStorage();
                _logger.Info($"Member has been removed. [Member Id: {memberId.Id}, Name: {memberId.Name}, Origin: {memberId.OriginSystem}]");
            }
            else
            {
                _logger.Warn($"Member has not been removed. [Member Id: {memberId.Id}, Name: {memberId.Name}, Origin: {memberId.OriginSystem}]");
            }

            return result;
        }

        public IEnumerable<DtoMemberRole> GetMembers()
        {
            // Exposes the live value collection, so it reflects later changes, and enumerating it
            // while another call modifies the map throws.
            return _memberRoleLink.Values;
        }

        protected virtual DtoMemberRole CreateMemberRoleData(TMemberIdentity memberIdentity, IEnumerable<RoleType> roles)
        {
            // Base entries are always editable and visible and leave MemberName empty; a null
            // roles argument becomes an empty sequence.
            return new DtoMemberRole
            {
                InternalMemberId = memberIdentity.Id,
                Origin = memberIdentity.OriginSystem,
                IsEditable = true,
                IsHidden = false,
                Roles = roles ?? Enumerable.Empty<RoleType>()
            };   
        }

        protected virtual string GetDataUid()
        {
            return GuidHelper.GetGuid(GetType().FullName).ToString();   
        }
        private void SaveDataToStorage()
        {
            _logger.Info("Saving members data to storage.");
            // Writes the entire map on every call, so an UpdateRoles call that touches n roles
            // stores n times.
            _memberRolesDataProvider.SetObject(_memberRoleLink);
            _logger.Info("Saving members data to storage is completed.");
        }
        protected virtual bool AddRole(TKey memberId, RoleType role)
        {
            if (_memberRoleLink.TryGetValue(memberId, out var user))
            {
                if (user.Roles.Contains(role))
                {
                    _logger.Error<TKey>("Member with id '{0}' already has role", memberId);
                    return false;
                }

                // Append yields a new sequence over the old one instead of changing the list in
                // place.
                user.Roles = user.Roles.Append(role);
                SaveDataToStorage();
            }
            else
            {
                _logger.Warn($"Member witn id '{memberId}' not found.");
                throw new InvalidOperationException(string.Format(Error.ERR_MSG_MEMBER_ID_NOT_FOUND, memberId));
            }

            _logger.Info<TKey, RoleType>("Member with id '{0}' was added to role '{1}'", memberId, role);

            return true;
        }

        protected virtual void RemoveRole(TKey memberId, RoleType role)
        {
            _logger.Info($"Remove member role '{role}'. [Member Id: {memberId.Id}, Name: {memberId.Name}, Origin: {memberId.OriginSystem}]");
            if (_memberRoleLink.TryGetValue(memberId, out var user))
            {
                // Removes every occurrence of the role into a fresh list. Removing a role the
                // member lacks still triggers a save.
                user.Roles = user.Roles.Where(p => p != role).ToList();
                SaveDataToStorage();
                _logger.Info($"Member role '{role}' has been removed. [Member Id: {memberId.Id}, Name: {memberId.Name}, Origin: {memberId.OriginSystem}]");
            }
            else
            {
                // Unlike AddRole, an unknown member here is only logged, not thrown.
                _logger.Warn($"Member role '{role}' has not been removed. [Member Id: {memberId.Id}, Name: {memberId.Name}, Origin: {memberId.OriginSystem}]");
            }
        }

        private Dictionary<TKey, DtoMemberRole> LoadDataFromStorage()
        {
            _logger.Info("Attempting to load saved members data.");
            // A null result from the store becomes an empty map, so the member map is never null
            // after construction.
            return _memberRolesDataProvider.GetObject() ?? new Dictionary<TKey, DtoMemberRole>();
        }

        private void InitMemberRolesLink()
        {
            _memberRoleLink = LoadDataFromStorage();
            if (_memberRoleLink == null)
            {
                _logger.Info("Group data has not been loaded from data store.");
                _memberRoleLink = new Dictionary<TKey, DtoMemberRole>();
                return;
            }
            _logger.Info("Group data has been loaded from data store.");
        }
    }
}
