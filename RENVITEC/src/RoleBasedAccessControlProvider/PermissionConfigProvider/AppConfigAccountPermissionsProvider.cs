using Microsoft.Extensions.Configuration;

namespace RoleBasedAccessControlProvider.PermissionConfigProvider
{
    /// <summary>
    /// Preconfigured members of one account system, read from "UsersPermission:Users" ({Name, Origin, Roles}).
    /// The roles are given as the groups the member belongs to; preconfigured members are not editable.
    /// </summary>
    public class AppConfigAccountPermissionsProvider : IAccountPermissionsProvider
    {
        private const string UsersSection = "UsersPermission:Users";
        private readonly IConfigurationRoot _configuration;
        private readonly string _originSystem;

        public AppConfigAccountPermissionsProvider(IConfigurationRoot configuration, string originSystem)
        {
            _configuration = configuration;
            _originSystem = originSystem;
        }

        /// <summary>
        /// Entries match on Origin case-insensitively, and those without Origin are skipped. A
        /// missing Roles section gives an empty MemberOf list. Results are materialised, so the
        /// configuration is read once per call.
        /// </summary>
        public IEnumerable<MemberInfo> GetUsersPermissions()
        {
            return _configuration.GetSection(UsersSection).GetChildren()
                .Where(p => string.Equals(p["Origin"], _originSystem, StringComparison.InvariantCultureIgnoreCase))
                .Select(p => new MemberInfo
                {
                    Name = p["Name"],
                    Type = MemberType.User,
                    MemberOf = p.GetSection("Roles").GetChildren().Select(r => new MemberInfo { Name = r.Value, Type = MemberType.Group }).ToList()
                })
                .ToList();
        }
    }
}
