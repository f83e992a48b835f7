/*
 * Wraps a caller identifier string, which ToString returns unchanged.
 */
namespace DraroVia.Common.Command;

/// <summary>
/// ClientId
/// </summary>
public class CallerId
{
    private readonly string _Id;
    public CallerId(string Id)
    {
        _Id = Id;
    }

    public override string ToString() { return _Id; }
}
