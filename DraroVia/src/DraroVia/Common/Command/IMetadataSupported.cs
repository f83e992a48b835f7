/*
 * Converter pair that turns an object into a string map and rebuilds an object from such a map.
 */
using System.Collections.Generic;

namespace DraroVia.Common.Command
{
    public interface IMetadataSupported
    {
        IReadOnlyDictionary<string, string> GetObjectMetadata(object obj); 
        object CreateObjectByMetadata(IReadOnlyDictionary<string, string> metadata);
    }
}
