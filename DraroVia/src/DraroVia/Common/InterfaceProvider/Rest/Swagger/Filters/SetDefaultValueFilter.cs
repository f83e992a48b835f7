/*
 * Fills in Swagger schema defaults from the `[DefaultValue]` attributes on model properties. It
 * first indexes every parameter of every API description by the simple name of its CLR type. It
 * then walks the object schemas whose id equals one of those names, reflects over that type's
 * properties, and copies each attribute value into the matching schema property. The value is
 * converted to an OpenAPI literal on the way. A value that cannot be converted is logged and
 * skipped, so one bad attribute never stops the document from being built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using DraroVia.Common.Log;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace DraroVia.Common.InterfaceProvider.Rest.Swagger.Filters
{
    /// <summary>Swagger set default value filter</summary>
    public class SetDefaultValueFilter : IDocumentFilter
    {
        /// <summary>Apply with filter context</summary>
        /// <param name="swaggerDoc">The Swagger gen open api is implement 's document</param>
        /// <param name="context">The filter context</param>
        public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
        {
            // Get the all Properties which is configured default value.
            var cache = context.ApiDescriptions.SelectMany(i => i.ParameterDescriptions)
                .GroupBy(i => i.Type.Name).ToDictionary(k => k.Key, v => v.First());

            foreach (var schema in swaggerDoc.Components.Schemas.Where(i => i.Value.Type == "object" && cache.ContainsKey(i.Key)))
            {
                var description = cache[schema.Key];

                // A parameter that already carries its own default value is left alone, and none
                // of its properties are touched.
                if (description.DefaultValue != null) continue;

                var properties = GetPropertiesWithDefaultValues(description.Type);

                foreach (var item in properties)
                {
                    // Schema property keys are the serialized names, which is why the lookup uses
                    // the `DataMember` name rather than the CLR property name; attributes with no
                    // counterpart in the schema are ignored.
                    if (!schema.Value.Properties.TryGetValue(item.Key, out var property)) continue;

                    try
                    {
                        property.Default = ConvertToOpenApiAny(item.Value);
                    }
                    catch (Exception ex)
                    {
                        // Logs the model type, property name and raw value, then carries on with
                        // the next property of the same schema.
                        PlatformLogManager.GetDefaultLogger().ErrorContext(ex, "Failed to set default value")
                            .Bind("Model", "Property", "@Value", description.Type.FullName, item.Key, item.Value)
                            .Log();
                    }
                }
            }
        }

        /// <summary>Gets a list of properties with the default value</summary>
        /// <param name="modelType">The model type</param>
        /// <returns>The properties with default value</returns>
        private static Dictionary<string, object> GetPropertiesWithDefaultValues(Type modelType)
        {
            // Only public instance properties are inspected; inherited public ones are included
            // because `DeclaredOnly` is not set.
            var properties = modelType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.SetProperty).ToArray();
            var propertyDefaultValues = new Dictionary<string, object>(properties.Length);

            foreach (var item in properties)
            {
                var propertyName = item.GetCustomAttribute<DataMemberAttribute>()?.Name;
                var defaultValue = item.GetCustomAttribute<DefaultValueAttribute>();

                // A property needs both a `DataMember` name and a `DefaultValue` attribute to be
                // picked up; either one alone is skipped.
                if (propertyName != null && defaultValue != null)
                {
                    // `TryAdd` keeps the first property when two properties declare the same
                    // `DataMember` name, instead of throwing.
                    _ = propertyDefaultValues.TryAdd(propertyName, defaultValue.Value);
                }
            }

            return propertyDefaultValues;
        }

        /// <summary>Convert the value to <see cref="IOpenApiAny"/></summary>
        /// <param name="value">The value to convert</param>
        /// <returns>The converted value</returns>
        private static IOpenApiAny ConvertToOpenApiAny(object value)
        {
            // Matching is on the exact boxed runtime type. For example, `[DefaultValue(5)]` yields
            // an int and becomes `OpenApiInteger(5)`, while a `uint` 7 is widened to
            // `OpenApiLong(7)`. An enum, decimal or char value matches no arm, and the resulting
            // `ArgumentException` is caught and logged in `Apply`.
            return value switch
            {
                string stringType => new OpenApiString(stringType),
                bool boolType => new OpenApiBoolean(boolType),
                long longType => new OpenApiLong(longType),
                ulong ulongType => new OpenApiDouble(ulongType),
                int intType => new OpenApiInteger(intType),
                uint uintType => new OpenApiLong(uintType),
                double doubleType => new OpenApiDouble(doubleType),
                float floatType => new OpenApiFloat(floatType),
                byte byteType => new OpenApiByte(byteType),
                short shortType => new OpenApiInteger(shortType),
                ushort ushortType => new OpenApiInteger(ushortType),
                DateTime dateType => new OpenApiDate(dateType),
                DateTimeOffset dateOffsetType => new OpenApiDateTime(dateOffsetType),
                null => new OpenApiNull(),
                _ => throw new ArgumentException($"value of the type '{value?.GetType().FullName}' is not supported.", nameof(value))
            };
        }
    }
}
