using DraroVia.Utils.Serialization;

namespace RemoteNodeClient
{
    internal static class JsonExtensions
    {
        public static string ToJsonNew(this object o) => JsonSerializationHelper.ToJsonNew(o);
    }
}
