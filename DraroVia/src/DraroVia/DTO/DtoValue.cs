/*
 * Serializable wrapper for one IConvertible value, serialized under the data member name "value".
 */
using System;
using System.Runtime.Serialization;
using DraroVia.DTO;

namespace DraroVia.DTO;

[Serializable]
[DataContract]
public class DtoValue<T> : DtoBase where T : IConvertible
{
    [DataMember(Name = "value")]
    public T Value {get;set;}

    public DtoValue() {}

    public DtoValue(T value)
    {
        Value = value;
    }
}
