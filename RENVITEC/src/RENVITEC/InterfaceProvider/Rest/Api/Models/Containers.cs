/*
 * Generic wrappers that serialize a sequence under the key "collection", plus paging and
 * sort-order parameters. Collections start out empty rather than null, so a container created
 * without data serializes an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models
{
    [DataContract]
    public class CollectionContainer<T>
    {
        [DataMember(Name = "collection")]
        public IEnumerable<T> Collection { get; set; } = Enumerable.Empty<T>();
    }

    [DataContract]
    public class CollectionPageContainer<T>
    {
        [DataMember(Name = "collection")]
        public IEnumerable<T> Collection { get; set; } = Enumerable.Empty<T>();
    }

    public enum SortOrder
    {
        Asc,
        Desc
    }

    public class PaginationParams
    {
        public int PageSize { get; set; }
        public int PageNumber { get; set; }
        public SortOrder Order { get; set; }
    }

    [DataContract]
    public class CodeResult { }
}
