/*
 * Keeps all access groups in one in-memory list, loaded from the JSON data provider at
 * construction and written back whole after every change. Every read and write takes the same
 * lock. The mutating methods call GetGroup while already holding it, which works because C# locks
 * are reentrant. Role and membership changes raise GroupChanged, and removal raises GroupRemoved,
 * only after the lock is released; the user lists passed to handlers are copied while the lock is
 * held. Creating or editing a group raises no event.
 */
using DraroVia.Common.Log;
using RoleBasedAccessControlProvider.CollectionExtensions;

namespace RoleBasedAccessControlProvider.Groups
{
    /// <summary>
    /// Stored shape of a group as the JSON provider serializes it; Roles and Users start as empty
    /// lists, so a new group has neither until they are added.
    /// </summary>
    public class Group
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string OriginSystem { get; set; }
        public bool IsEditable { get; set; }
        public List<RoleType> Roles { get; set; } = new List<RoleType>();
        public List<UserIdentity> Users { get; set; } = new List<UserIdentity>();
    }

    /// <summary>
    /// Users is the group's member list after the change; AddedUsers or RemovedUsers carry the one
    /// user added or removed, except on group removal, where RemovedUsers holds every member.
    /// </summary>
    public class UserEventArgs
    {
        public IEnumerable<UserIdentity> AddedUsers { get; set; } = Enumerable.Empty<UserIdentity>();
        public IEnumerable<UserIdentity> RemovedUsers { get; set; } = Enumerable.Empty<UserIdentity>();
        public IEnumerable<UserIdentity> Users { get; set; } = Enumerable.Empty<UserIdentity>();
    }

    public class RolesEventArgs
    {
        /// <summary>
        /// Set to true only by ChangeGroupRoles, and only when the resulting role set differs from
        /// the old one.
        /// </summary>
        public bool Changed { get; set; }
    }

    public class GroupEventArgs
    {
        public Group Group { get; set; }
        public UserEventArgs UsersData { get; set; } = new UserEventArgs();
        public RolesEventArgs RolesData { get; set; } = new RolesEventArgs();
    }

    /// <summary>
    /// Access groups: their roles and member users, kept in the persistent storage.
    /// </summary>
    internal class GroupsManager
    {
        /// <summary>
        /// Every group created by this class gets this origin, whatever its editability.
        /// </summary>
        private const string GroupsOrigin = "internal";
        private readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();
        private readonly GroupsDataProviderJson _dataProvider;
        /// <summary>
        /// Shared state, guarded by _syncObj; Save persists this exact list.
        /// </summary>
        private readonly List<Group> _groups;
        private readonly object _syncObj = new object();

        public event Action<GroupEventArgs> GroupChanged;
        public event Action<GroupEventArgs> GroupRemoved;

        public GroupsManager(GroupsDataProviderJson dataProvider)
        {
            _dataProvider = dataProvider;
            // A null result from the provider, as when nothing has been stored yet, starts with no
            // groups.
            _groups = _dataProvider.GetObject() ?? new List<Group>();
        }

        public IEnumerable<Group> GetGroups()
        {
            // Returns a new list, but it holds the same Group objects, so a caller changing a
            // Group changes the stored one without a Save.
            lock (_syncObj)
                return _groups.ToList();
        }

        public Group GetGroup(string groupId)
        {
            // Matches the first group with an equal Id; an unknown id throws ArgumentException
            // rather than returning null.
            lock (_syncObj)
                return _groups.FirstOrDefault(p => p.Id == groupId)
                    ?? throw new ArgumentException($"Group '{groupId}' was not found.");
        }

        public IEnumerable<Group> GetUserGroups(UserIdentity user)
        {
            // Membership is tested with List.Contains, that is, with UserIdentity's own equality.
            lock (_syncObj)
                return _groups.Where(p => p.Users.Contains(user)).ToList();
        }

        public IEnumerable<RoleType> GetRoles(string groupId)
        {
            return GetGroup(groupId).Roles.ToList();
        }

        public IEnumerable<RoleType> GetUserGroupsRoles(UserIdentity user)
        {
            // Roles are merged over all the user's groups without duplicates: groups with roles
            // {A, B} and {B} give {A, B}.
            return GetUserGroups(user).SelectMany(p => p.Roles).Distinct().ToList();
        }

        public void CreateGroup(string name, string description, List<RoleType> roles, bool isEditable)
        {
            // Each call makes a new Guid id, so two groups with the same name are separate groups;
            // duplicate roles are collapsed, and null roles throw in Distinct before anything is
            // stored.
            var group = new Group
            {
                Id = Guid.NewGuid().ToString(),
                Name = name,
                Description = description,
                OriginSystem = GroupsOrigin,
                IsEditable = isEditable,
                Roles = roles.Distinct().ToList()
            };
            lock (_syncObj)
            {
                _groups.Add(group);
                // Saving inside the lock keeps the persisted list in step with the in-memory one;
                // if Save throws, the group stays in memory and the log line is skipped.
                Save();
            }

            _logger.Info($"Group created. [Id: {group.Id}, Name: {name}]");
        }

        public void EditGroup(string groupId, string newName, string description)
        {
            lock (_syncObj)
            {
                var group = GetGroup(groupId);
                // A null or empty argument keeps the old value, so neither the name nor the
                // description can be cleared here.
                group.Name = string.IsNullOrEmpty(newName) ? group.Name : newName;
                group.Description = string.IsNullOrEmpty(description) ? group.Description : description;
                Save();
            }
        }

        public void RemoveGroup(string groupId)
        {
            Group group;
            lock (_syncObj)
            {
                group = GetGroup(groupId);
                _groups.Remove(group);
                Save();
            }

            _logger.Info($"Group removed. [Id: {groupId}, Name: {group.Name}]");
            // Raised outside the lock; the removed group's member list is copied so handlers can
            // revoke access from each former member.
            GroupRemoved?.Invoke(new GroupEventArgs { Group = group, UsersData = new UserEventArgs { RemovedUsers = group.Users.ToList() } });
        }

        public void ChangeGroupRoles(string groupId, IEnumerable<RoleType> newRoles, IEnumerable<RoleType> rolesToRemove)
        {
            Group group;
            bool changed;
            List<UserIdentity> users;
            lock (_syncObj)
            {
                group = GetGroup(groupId);
                // Union adds and dedups, then Except removes; roles {A, B} with new {C} and
                // removed {A} give {B, C}, and a role both added and removed ends up removed.
                var roles = group.Roles.Union(newRoles.OrEmpty()).Except(rolesToRemove.OrEmpty()).ToList();
                // Compared as sets, so a change of order alone does not count: {A, B} becoming {B,
                // A} gives false.
                changed = !roles.ToHashSet().SetEquals(group.Roles);
                group.Roles = roles;
                users = group.Users.ToList();
                Save();
            }

            // The event is raised even when no role changed; RolesData.Changed tells handlers
            // whether anything did.
            RaiseGroupChanged(group, new UserEventArgs { Users = users }, changed);
        }

        public void AddUserToGroup(string groupId, UserIdentity user)
        {
            Group group;
            List<UserIdentity> users;
            lock (_syncObj)
            {
                group = GetGroup(groupId);
                // Adding a user who is already a member returns without saving or raising an
                // event.
                if (group.Users.Contains(user))
                    return;
                group.Users.Add(user);
                users = group.Users.ToList();
                Save();
            }

            RaiseGroupChanged(group, new UserEventArgs { AddedUsers = new[] { user }, Users = users }, false);
        }

        public void RemoveUserFromGroup(string groupId, UserIdentity user)
        {
            Group group;
            List<UserIdentity> users;
            lock (_syncObj)
            {
                group = GetGroup(groupId);
                // List.Remove returns false for a non-member, and then nothing is saved or raised.
                if (!group.Users.Remove(user))
                    return;
                users = group.Users.ToList();
                Save();
            }

            RaiseGroupChanged(group, new UserEventArgs { RemovedUsers = new[] { user }, Users = users }, false);
        }

        private void RaiseGroupChanged(Group group, UserEventArgs usersData, bool rolesChanged)
        {
            // Handlers run on the caller's thread with no lock held, and get the live Group
            // object, which later calls may still change.
            GroupChanged?.Invoke(new GroupEventArgs { Group = group, UsersData = usersData, RolesData = new RolesEventArgs { Changed = rolesChanged } });
        }

        private void Save()
        {
            // Serializes the whole list on each call; it is only called with _syncObj held, so
            // writes cannot interleave.
            _dataProvider.SetObject(_groups);
        }
    }
}
