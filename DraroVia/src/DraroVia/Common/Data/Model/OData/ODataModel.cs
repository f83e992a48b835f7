/*
 * Abstract base that adds OData annotation properties to models. The constructor stamps ODataType
 * with the runtime class name, so a TaskModel instance reports "TaskModel".
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Xml.Serialization;
namespace DraroVia.Common.Data.Model.OData
{
    public abstract class ODataModel : ModelBase
    {
        #region Constructors

        public ODataModel()
        {
            // GetType returns the most derived type, not ODataModel.
            this.ODataType = this.GetType().Name;
        }

        #endregion

        #region Properties

        [DataMember(Name = "@odata.type")]
        [Required]
        public string ODataType { get; set; }

        [DataMember(Name = "@odata.context")]
        public string ODataContext { get; set; }

        [DataMember(Name = "@odata.id")]
        public virtual string ODataId { get; }

        /// <summary>
        /// Follows the XmlSerializer convention in which an XxxSpecified property decides whether
        /// Xxx is written, so ODataContext is emitted only when it is non-null.
        /// </summary>
        [XmlIgnore]
        public bool ODataContextSpecified { get { return this.ODataContext != null; } }

        [XmlIgnore]
        public string CustomODataId { get; set; }
        #endregion
	}
}
