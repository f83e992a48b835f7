/*
 * Abstract base for two-way mapping between two reference types, with one From overload for each
 * direction.
 */
namespace DraroVia.Common.Data.Model.Mapper
{
    public abstract class DataMapper<TSourceBase, TTargetBase> 
        where TSourceBase : class
        where TTargetBase : class
    {        
        
        public abstract TSourceBase From(TTargetBase objFrom);
        public abstract TTargetBase From(TSourceBase objFrom);
    }
}
