/*
 * Base for mappers between ModelBase and DtoBase whose default From methods both throw, so
 * subclasses override only the directions they support.
 */
using DraroVia.DTO;

namespace DraroVia.Common.Data.Model.Mapper
{
    public abstract class ModelDtoMapper : DataMapper<ModelBase, DtoBase>
    {
        protected IModelsMapper Context { get; private set; } = null;

        public override ModelBase From(DtoBase objFrom) 
        {
            // A null input falls back to DtoBase as the reported source type.
            throw new MapperNotFoundException(objFrom?.GetType() ?? typeof(DtoBase), typeof(ModelBase));
        }
        
        
        public override DtoBase From(ModelBase objFrom) 
        {
            throw new MapperNotFoundException(objFrom?.GetType() ?? typeof(ModelBase), typeof(DtoBase));
        }


        /// <summary>
        /// Only the first call binds a context, so later calls leave it unchanged, and the method
        /// returns this mapper so calls can be chained.
        /// </summary>
        public ModelDtoMapper BindContext(IModelsMapper ctx) 
        {
            if (Context == null)
            {
                Context = ctx;
            }

            return this;
        }
    }
}
