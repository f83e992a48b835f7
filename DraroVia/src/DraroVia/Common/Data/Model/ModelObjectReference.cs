/*
 * Empty serializable placeholder for a model object reference; neither constructor stores any
 * state.
 */
namespace DraroVia.Common.Data.Model
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ModelObjectReference
    {
        public ModelObjectReference()
        {
        }

        public ModelObjectReference(ModelObject obj)
        {
        }
    }
}
