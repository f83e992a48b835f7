/*
 * Sets a public property on a model object or model reference by reflection; both public overloads
 * feed one private routine, which keeps properties whose name matches exactly, optionally narrows
 * them to those whose type has the same full name, and assigns the value to the first one left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DraroVia.Common.Data.Model.Extensions
{
    public static class ModelObjectExtension
    {
        public static void SetDynamicProperty(this ModelObject modelObject
            , string propertyName
            , object value
            , Type propertyType = null)
        {
            SetDynamicPropertyInternal(modelObject
                , propertyName
                , value
                , propertyType);
        }
        
        public static void SetDynamicProperty(this ModelObjectReference modelObjectReference
            , string propertyName
            , object value
            , Type propertyType = null)
        {
            SetDynamicPropertyInternal(modelObjectReference
                , propertyName
                , value
                , propertyType);
        }
        
        
        private static void SetDynamicPropertyInternal(object model
            , string propertyName
            , object value
            , Type propertyType = null)
        {
            try
            {
                IEnumerable<PropertyInfo> properties = model
                    .GetType()
                    .GetProperties()
                    .Where(p => p.Name == propertyName);

                // Narrowing by full type name chooses between properties that share a name, such
                // as one a derived class hides with a different type.
                if (propertyType != null) 
                {
                    properties = properties.Where(p => p.PropertyType.FullName == propertyType.FullName);
                }
                

                // With no match, the null-conditional call does nothing; a null model, a read-only
                // property or a value of the wrong type throws, and the exception is swallowed
                // below.
                properties.FirstOrDefault()?.SetValue(model, value);
            }
            catch
            {
            }
        }
    }
}
