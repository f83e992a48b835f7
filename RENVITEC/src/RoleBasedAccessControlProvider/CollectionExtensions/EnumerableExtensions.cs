namespace RoleBasedAccessControlProvider.CollectionExtensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The items, or an empty sequence for null.
        /// </summary>
        public static IEnumerable<T> OrEmpty<T>(this IEnumerable<T> items)
        {
            // Lets callers pass null for an optional list, as ChangeGroupRoles does.
            return items ?? Enumerable.Empty<T>();
        }
    }
}
