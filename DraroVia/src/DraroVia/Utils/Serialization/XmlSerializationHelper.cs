/*
 * Serializes objects to and from XElement, XML strings and files with XmlSerializer. Overloads
 * taking supportedTypes go through GetSerializer, which keeps one serializer per
 * target-plus-extra-types combination in a concurrent dictionary, while the other overloads build
 * a plain XmlSerializer on each call. GetDtoSupportedTypes supplies the usual extra-types array
 * and caches it against the number of loaded assemblies.
 */
using DraroVia.DTO;

using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace DraroVia.Utils.Serialization
{
    public static class XmlSerializationHelper
    {
        /// <summary>
        /// Keys are assembly-qualified names of the target type followed by the extra types, joined
        /// with ';', so the same types in a different order get a separate entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, XmlSerializer> s_serializers = new ConcurrentDictionary<string, XmlSerializer>();
        /// <summary>
        /// Pairs the assembly count seen at scan time with the types found; the pair is replaced as
        /// one reference, so a reader never sees a count with another scan's types.
        /// </summary>
        private static Tuple<int, Type[]> s_dtoSupportedTypes;

        public static T FromElement<T>(XElement xElement, Type[] supportedTypes)
        {
            if (xElement == null)
            {
                throw new ArgumentNullException(nameof(xElement));
            }

            var serializer = GetSerializer(typeof(T), supportedTypes);

            // CreateReader reads the element in place, with no round trip through a string.
            return (T)serializer.Deserialize(xElement.CreateReader());
        }

        public static T FromElement<T>(XElement xElement)
        {
            if (xElement == null)
            {
                throw new ArgumentNullException(nameof(xElement));
            }

            var serializer = new XmlSerializer(typeof(T));

            return (T)serializer.Deserialize(xElement.CreateReader());
        }

        public static XElement ToElement<T>(object obj, Type[] supportedTypes)
        {
            if (obj == null)
            {
                throw (new ArgumentNullException(nameof(obj)));
            }

            using (MemoryStream ms = new MemoryStream())
            using (TextWriter tw = new StreamWriter(ms))
            {
                // The serializer is chosen by T, so obj must be a T or one of supportedTypes; any
                // other derived type makes XmlSerializer throw InvalidOperationException.
                var serializer = GetSerializer(typeof(T), supportedTypes);

                serializer.Serialize(tw, obj);

                // StreamWriter writes UTF-8 by default, so the bytes are decoded as UTF-8 before
                // being parsed back into an element.
                return XElement.Parse(System.Text.Encoding.UTF8.GetString(ms.ToArray()));
            }
        }

        public static void ToFile(string fileName, object obj, Type[] supportedTypes)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            // FileMode.Create overwrites any existing file, and the serializer is keyed on obj's
            // runtime type, unlike ToElement.
            using (var fs = new FileStream(fileName, FileMode.Create))
            {
                var serializer = GetSerializer(obj.GetType(), supportedTypes);

                serializer.Serialize(fs, obj);
            }
        }


        #region << Save object xml serialized >>

        private static string ToXmlString(object objToSerialize, bool indent, bool newLine)
        {
            if (objToSerialize == null)
            {
                throw new ArgumentNullException(nameof(objToSerialize));
            }

            // CloseOutput false keeps memoryStream open after the XmlWriter closes, so ToArray can
            // still read it; the same Encoding.Default decodes the bytes below, so writing and
            // reading agree.
            var settings = new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                CloseOutput = false,
                NamespaceHandling = NamespaceHandling.OmitDuplicates,
                DoNotEscapeUriAttributes = true,
                Encoding = System.Text.Encoding.Default,
                Indent = indent,
            };

            if (!newLine)
            {
                // With None, newline characters in content are written as they are rather than
                // normalized.
                settings.NewLineHandling = NewLineHandling.None;
            }

            var namespaces = new XmlSerializerNamespaces();

            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding its
            // default xsi and xsd declarations to the root element.
            namespaces.Add("", "");

            var serializer = new XmlSerializer(objToSerialize.GetType());

            using (var memoryStream = new MemoryStream())
            {
                using (var xmlWriter = XmlWriter.Create(memoryStream, settings))
                {
                    serializer.Serialize(xmlWriter, objToSerialize, namespaces);
                    // Flush and Close push all buffered output into memoryStream before ToArray
                    // reads it.
                    xmlWriter.Flush();
                    xmlWriter.Close();
                }
                return System.Text.Encoding.Default.GetString(memoryStream.ToArray());
            }
        }

        /// <summary>
        /// Compact output has no indentation and leaves newlines untouched.
        /// </summary>
        public static string ToCompactXmlString(object objToSerialize)
        {
            return ToXmlString(objToSerialize, false, false);
        }

        public static string ToFormattedXmlString(object objToSerialize)
        {
            return ToXmlString(objToSerialize, true, true);
        }

        public static void ToFile(string fileName, object obj)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            // Builds a new serializer for obj's runtime type on each call, with no extra known
            // types.
            using (var fs = new FileStream(fileName, FileMode.Create))
            {
                var serializer = new XmlSerializer(obj.GetType());

                serializer.Serialize(fs, obj);

                fs.Flush();

                fs.Close();
            }
        }
        #endregion

        #region << Deserializing xml to object >>
        public static T FromFile<T>(string fileName, Type[] supportedTypes)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            // FileMode.Open requires the file to exist, otherwise FileNotFoundException is thrown.
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                var serializer = GetSerializer(typeof(T), supportedTypes);

                return (T)serializer.Deserialize(fs);
            }
        }

        public static T FromFile<T>(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                var serializer = new XmlSerializer(typeof(T));

                return (T)serializer.Deserialize(fs);
            }
        }

        #endregion

        /// <summary>
        /// Gets the DTO types of the loaded assemblies; they are scanned again only once more assemblies are loaded.
        /// </summary>
        public static Type[] GetDtoSupportedTypes()
        {
            // The assembly count is a cheap change check. For example, 120 assemblies on the first
            // call triggers a scan, another call at 120 reuses it, and 121 rescans.
            var assemblyCount = AppDomain.CurrentDomain.GetAssemblies().Length;
            // Reading the field once into a local keeps the count check and the returned array
            // from the same pair even if another thread replaces it meanwhile.
            var cached = s_dtoSupportedTypes;
            if (cached == null || cached.Item1 != assemblyCount)
            {
                // Concurrent callers may both scan; the last write wins, and each caller returns
                // the array it built or read.
                s_dtoSupportedTypes = cached = Tuple.Create(assemblyCount, TypesHelper.GetTypesWithBase<DtoBase>(null).ToArray());
            }

            return cached.Item2;
        }

        /// <summary>
        /// A serializer with extra types is not cached by the runtime and builds a new assembly: one is kept per type and extra types.
        /// </summary>
        private static XmlSerializer GetSerializer(Type type, Type[] supportedTypes)
        {
            // For a target Foo with extras A and B, the key is Foo's, A's and B's
            // assembly-qualified names joined as "Foo;A;B".
            var key = string.Join(";", new[] { type }.Concat(supportedTypes).Select(t => t.AssemblyQualifiedName));

            // Under contention GetOrAdd may run the factory more than once, but only one
            // serializer is stored and returned for the key.
            return s_serializers.GetOrAdd(key, _ => new XmlSerializer(type, supportedTypes));
        }

        public static Type[] GetTypesSupportedSerialization<T>()
            where T : class
        {
            // Unlike GetDtoSupportedTypes, this scans again on every call.
            return TypesHelper.GetTypesWithBase<T>(null).ToArray();
        }
    }
}
