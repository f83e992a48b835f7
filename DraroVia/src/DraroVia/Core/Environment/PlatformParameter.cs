/*
 * Immutable name-value pair for a platform parameter; the value is stored as an object and read
 * back in its string form.
 */
using DraroVia.Utils;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Concurrent;
using DraroVia.Common.Configuration;

namespace DraroVia.Core.Environment
{
    class PlatformParameter : IPlatformParameter
    {
        readonly string _name;
        object _value;

        public PlatformParameter(string name, object value)
        {
            _name = name;
            _value = value;
        }

        public string Value
        {
            // A null value reads as null, not as an empty string.
            get { return _value?.ToString(); }
        }

        public string Name
        {
            get { return _name; }
        }
    }
}
