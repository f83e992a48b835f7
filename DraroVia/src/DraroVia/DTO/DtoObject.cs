namespace DraroVia.DTO;

/// <summary>
/// A static storage object available for manipulation or storing across the network.
/// </summary>
public sealed class DtoObject : DtoBase
{
    /// <summary>
    /// Adds no members; the uid goes unchanged to the DtoBase constructor.
    /// </summary>
    public DtoObject(string uid) : base(uid) { }
}
