/*
 * Converts a raw TelegrafMetric into a strongly typed DtoMetricBase<TTags, TFields> by reflection.
 * Each closed generic type keeps its own static lookups from Column name to property, built by
 * MapHelper for TTags and TFields. It also finds the concrete DTO subclass to create when
 * AutoMapper supplies no destination. Tag values are assigned as they are. Field values whose
 * runtime type differs from the property type go back through the active mapper, so the needed
 * primitive maps must be registered in the same configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AutoMapper;
using MiveRel.MetricsStore.InterfaceProvider.Models;
using MiveRel.MetricsStore.Performance.Client.DTO;

namespace DraroVia.Platform.InterfaceProvider.MStore.Mappers
{
    internal sealed class TelegrafMetricToDtoMetricConverter<TTags, TFields> : ITypeConverter<TelegrafMetric, DtoMetricBase<TTags, TFields>>
        where TTags : DtoMetricTags, new()
        where TFields : DtoMetricFields, new()
    {
        /// <summary>
        /// Resolved at most once per closed generic type, the first time a destination has to be
        /// created.
        /// </summary>
        private static readonly Lazy<Type> s_dtoType = new Lazy<Type>(GetDtoType);

        private static readonly Lazy<Dictionary<string, PropertyInfo>> s_tagsMap =
            new Lazy<Dictionary<string, PropertyInfo>>(MapHelper.GetInfluxMetricMap(typeof(TTags)));

        private static readonly Lazy<Dictionary<string, PropertyInfo>> s_fieldsMap =
            new Lazy<Dictionary<string, PropertyInfo>>(MapHelper.GetInfluxMetricMap(typeof(TFields)));

        public DtoMetricBase<TTags, TFields> Convert(TelegrafMetric source, DtoMetricBase<TTags, TFields> destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            if (destination == null)
            {
                // The concrete DTO type needs a public parameterless constructor for
                // Activator.CreateInstance to succeed.
                destination = (DtoMetricBase<TTags, TFields>)Activator.CreateInstance(s_dtoType.Value);
            }

            destination.Timestamp = source.Timestamp;

            // PluginName is set first, so a tag whose column is also bound to PluginName would
            // overwrite it in the loop below.
            destination.Tags = new TTags
            {
                PluginName = source.PluginName
            };

            destination.Fields = new TFields();

            // Tag keys with no matching Column property are ignored silently.
            foreach (var tag in source.Tags)
            {
                if (s_tagsMap.Value.TryGetValue(tag.Key, out var prop))
                {
                    prop.SetValue(destination.Tags, tag.Value);
                }
            }

            foreach (var field in source.Fields)
            {
                // The pattern fails for null values, so null fields leave the property at its
                // default instead of being set to null.
                if (field.Value is object fieldValue
                    && s_fieldsMap.Value.TryGetValue(field.Key, out var prop))
                {
                    var valueType = fieldValue.GetType();
                    var propType = prop.PropertyType;

                    if (valueType != propType)
                    {
                        // For example, a long sample bound to a double property is converted by
                        // the mapper. If no map between the two types exists, this call fails and
                        // the whole conversion fails with it.
                        fieldValue = context.Mapper.Map(fieldValue, valueType, propType);
                    }

                    prop.SetValue(destination.Fields, fieldValue);
                }
            }

            return destination;
        }

        private static Type GetDtoType()
        {
            var baseType = typeof(DtoMetricBase<TTags, TFields>);

            // Only the assembly that declares the base type is searched. When several subclasses
            // exist, the first one it enumerates wins.
            var dtoType = baseType
                .Assembly
                .DefinedTypes
                .FirstOrDefault(i => i.IsSubclassOf(baseType));

            if (dtoType == null)
            {
                throw new InvalidOperationException($"A type that implements '{baseType.FullName}' not found.");
            }

            return dtoType;
        }
    }
}
