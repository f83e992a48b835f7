/*
 * A name and value pair whose value can be replaced. Equality compares names ignoring case. Values
 * are compared ignoring case when both are strings, and otherwise by their ToString text.
 */
using System;
using DraroVia.Common.DTO;

namespace DraroVia.Common.Parameters
{
    public class NamedParameter : IEquatable<NamedParameter>
    {
        private readonly string _name;
        private object _value;

        public NamedParameter(string name, object value = null)
        {
            _name = name;
            _value = value;
        }

        public string Name => _name;

        public virtual object Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public bool Equals(NamedParameter otherParam)
        {

            // A null otherParam gives a null name on the right side, so the result is false.
            var hasEqualName = Name.ToString().Equals(otherParam?.Name.ToString(), StringComparison.OrdinalIgnoreCase);
            if (!hasEqualName)
                return false;

            if (otherParam?.Value is string otherValueStr && Value is string strValue)
                return strValue.Equals(otherValueStr, StringComparison.OrdinalIgnoreCase);

            // Values that are not both strings are compared as text. For example, int 5 and string
            // "5" are equal, and two null values are equal.
            return string.Equals(Value?.ToString(), otherParam?.Value?.ToString());
        }

        public virtual DtoNamedParameter GetDtoObject()
        {
            // The DTO carries the value as text, and a null value stays null.
            return new DtoNamedParameter{
                Name = Name,
                Value = Value?.ToString()
            };
        }
    }
}
