using System;
using System.Runtime.Serialization;

namespace DraroVia.DTO;

/// <summary>
/// Transport container for an object, used by the distributed storage. These items curry
/// objects across the network.
/// </summary>
[Serializable]
[DataContract]
public abstract class DtoContainer : DtoBase
{
    /// <summary>
    /// Gets the value of this container as an instance of the specified class.
    /// </summary>
    public abstract T? GetValue<T>() where T : class, new();

    /// <summary>
    /// Gets the value of this container as any object.
    /// </summary>
    public abstract object Value { get; }
}

/// <summary>
/// Transport container for an object, used by the distributed storage. These items curry
/// objects across the network.
/// </summary>
[Serializable]
[DataContract]
public class DtoContainer<T> : DtoContainer where T : class, new()
{
    /// <summary>
    /// Null when the value is null or is not a TU.
    /// </summary>
    public override TU? GetValue<TU>() where TU : class => _value as TU;

    public override object Value => _value;

    /// <summary>
    /// The wire name is "value", so renaming the field keeps the serialized form.
    /// </summary>
    [DataMember(Name = "value")]
    private T? _value = default(T);

    public DtoContainer(T value)
    {
        _value = value;
    }

    public static implicit operator DtoContainer<T>(T obj)
    {
        return new DtoContainer<T>(obj);
    }

    /// <summary>
    /// A null container throws NullReferenceException here.
    /// </summary>
    public static implicit operator T?(DtoContainer<T> t)
    {
        return t._value;
    }
}
