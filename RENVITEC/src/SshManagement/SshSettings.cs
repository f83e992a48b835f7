/*
 * Snapshot of the SSH service state and the users granted access; the user set defaults to empty.
 */
namespace SshManagement;
    
public enum ServiceState
{
    Enabled,
    Disabled
}

public class SshSettings
{
    public HashSet<string> AllowedUsers { get; set; } = new HashSet<string>();
    public ServiceState State { get; set; }
}
