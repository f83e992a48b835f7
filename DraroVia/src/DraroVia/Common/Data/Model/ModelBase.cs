using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace DraroVia.Common.Data.Model
{
    /// <summary>
    ///     Base class for compute API model classes.
    /// </summary>
    [DataContract]
    public abstract class ModelBase
    {
        /// <summary>
        /// Protected, so only derived model classes construct it; it holds no state.
        /// </summary>
        protected ModelBase()
        {
        }
    }
}
