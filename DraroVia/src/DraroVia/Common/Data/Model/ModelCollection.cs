/*
 * Abstract base for serializable collections of model objects. Initialize copies the supplied
 * objects into MembersObjects and points each one's ParentObject back at this collection. The
 * count and the member references are serialized from that list in place of the list itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;


namespace DraroVia.Common.Data.Model
{
    [DataContract]
    public abstract class ModelCollection : ModelObject
    {
        #region Constructors

        /// <summary>
        /// Passing null to the base constructor makes ModelObject generate a fresh GUID id.
        /// </summary>
        protected ModelCollection() : base(null) { }

        protected ModelCollection(string uid, string name = null, string description = null) : base(uid)
        {
            this.Name = name;
            this.Description = description;
        }

        #endregion

        public abstract Type GetItemType();

        public virtual void Initialize(IEnumerable<ModelObject> collection, string uid = "")
        {
            // ToList copies the sequence, so later changes to the caller's collection do not reach
            // the members; a null collection throws.
            this.MembersObjects = collection.ToList();
            this.MembersObjects.ForEach(item => item.ParentObject = this);
        }

        [IgnoreDataMember]
        public virtual List<ModelObject> MembersObjects { get; set; }

        /// <summary>
        /// Reports 0 rather than failing when MembersObjects is still null.
        /// </summary>
        [DataMember(Name = "membersCount")]
        public virtual int MembersCount { get => MembersObjects?.Count ?? 0; }

        [DataMember(Name = "members")]
        public virtual List<ModelObjectReference> MembersRef
        {
            get
            {
                // Yields one reference per member, or null when MembersObjects is null.
                return this.MembersObjects?.Select(entry => new ModelObjectReference()).ToList();
            }
        }
    }
}
