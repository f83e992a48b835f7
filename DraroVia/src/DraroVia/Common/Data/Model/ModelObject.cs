namespace DraroVia.Common.Data.Model
{
    using DraroVia.Common.Data.Model.OData;
    using System;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [DataContract]
    public class ModelObject : ODataModel, IObjectIdentity
    {
        /// <summary>
        /// Leaves Id as the empty string from its field initializer.
        /// </summary>
        protected ModelObject()
        {
        }

        protected ModelObject(string uid)
        {
            // For example, ModelObject(null) and ModelObject("") both get a new GUID, while
            // ModelObject("abc") keeps "abc".
            if (string.IsNullOrEmpty(uid))
            {
                this.Id = ModelObjectIdGenerator.Generate();
            }
            else
            {
                this.Id = uid;
            }
        }

        [DataMember(Name = "id", Order = 1)]
        public virtual string Id 
        {
            get { return _uid; }
            set { _uid = value; }
        }

        private string _uid = string.Empty;

        private string _copyright = string.Empty;
        [DataMember(Name = "@Copyright", Order = 2)]
        public virtual string Copyright
        {
            get { return _copyright; }
            set { _copyright = value; }
        }

        [DataMember(Name = "name", Order = 3)]
        public virtual string Name { get;  set; }

        [DataMember(Name = "description", Order = 4)]
        public virtual string Description { get; set; }

        /// <summary>
        /// ModelCollection.Initialize sets this to the holding collection; it is not serialized, so
        /// it is lost on a round trip.
        /// </summary>
        [IgnoreDataMember]
        public ModelObject ParentObject { get; set; }

        [IgnoreDataMember]
        public ModelObject ChildrenObject { get; set; }

        public class ModelObjectIdGenerator
        {
            public static string Generate()
            {
                // Format "D" gives 32 hex digits grouped 8-4-4-4-12 by hyphens, 36 characters in
                // all.
                return Guid.NewGuid().ToString("D");
            }
        };
    }
}
