namespace SignInManagement.AuthStorage.Entities;

/// <summary>
/// Claim - any identity param specified for user or session. For example can specify - ClientIP, login from application server, email confirmed and other.
/// </summary>
public class Claim : DraroVia.DTO.DtoBase
{
    /// <summary>
    /// Gets or sets session - related to current claim.
    /// </summary>
    public Session Session { get; set; }

    /// <summary>
    /// Gets or sets claim name.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets claim value.
    /// </summary>
    public string Value { get; set; } = string.Empty;
}
