using System.Collections.Generic;
using System.Linq;
namespace DraroVia.Utils
{
    public static class StringUtil
    {
        /// <summary>
        /// Joins the text of the values that are not null or empty.
        /// </summary>
        public static string JoinFilter<T>(string separator, IEnumerable<T> values)
        {
            // A null sequence gives an empty string. Null items, and items whose text is null or
            // empty, are dropped, so no separators are doubled.
            return string.Join(separator, (values ?? Enumerable.Empty<T>()).Select(v => v?.ToString()).Where(v => !string.IsNullOrEmpty(v)));
        }
    }
}
