/*
 * Reads resources embedded in an assembly, either as text or as JSON deserialized with
 * Newtonsoft.Json. Static overloads take an Assembly, or a Type whose assembly is used. An
 * instance from CreateManager binds one assembly and default serializer settings and forwards to
 * the static overloads. GetJson reads through GetText, so both use the same suffix-based lookup
 * and throw the same errors.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace MetricsStore.Utils
{
    /// <summary>
    /// Provides access to read file content from embedded resources in an assembly.
    /// https://docs.microsoft.com/ru-ru/dotnet/api/system.reflection.assembly.getmanifestresourcestream
    /// </summary>
    public sealed class EmbeddedResourceManager
    {
        private readonly Assembly _assembly;
        private readonly JsonSerializerSettings _settings;

        private EmbeddedResourceManager(Assembly assembly, JsonSerializerSettings settings)
        {
            // A null assembly is rejected here. Settings may be null, and Newtonsoft then uses its
            // defaults.
            _assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
            _settings = settings;
        }

        public string GetText(string resourceName)
        {
            return GetText(_assembly, resourceName);
        }

        public T GetJson<T>(string resourceName, JsonSerializerSettings settings = null)
        {
            // Settings passed to this call take precedence over the ones given to CreateManager.
            return GetJson<T>(_assembly, resourceName, settings ?? _settings);
        }

        public static EmbeddedResourceManager CreateManager(Assembly assembly, JsonSerializerSettings settings = null)
        {
            return new(assembly, settings);
        }

        public static string GetText(Type assemblyType, string resourceName)
        {
            // A null type becomes a null assembly, which the Assembly overload rejects with
            // ArgumentNullException.
            return GetText(assemblyType?.Assembly, resourceName);
        }

        public static string GetText(Assembly assembly, string resourceName)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            if (string.IsNullOrEmpty(resourceName))
            {
                throw new ArgumentException("resourceName is null or empty.", nameof(resourceName));
            }

            // Pattern '*ResourceName'
            string[] manifestResourceNames = assembly.GetManifestResourceNames();
            // Manifest names carry the assembly's namespace and folder prefix, so a caller passes
            // just the tail, such as "config.json". EndsWith(string) compares with the current
            // culture. When several names share the suffix, the first one in
            // GetManifestResourceNames order wins.
            string fullResourceName = manifestResourceNames.FirstOrDefault(n => n.EndsWith(resourceName));

            if (fullResourceName == null)
                throw new InvalidOperationException($"The specified resource '{resourceName}' not found in the embedded resources of the assembly '{assembly.FullName}'.");

            string fileContent;
            // StreamReader honours a byte-order mark and otherwise reads UTF-8, and the whole
            // resource is read into one string.
            using (Stream stream = assembly.GetManifestResourceStream(fullResourceName))
            using (var reader = new StreamReader(stream))
            {
                fileContent = reader.ReadToEnd();
            }

            return fileContent;
        }

        public static T GetJson<T>(Type assemblyType, string resourceName, JsonSerializerSettings settings = null)
        {
            return GetJson<T>(assemblyType?.Assembly, resourceName, settings);
        }

        public static T GetJson<T>(Assembly assembly, string resourceName, JsonSerializerSettings settings = null)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            string fileContent = GetText(assembly, resourceName);
            return JsonConvert.DeserializeObject<T>(fileContent, settings);
        }
    }
}
