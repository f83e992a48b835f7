/*
 * Generic front over XmlSerializationHelper that passes the DtoBase-based types from
 * GetDtoSupportedTypes as extra known types on every call. ToXml picks its serializer from
 * objToSave's runtime type rather than T, and FromXml opens its string argument as a file path.
 */
using System.Xml.Linq;

using DraroVia.Utils;
using DraroVia.DTO;

namespace DraroVia.Utils.Serialization
{
    public class XmlObjectSerializer<T>
    {
        public static XElement ToXElement(object obj)
        {
            return XmlSerializationHelper.ToElement<T>(obj, XmlSerializationHelper.GetDtoSupportedTypes());
        }

        public static T FromXElement(XElement xElement)
        {
            return XmlSerializationHelper.FromElement<T>(xElement, XmlSerializationHelper.GetDtoSupportedTypes());
        }

        public static T FromXml(string xml)
        {
            return XmlSerializationHelper.FromFile<T>(xml, XmlSerializationHelper.GetDtoSupportedTypes());
        }

        public static void ToXml(string fileName, object objToSave)
        {
            XmlSerializationHelper.ToFile(fileName, objToSave, XmlSerializationHelper.GetDtoSupportedTypes());
        }
    }
}
