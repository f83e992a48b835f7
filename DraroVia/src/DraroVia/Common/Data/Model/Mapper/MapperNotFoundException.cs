/*
 * Exception thrown when no mapping handler exists between two types; the message names both types
 * and may be prefixed with the mapper's name.
 */
using System;

namespace DraroVia.Common.Data.Model.Mapper
{
    public class MapperNotFoundException: Exception
    {
        protected MapperNotFoundException() { }
        private const string ErrMessageMappingHandlerNotFound = "No handler found for mapping type '{0}' to type '{1}'";
        /// <summary>
        /// A null type contributes a null Name, which string.Format renders as empty text.
        /// </summary>
        public MapperNotFoundException(Type from, Type to, Exception inner = null) 
            : base(string.Format(ErrMessageMappingHandlerNotFound, from?.Name, to?.Name), inner) { }
        public MapperNotFoundException(Type mapper, Type from, Type to, Exception inner = null)
            : base(mapper?.Name + ": " + string.Format(ErrMessageMappingHandlerNotFound, from?.Name, to?.Name), inner) { }
    }
}
