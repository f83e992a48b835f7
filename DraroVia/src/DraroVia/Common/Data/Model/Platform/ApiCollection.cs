using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace DraroVia.Common.Data.Model.Platform
{
    /// <summary>
    /// Container class representing a generic collection of items.
    /// </summary>
    [DataContract]
    public abstract class ApiCollection<T> : ModelObject where T : class, new()
    {
        /// <summary>
        /// Passing uid on to the base means a null or empty uid gets a generated Id.
        /// </summary>
        public ApiCollection(string uid = null, string name = null, string description = null) :
            base(uid)
        {
            Name = name;
            Description = description;
        }

        /// <summary>
        /// Gets or sets the list of members of collection
        /// </summary>
        [IgnoreDataMember]
        public virtual List<T> ItemMembers { get; set; }

        /// <summary>
        /// Gets the item by specified identifier (most often item has secondary key named Id).
        /// </summary>
        /// <param name="id">The child Id.</param>
        /// <returns>The child item with the specified Id.</returns>
        public abstract T this[string id] { get; }

        /// <summary>
        /// Gets or sets the list of members of collection
        /// </summary>
        [IgnoreDataMember]
        public virtual List<T> MembersObjects
        {
            get => ItemMembers;
            // Stores the list and also assigns it to a Members member bound at runtime on the
            // concrete type. A subclass without a writable Members member makes this throw.
            set
            {
                ItemMembers = value;
                ((dynamic)this).Members = value;
            }
        }

        /// <summary>
        /// Returns the generic argument, including for subclasses that do not override it.
        /// </summary>
        public virtual Type GetItemType()
        {
            return typeof(T);
        }
    }
}
