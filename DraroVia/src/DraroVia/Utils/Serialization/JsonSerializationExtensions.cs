/*
 * Extension that makes ToJsonNew callable on any object by delegating to JsonSerializationHelper.
 */
namespace DraroVia.Utils.Serialization
{
    public static class JsonSerializationExtensions
    {
        public static string ToJsonNew(this object o) => JsonSerializationHelper.ToJsonNew(o);
    }
}
