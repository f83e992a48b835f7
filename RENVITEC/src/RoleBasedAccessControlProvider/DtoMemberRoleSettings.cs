/*
 * Pairs one role with a member identifier string that defaults to empty.
 */
namespace RoleBasedAccessControlProvider
{
    internal class DtoMemberRoleSettings  //NOSONAR
    {
        public RoleType Role { get; set; }
        public string MemberUid { get; set; } = string.Empty;
    }
}
