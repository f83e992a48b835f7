/*
 * Converts objects into model or other destination types using registered ModelDtoMapper instances
 * and, once configured, an AutoMapper mapper. Mapper classes are registered by reflecting over the
 * public "From" methods they declare, and one instance is stored under each return type in a
 * dictionary. Map looks mappers up by destination type, while MapToModel tries AutoMapper by
 * source type first. BindAutoMappers must run before any AutoMapper fallback is used, and the list
 * of type maps it sets up is built lazily on first use. Each registered mapper instance is bound
 * to this object through BindContext.
 */
namespace DraroVia.Common.Data.Model.Mapper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using AutoMapper;
    using NLog;
    using DraroVia.Common.Log;
    using DraroVia.Utils;

    public class ComponentsModelMapper : IModelsMapper
    {
        /// <summary>
        /// Keyed by the return type of a mapper's From methods. A mapper class with several return
        /// types gets a separate instance in each list, and list order is registration order, which
        /// decides which mapper Map tries first.
        /// </summary>
        private readonly Dictionary<Type, List<ModelDtoMapper>> _mappers = new Dictionary<Type, List<ModelDtoMapper>>();
        /// <summary>
        /// Stays null until BindAutoMappers gets a config. It is set together with _autoMapper, and
        /// MapToModel reaches it only when _autoMapper is non-null.
        /// </summary>
        private Lazy<List<TypeMap>> _allTypeMaps;
        private IMapper _autoMapper = null;
        private ILogger _logger = PlatformLogManager.GetDefaultLogger();

        public ComponentsModelMapper BindAutoMappers(MapperConfiguration config)
        {
            // A null config keeps any earlier AutoMapper binding and still returns this for
            // chaining.
            if (config != null)
            {
                _autoMapper = config.CreateMapper();
                _allTypeMaps = new Lazy<List<TypeMap>>(() => GetAllTypeMaps(_autoMapper));
            }

            return this;
        }

        /// <summary>
        /// ToList maps every item immediately. A null item becomes a null entry, and an item with
        /// no usable mapper throws MapperNotFoundException.
        /// </summary>
        public IEnumerable<AdapterType> MapItems<AdapterType>(IEnumerable<dynamic> fromObject,
                                                              bool            returnReference = true)
            where AdapterType : class
            =>
                fromObject.Select(obj => Map<AdapterType>(obj) as AdapterType).ToList();

        public DestT Map<DestT>(dynamic fromObject) where DestT : class
        {
            if (fromObject == null)
                return default(DestT);

            // Requesting ModelObject, or any class it derives from (object included), fails before
            // any mapper or AutoMapper is tried.
            if (typeof(DestT) == typeof(ModelObject) || typeof(ModelObject).IsSubclassOf(typeof(DestT)))
                throw new MapperNotFoundException(GetType(), fromObject.GetType(), typeof(DestT));

            List<ModelDtoMapper> mappers = null;

            // The first mapper whose From does not throw MapperNotFoundException wins. Its result
            // goes through "as", so a result of another type returns null instead of trying the
            // next mapper. Other exceptions propagate.
            if (_mappers.TryGetValue(typeof(DestT), out mappers) && mappers != null)
            {
                foreach (var m in mappers)
                {
                    try
                    {
                        dynamic res = m.From(fromObject);
                        return res as DestT;
                    }
                    catch (MapperNotFoundException) { }
                }
            }

            // AutoMapper is reached only when no mapper is registered for DestT or every one threw
            // MapperNotFoundException.
            if (_autoMapper != null)
                return MapWithAutomapper<DestT>(fromObject);

            throw new MapperNotFoundException(GetType(), fromObject.GetType(), typeof(DestT));
        }

        public ModelBase MapToModel(dynamic fromObject)
        {
            if (fromObject == null)
                return null;

            //NOTE : без этой вставки с автомапером '' свойства с 'ModelObject' никак не обработать
            if (fromObject is ModelBase modelBase)
                return modelBase;

            // This is the reverse order from Map: AutoMapper is tried first. A result that is not
            // a ModelBase, including null from a failed or ambiguous lookup, falls through to the
            // registered mappers.
            if (_autoMapper != null)
            {
                object resobj = MapWithAutomapperBySource(fromObject);

                if (resobj is ModelBase t)
                    return t;
            }

            List<ModelDtoMapper> mappers = GetMappersByDto(fromObject);
            
            if (mappers?.Count > 0)
            {
                foreach (ModelDtoMapper m in mappers)
                {
                    try
                    {
                        dynamic res = m.From(fromObject);
                        return res as ModelBase;
                    }
                    catch (MapperNotFoundException) { }
                }
            }

            throw new MapperNotFoundException(GetType(), fromObject.GetType(), typeof(ModelBase));
        }

        /// <summary>
        /// A failed registration is ignored and the builder still returns this.
        /// </summary>
        public ComponentsModelMapper BindModelMapper<T>() where T : ModelDtoMapper, new()
        {
            if (false == RegisterModelMapper(typeof(T)))
            {
            }

            return this;
        }

        public ComponentsModelMapper BindAllModelMappers()
        {
            // Only the assembly containing this code is scanned, and only types with at least one
            // public instance constructor are kept. Activator.CreateInstance later needs a
            // parameterless one, or that type's registration returns false.
            Type[] types = TypesHelper
                .GetTypesWithBase<ModelDtoMapper>(Assembly.GetExecutingAssembly())
                .Where(mapperType => mapperType.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault() != null)
                .ToArray();

            foreach (Type t in types)
            {
                if (false == RegisterModelMapper(t))
                {
                }
            }

            return this;
        }

        private bool RegisterModelMapper(Type mapperType)
        {
            try
            {
                // Only From methods declared on the mapper type itself count. Distinct registers
                // overloads that share a return type once.
                var types = mapperType.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .Where(t => t.Name == "From")
                    .Select(it => it.ReturnType)
                    .Distinct()
                    .ToList();

                foreach (Type t in types)
                {
                    // The list is added before the instance is created, so a failed creation can
                    // leave an empty list under t. Map treats an empty list as no mappers.
                    if (_mappers.TryGetValue(t, out List<ModelDtoMapper> mappers) == false)
                    {
                        mappers = new List<ModelDtoMapper>();
                        _mappers.Add(t, mappers);
                    }

                    // A fresh instance is created for every return type.
                    if (!(Activator.CreateInstance(mapperType) is ModelDtoMapper mapperInstance))
                        continue;
                    
                    mapperInstance.BindContext(this);
                    mappers?.Add(mapperInstance);
                }
            }
            catch (Exception)
            {
                // Entries added for earlier return types stay registered after a failure.
                return false;
            }

            return true;
        }

        //NOTE : получаем всех мапперов подходящих под Dto объект
        private List<ModelDtoMapper> GetMappersByDto(dynamic dto)
        {
            Type dtoType = dto.GetType();

            // A mapper matches when any public declared method has a parameter of exactly the
            // dto's runtime type; base or interface parameter types do not match. GroupBy keeps
            // one instance per mapper class, since the same class appears under each of its return
            // types.
            List<ModelDtoMapper> mapList = _mappers
                .SelectMany(ms => ms.Value.Where(m => m.GetType().GetMethods(BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.Public)
                    .Where(mi => mi.GetParameters()
                        .Any(p => p.ParameterType == dtoType))
                    .Any())) 
                .GroupBy(m => m.GetType())
                .Select(g => g.First())
                .ToList();

            return mapList;
        }

        private DestT MapWithAutomapper<DestT>(object fromObject) where DestT : class
        {
            DestT destObj = default(DestT);

            try
            {
                // A missing-map error becomes MapperNotFoundException. Any other exception is
                // logged and null is returned.
                destObj = _autoMapper.Map<DestT>(fromObject);
            }
            catch (AutoMapperMappingException m)
            {
                throw new MapperNotFoundException(GetType(), fromObject.GetType(), typeof(DestT), m);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to map object from '{0}' to '{1}' using Automapper", fromObject?.GetType().Name, typeof(DestT).Name);
            }

            return destObj;
        }

        private object MapWithAutomapperBySource(object fromObject)
        {
            object resObject = null;
            
            Type fromType = fromObject.GetType();
            
            // A source matches exactly or, when it is a closed generic, by its open definition.
            // For example, Foo<Bar> matches a map registered for Foo<>.
            List<TypeMap> typeMaps = _allTypeMaps.Value
                .Where(t => t.SourceType == fromType
                    || (fromType.IsGenericType && fromType.GetGenericTypeDefinition() == t.SourceType))
                .ToList();

            List<Type> genericArgs = null;

            // Each generic argument is replaced by the destination of the first map whose source
            // equals it, and unmapped arguments are dropped. For example, Foo<A,B> with only A
            // mapped yields one argument for a two-parameter destination, so MakeGenericType
            // throws, the error is logged and null is returned.
            if (fromType.IsGenericType)
            {
                genericArgs = new List<Type>();
                Type[] srcGenericArgs = fromType.GetGenericArguments();

                foreach (var sourceGenericArg in srcGenericArgs)
                {
                    TypeMap typeMap = _allTypeMaps.Value.FirstOrDefault(t => t.SourceType == sourceGenericArg);
                    
                    if (typeMap != null)
                    {
                        genericArgs.Add(typeMap.DestinationType);
                    }
                }
            }

            // With zero candidate maps, or more than one, nothing is mapped and null is returned.
            if (typeMaps.Count == 1)
            {
                try
                {
                    if (genericArgs?.Count > 0 && typeMaps[0].DestinationType.IsGenericType)
                    {
                        Type genericType = typeMaps[0].DestinationType.MakeGenericType(genericArgs.ToArray());
                        resObject = _autoMapper.Map(fromObject, fromType, genericType);
                    }
                    else
                    {
                        resObject = _autoMapper.Map(fromObject, fromType, typeMaps[0].DestinationType);
                    }

                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error mapping with automapper by source. Source type: [{0}]", fromType);
                }
            }
            else if (typeMaps.Count > 1)
            {
                
            }

            return resObject;
        }

        private static List<TypeMap> GetAllTypeMaps(IMapper mapper)
        {
            // Maps are read through AutoMapper's internal IGlobalConfiguration. Any other provider
            // yields an empty list, so lookup by source then finds nothing.
            if (mapper.ConfigurationProvider is AutoMapper.Internal.IGlobalConfiguration globalConfiguration)
            {
                return new List<TypeMap>(globalConfiguration.GetAllTypeMaps());
            }

            return new List<TypeMap>();
        }
    }
}
