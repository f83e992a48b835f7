/*
 * Marker attribute with no data, usable only on fields and properties.
 */
using System;

namespace DraroVia.DTO.Annotations;

[AttributeUsage(AttributeTargets.Field|AttributeTargets.Property)]
public class CryptoPropertyAttribute : Attribute
{
    public CryptoPropertyAttribute()
    {
    }
}
