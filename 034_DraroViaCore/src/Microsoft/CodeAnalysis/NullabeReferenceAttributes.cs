#pragma warning disable 1591

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
      AttributeTargets.Class |
      AttributeTargets.Property |
      AttributeTargets.Field |
      AttributeTargets.Event |
      AttributeTargets.Parameter |
      AttributeTargets.ReturnValue |
      AttributeTargets.GenericParameter,
      AllowMultiple = false,
      Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        public NullableAttribute(byte nullableByte) => NullableFlags = new byte[] { nullableByte };
        public NullableAttribute(byte[] nullableBytes) => NullableFlags = nullableBytes;
    }
}
