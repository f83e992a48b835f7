/*
 * Binds a named configuration section to a typed object. Both methods check Exists first, so only
 * a section present in configuration reaches Get; GetObject throws InvalidOperationException for a
 * missing one, while GetObjectOrDefault returns default.
 */
using Microsoft.Extensions.Configuration;

using System;

namespace DraroVia.Utils.Extensions
{
    public static class ConfigurationExtensions
    {
        public static TResult GetObject<TResult>(this IConfiguration configuration, string sectionName)
        {
            var section = configuration.GetSection(sectionName);
            if (!section.Exists())
            {
                throw new InvalidOperationException($"Requested section '{sectionName}' not found.");
            }

            return section.Get<TResult>();
        }

        public static TResult GetObjectOrDefault<TResult>(this IConfiguration configuration, string sectionName)
        {
            var section = configuration.GetSection(sectionName);
            if (!section.Exists())
            {
                // For a reference type this is null, and for a value type it is its zero value.
                return default;
            }

            return section.Get<TResult>();
        }
    }
}
