using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DraroVia.Utils
{
    public static class TypesHelper
    {
        /// <summary>
        /// Gets the concrete, closed types deriving from (or implementing) <typeparamref name="T"/>
        /// in <paramref name="assembly"/>, or in all loaded assemblies when it is null.
        /// </summary>
        public static IEnumerable<Type> GetTypesWithBase<T>(Assembly assembly)
        {
            // A null assembly scans every assembly loaded at call time; assemblies loaded later
            // are not included.
            var assemblies = assembly != null ? new[] { assembly } : AppDomain.CurrentDomain.GetAssemblies();

            return assemblies
                .SelectMany(GetLoadableTypes)
                .Where(t => t != typeof(T) && t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(T).IsAssignableFrom(t));
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // A partly loadable assembly still yields the types that did load; the failed ones
                // appear as null entries and are filtered out.
                return e.Types.Where(t => t != null);
            }
        }
    }
}
