using DraroVia.DTO;

using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace DraroVia.Utils.Serialization
{
    public static class XmlSerializationHelper
    {
        public static T FromElement<T>(XElement xElement, Type[] supportedTypes)
        {
            if (xElement == null)
            {
                throw new ArgumentNullException(nameof(xElement));
            }

            var serializer = new XmlSerializer(typeof(T), supportedTypes);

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
                var serializer = new XmlSerializer(typeof(T), supportedTypes);

                serializer.Serialize(tw, obj);

                return XElement.Parse(System.Text.Encoding.ASCII.GetString(ms.ToArray()));
            }
        }

        public static void ToFile(string fileName, object obj, Type[] supportedTypes)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            using (var fs = new FileStream(fileName, FileMode.Create))
            {
                var serializer = new XmlSerializer(obj.GetType(), supportedTypes);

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
                settings.NewLineHandling = NewLineHandling.None;
            }

            var namepaces = new XmlSerializerNamespaces();

            namepaces.Add("", "");

            var serializer = new XmlSerializer(objToSerialize.GetType());

            using (var memoryStream = new MemoryStream())
            {
                using (var xmlWriter = XmlWriter.Create(memoryStream, settings))
                {
                    serializer.Serialize(xmlWriter, objToSerialize, namepaces);
                    xmlWriter.Flush();
                    xmlWriter.Close();
                }
                return System.Text.Encoding.ASCII.GetString(memoryStream.ToArray());
            }
        }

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

            using (var fs = new FileStream(fileName, FileMode.Open))
            {
                var serializer = new XmlSerializer(typeof(T), supportedTypes);

                return (T)serializer.Deserialize(fs);
            }
        }

        public static T FromFile<T>(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            using (var fs = new FileStream(fileName, FileMode.Open))
            {
                var serializer = new XmlSerializer(typeof(T));

                return (T)serializer.Deserialize(fs);
            }
        }

        #endregion

        public static Type[] GetDtoSupportedTypes()
        {
            return TypesHelper.GetTypesWithBase<DtoBase>(null).ToArray();
        }

        public static Type[] GetTypesSupportedSerialization<T>()
            where T : class
        {
            return TypesHelper.GetTypesWithBase<T>(null).ToArray();
        }
    }
}
