/*
 * Describes a requested SSH change: an optional service action, where null leaves the state alone,
 * plus users to grant and users to revoke.
 */
namespace SshManagement;

public enum ServiceStateAction
{
    Enable,
    Disable,
    Unmask,
    Start
}

public class SshConfig
{
    public ServiceStateAction? StateAction { get; set; }
    public IEnumerable<string> AllowNewUsers { get; set; } = Enumerable.Empty<string>();
    public IEnumerable<string> ForbidUsers { get; set; } = Enumerable.Empty<string>();
}
