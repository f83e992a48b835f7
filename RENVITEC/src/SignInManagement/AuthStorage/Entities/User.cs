using System.Collections.Generic;
using DraroVia.DTO;

namespace SignInManagement.AuthStorage.Entities;

/// <summary>
/// Represent user model.
/// </summary>
public class User : DtoBase
{
    /// <summary>
    /// Gets id from user uid.
    /// </summary>
    public string Id => Uid;

    /// <summary>
    /// Gets or sets name.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets host name - user belongs.
    /// </summary>
    public string HostName { get; set; }
    
    /// <summary>
    /// Gets or sets origin system - user originated from.
    /// </summary>
    public string OriginSystem { get; set; } = string.Empty;
    
    /// <summary>
    /// Gets or sets user assigned role.
    /// </summary>
    public string Role { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets session list assigned for specified user.
    /// </summary>
    public virtual ICollection<Session> Sessions { get; } = new List<Session>();
}
