using System.Linq;
using System.Runtime.Serialization;


namespace DraroVia.Common.Data.Model.Platform
{
    /// <summary>
    /// Container class representing collection of model items.
    /// </summary>
    [DataContract]
    public class ApiModelsCollection<T> : ApiCollection<T> where T : ModelObject, new()
    {
        public ApiModelsCollection(string uid = null, string name = null, string description = null) :
            base(uid, name, description) 
        {
        }
       

        /// <summary>
        /// Gets the item by specified identifier (most often item has secondary key named Id).
        /// </summary>
        /// <param name="id">The child Id.</param>
        /// <returns>The child item with the specified Id.</returns>
        public override T this[string id]
        {
            get
            {
                // Null when the list is null or no member matches. The comparison is ordinal and
                // case-sensitive, and a member with a null Id throws.
                return this.MembersObjects?.FirstOrDefault(entry => entry.Id.Equals(id));
            }
        }
    }
}
