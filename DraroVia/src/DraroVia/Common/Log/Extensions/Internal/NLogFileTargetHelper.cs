/*
 * Maps option names to writable FileTarget properties and sets them from strings. The constructor
 * resolves each name in NLogFileTargetAttributes.AllAttributes by reflection into a
 * case-insensitive dictionary, warning about names it cannot find; SetOption then converts the
 * text to the property's type and assigns it.
 */
using NLog;
using NLog.Layouts;
using NLog.Targets;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace DraroVia.Common.Log.Extensions.Internal
{

    internal sealed class NLogFileTargetHelper
    {
        private readonly Dictionary<string, PropertyInfo> _properties;

        public NLogFileTargetHelper()
        {
            // Case-insensitive keys let "archiveabovesize" and "ArchiveAboveSize" reach the same
            // property.
            _properties = new Dictionary<string, PropertyInfo>(StringComparer.InvariantCultureIgnoreCase);
            var logger = NLog.LogManager.GetCurrentClassLogger();

            try
            {
                var fileTargetType = typeof(FileTarget);
                foreach (var attr in NLogFileTargetAttributes.AllAttributes)
                {
                    var property = fileTargetType.GetProperty(attr, BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.SetProperty | BindingFlags.GetProperty);

                    if (property != null)
                    {
                        _properties.Add(attr, property);
                        continue;
                    }

                    logger.Warn($"Property for option '{attr}' not found.");
                }

            }
            catch (Exception ex)
            {
                // The failure is logged, not thrown, so names added before it stay settable and
                // the rest are reported as unknown.
                logger.Error(ex, "Log rotate initialization failed.");
            }
        }

        public void SetOption(FileTarget fileTarget, string option, string value)
        {
            if (_properties.TryGetValue(option, out var property))
            {
                var optionValue = ConvertValueToType(value, property.PropertyType);

                property.SetValue(fileTarget, optionValue);
            }
            else
            {
                // Unknown names throw rather than being ignored, so a misspelled option surfaces
                // when it is applied.
                throw new ArgumentException($"Unknown log rotate option '{option}'.");
            }
        }

        /// <summary>
        /// Checks the target type in a fixed order; e.g. "true" becomes a bool for a bool property
        /// and "10485760" a long for a long property. Enum names parse ignoring case.
        /// </summary>
        private static object ConvertValueToType(string value, Type type)
        {
            try
            {
                if (type == typeof(string))
                {
                    return value;
                }

                if (type == typeof(bool))
                {
                    return Convert.ToBoolean(value);
                }

                if (type == typeof(int))
                {
                    return Convert.ToInt32(value);
                }

                if (type == typeof(long))
                {
                    return Convert.ToInt64(value);
                }

                if (type.IsEnum)
                {
                    return Enum.Parse(type, value, true);
                }

                if (type == typeof(Encoding))
                {
                    return Encoding.GetEncoding(value);
                }

                if (type == typeof(LineEndingMode))
                {
                    return LineEndingMode.FromString(value);
                }

                if (type == typeof(Layout))
                {
                    return Layout.FromString(value);
                }

                // Any other type ends here; the catch below rewraps this and every conversion
                // error as InvalidOperationException, with the original as inner exception.
                throw new ArgumentException("Unknown type.", nameof(type));

            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Cannot parse option value.", ex);
            }
        }
    }
}
