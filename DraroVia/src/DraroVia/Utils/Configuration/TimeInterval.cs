/*
 * Wraps a TimeSpan for settings text. TryParse turns a string into a value, and the implicit
 * conversions move it to and from TimeSpan. ToString writes the invariant "c" form, which TryParse
 * reads back. Equality and hashing go by the wrapped TimeSpan alone.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace DraroVia.Utils.Configuration
{
    /// <summary>
    /// A time interval for configuration files: "00:00:20" (TimeSpan format), "20s", "5m", "2h", "32d", "500ms" or plain seconds ("20").
    /// </summary>
    [TypeConverter(typeof(TimeIntervalConverter))]
    public readonly struct TimeInterval : IEquatable<TimeInterval>
    {
        private readonly TimeSpan _value;

        public TimeInterval(TimeSpan value)
        {
            _value = value;
        }

        /// <summary>
        /// The cast truncates toward zero: 1.9 seconds gives 1 and -1.9 gives -1.
        /// </summary>
        public int InSeconds => (int)_value.TotalSeconds;

        public static bool TryParse(string text, out TimeInterval result)
        {
            result = default;
            // Trimming lets " 5m " parse; null or blank text is rejected below, leaving result as
            // the zero interval.
            text = text?.Trim();
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            // A plain number is tried before TimeSpan parsing because TimeSpan.TryParse reads "20"
            // as 20 days; here "20" becomes 20 seconds.
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
            {
                result = TimeSpan.FromSeconds(seconds);
                return true;
            }

            if (TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var span))
            {
                result = span;
                return true;
            }

            // The suffix is cut off and the rest read as a number times the unit's seconds: "2h"
            // gives 2 × 3600 = 7200 s and "500ms" gives 0.5 s. Case is ignored, so "5M" is 300 s.
            foreach (var (suffix, unit) in new[] { ("ms", 0.001), ("s", 1.0), ("m", 60.0), ("h", 3600.0), ("d", 86400.0) })
            {
                if (text.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)
                    && double.TryParse(text.Substring(0, text.Length - suffix.Length), NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                {
                    result = TimeSpan.FromSeconds(number * unit);
                    return true;
                }
            }

            return false;
        }

        public static implicit operator TimeSpan(TimeInterval interval) => interval._value;

        public static implicit operator TimeInterval(TimeSpan value) => new TimeInterval(value);

        public bool Equals(TimeInterval other) => _value.Equals(other._value);

        public override bool Equals(object obj) => obj is TimeInterval other && Equals(other);

        public override int GetHashCode() => _value.GetHashCode();

        /// <summary>
        /// Invariant TimeSpan format ("[d.]hh:mm:ss[.fffffff]"), which <see cref="TryParse"/> reads back.
        /// </summary>
        public override string ToString() => _value.ToString("c", CultureInfo.InvariantCulture);
    }
}
