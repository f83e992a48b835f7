/*
 * Read-only description of a component: its uid, name, description and component info.
 */
namespace DraroVia.Common.ComponentModel
{
    public interface IComponentDescriptor
    {
        ComponentUid Uid { get; }
        string Name { get; }
        string Description { get; }
        ComponentInfo Info { get;  }
    }
}
