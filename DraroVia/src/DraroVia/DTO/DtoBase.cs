using System;
using System.Runtime.Serialization;

namespace DraroVia.DTO;

/// <summary>
/// Base of all data transfer objects: an object identified by its <see cref="Uid"/>.
/// </summary>
[Serializable]
[DataContract]
public abstract class DtoBase
{
    /// <summary>
    /// Gets or sets the identifier of the object.
    /// </summary>
    [DataMember]
    public virtual string Uid { get; set; }

    /// <summary>
    /// For serializers and subclasses; Uid stays null until it is set.
    /// </summary>
    protected DtoBase() { }

    protected DtoBase(string uid)
    {
        Uid = uid;
    }
}
