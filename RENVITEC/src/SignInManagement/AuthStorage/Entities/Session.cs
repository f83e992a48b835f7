using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using DraroVia.DTO;

namespace SignInManagement.AuthStorage.Entities;

/// <summary>
/// Session representing model.
/// </summary>
public class Session : DtoBase
{
    /// <summary>
    /// Gets session unique identification string.
    /// </summary>
    public string SessionUid => Uid;

    /// <summary>
    /// Gets or sets user id - related to current session.
    /// </summary>
    [ForeignKey("User")]
    public string UserId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets user - related to current session.
    /// </summary>
    public User User { get; set; }
    
    /// <summary>
    /// Gets or sets session - valid from timestamp.
    /// </summary>
    public DateTimeOffset ValidFrom { get; set; }

    /// <summary>
    /// Gets or sets authentication method - used for current session.
    /// </summary>
    public string AuthenticationMethod { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets collection of claims - identifies user or session.
    /// </summary>
    /// <remarks>
    /// For example - ip address of client, login from application server, email confirmed and other.
    /// </remarks>
    public virtual ICollection<Claim> Claims { get; set; } = new List<Claim>();
}
