/*
 * Holds a name/value string pair whose Equals and GetHashCode depend only on Name and Value, so
 * two instances with equal content compare equal and can serve as matching dictionary or set keys.
 */
using DraroVia.DTO;
using System;
using System.Runtime.Serialization;

namespace DraroVia.Common.DTO
{
    /// <summary>
    /// Универсальный класс для передачи неопределенного списка именованных параметров.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DtoNamedParameter : DtoBase
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Value { get; set; }

        public DtoNamedParameter()
        {

        }

        public DtoNamedParameter(string key, string value)
        {
            this.Name = key;
            this.Value = value;
        }

        public override bool Equals(object obj)
        {
            DtoNamedParameter dtoNamedParameter = obj as DtoNamedParameter;
            if (dtoNamedParameter == null) return false;

            // With a null on either side, == on strings is true only when both Values are null.
            // For example ("a", null) equals ("a", null) but not ("a", "").
            if (Value == null || dtoNamedParameter.Value == null)
                return this.Name.Equals(dtoNamedParameter.Name) && this.Value == dtoNamedParameter.Value;

            return this.Name.Equals(dtoNamedParameter.Name) && this.Value.Equals(dtoNamedParameter.Value);
        }

        public override int GetHashCode()
        {
            // With a null Value, the hash uses Name alone; this stays consistent with Equals,
            // which then requires both Values to be null.
            if (Value == null) return this.Name.GetHashCode();

            return this.Name.GetHashCode() ^ this.Value.GetHashCode();
        }
    }
}
