/*
 * Internal attribute that holds a byte array of nullability flags; it may appear once per target,
 * it is not inherited, and it applies to classes, events, fields, generic parameters, parameters,
 * properties and return values.
 */
#pragma warning disable

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class |
                    AttributeTargets.Event |
                    AttributeTargets.Field |
                    AttributeTargets.GenericParameter |
                    AttributeTargets.Parameter |
                    AttributeTargets.Property |
                    AttributeTargets.ReturnValue,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// A single flag is wrapped in a one-element array.
        /// </summary>
        public NullableAttribute(byte flag)
        {
            NullableFlags = new[] {flag};
        }
        /// <summary>
        /// Keeps the array reference that is passed in and does not copy it.
        /// </summary>
        public NullableAttribute(byte[] flags)
        {
            NullableFlags = flags;
        }
    }
}
