/*
 * Contract for converting objects to a requested type, one at a time or as a sequence, or to a
 * ModelBase.
 */
using System.Collections.Generic;

namespace DraroVia.Common.Data.Model.Mapper
{
    public interface IModelsMapper 
    {
        IEnumerable<DestType> MapItems<DestType>(IEnumerable<object> fromObject
            , bool returnReference = true) where DestType : class;

        DestType Map<DestType>(object fromObject) where DestType : class;

        ModelBase MapToModel(object fromObject);
    }
}
