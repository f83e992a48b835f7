/*
 * Decides what an administrator may do to a member role entry: which roles can still be granted
 * and which actions (edit, remove) are offered, then checks a requested action against that same
 * list. Editability comes from the virtual IsEditable, so a subclass that overrides it or
 * GetAvailableActions changes both the offered actions and what ValidateAction accepts.
 * Preconfigured members are passed straight through from the permissions provider given to the
 * constructor.
 */
using NLog;
using RoleBasedAccessControlProvider.Factory;
using RoleBasedAccessControlProvider.LocalizationResources;
using RoleBasedAccessControlProvider.PermissionConfigProvider;
using DraroVia.Common.Log;
using DraroVia.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UserManagement.DTO;

namespace RoleBasedAccessControlProvider
{
    public abstract class AccountPermissionsConfiguratorBase : IAccountPermissionsConfigurator, IPreconfiguredAccountPermissionsProvider
    {
        protected IAccountPermissionsProvider PermissionsConfigProvider;
        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger(); //NOSONAR
        public IUserDataProvider UserDataProvider { get; }
        public string OriginSystem { get; }
        public AccountPermissionsConfiguratorBase(IAccountPermissionsProvider permissionsConfigProvider, IUserDataProvider userDataProvider)
        {
            PermissionsConfigProvider = permissionsConfigProvider;
            UserDataProvider = userDataProvider;
            // The value is copied once here, so a later change to the data provider's OriginSystem
            // is not reflected.
            OriginSystem = userDataProvider.OriginSystem;
        }

        public virtual IEnumerable<MemberInfo> GetPreconfiguredUserRoles()
        {
            return PermissionsConfigProvider.GetUsersPermissions();
        }

        public virtual IEnumerable<RoleType> GetAvailableRoles(DtoMemberRole memberRole)
        {
            if (IsEditable(memberRole))
            {
                // Offers every RoleType value the member does not already hold; the filter runs
                // lazily when the result is enumerated.
                return GetRolesExcept(memberRole.Roles);
            }
            // A non-editable member gets no grantable roles at all.
            return Enumerable.Empty<RoleType>();
        }

        public virtual IEnumerable<MemberActionType> GetAvailableActions(DtoMemberRole memberRole)
        {
            if (IsEditable(memberRole))
            {
                return new[]
                {
                    MemberActionType.Edit,
                    MemberActionType.Remove
                };
            }

            return Enumerable.Empty<MemberActionType>();
        }

        public virtual void ValidateAction(DtoMemberRole memberRole, MemberActionType action)
        {
            _logger.Info($"User action validation. [Username: {memberRole.MemberName}, UserId: {memberRole.InternalMemberId}, Action: {action}]");
            // The actions are materialized so the same list is both logged and checked. A
            // non-editable member yields an empty list, so every action on it is rejected.
            var availableActions = GetAvailableActions(memberRole).ToList();
            _logger.Debug($"User action validation. Available actions: {StringUtil.JoinFilter(", ", availableActions)}");
            // Membership is exact enum equality; for example, Remove passes for an editable member
            // and any other value fails.
            if (availableActions.Contains(action))
            {
                _logger.Info($"User action validation successfully. [Username: {memberRole.MemberName}, UserId: {memberRole.InternalMemberId}, Action: {action}]");
                return;
            }

            _logger.Info($"User action not allowed. [Username: {memberRole.MemberName}, UserId: {memberRole.InternalMemberId}, Action: {action}]");
            throw new InvalidOperationException(string.Format(Error.ERR_MSG_NOT_ALLOWED_USER_ACTION, action, memberRole.MemberName));
        }

        protected virtual bool IsEditable(DtoMemberRole memberRole)
        {
            return memberRole.IsEditable;
        }

        protected IEnumerable<RoleType> GetRolesExcept(IEnumerable<RoleType> exceptedRoles)
        {
            return Enum.GetValues(typeof(RoleType)).Cast<RoleType>().Where(p=>!exceptedRoles.Contains(p));
        }
    }
}
