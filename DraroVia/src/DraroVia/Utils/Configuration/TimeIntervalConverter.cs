/*
 * Lets type-descriptor based conversion turn strings into TimeInterval values. Only string sources
 * are accepted, and a string that TimeInterval.TryParse rejects falls through to the base
 * TypeConverter, which throws NotSupportedException instead of returning a value.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace DraroVia.Utils.Configuration
{
    public sealed class TimeIntervalConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string strValue && TimeInterval.TryParse(strValue, out var timeInterval))
            {
                return timeInterval;
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
