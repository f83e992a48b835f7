/*
 * Contract for objects that carry a settable string identifier.
 */
namespace DraroVia.Common.Data.Model
{
    public interface IObjectIdentity 
    {
        string Id { get; set; }
    }
}
