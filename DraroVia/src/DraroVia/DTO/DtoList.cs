/*
 * Wraps collections of DtoBase items in data-contract lists that can be enumerated directly. The
 * generic list keeps its items in a public Items list. Derived lists fill Items in their own
 * constructors, after the protected empty base constructor runs, by wrapping raw values in
 * DtoValue or objects in DtoContainer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace DraroVia.DTO;

/// <summary>
/// Container for a collection of contained items.
/// </summary>
[DataContract]
public abstract class DtoList : DtoBase
{
    /// <summary>
    /// Gets the underlying collection of items as the specified class.
    /// </summary>
    public abstract IEnumerable<T> GetItems<T>() where T : DtoBase;
}

[DataContract]
public class DtoList<TItem> : DtoList, IEnumerable<TItem>, IEnumerable where TItem : DtoBase
{
    [DataMember]
    public List<TItem> Items;

    public DtoList(List<TItem>? items)
    {
        // The given list is stored by reference, so later changes to it show through; null becomes
        // an empty list.
        Items = items ?? new List<TItem>();
    }

    public DtoList(IEnumerable<TItem>? items)
    {
        Items = items != null ? new List<TItem>(items) : new List<TItem>();
    }

    protected DtoList() { }

    #region Enumerable overrides

    /// <summary>
    /// Yields null rather than throwing when Items cannot be viewed as IEnumerable&lt;T&gt;.
    /// </summary>
    public override IEnumerable<T> GetItems<T>() where T: class => Items as IEnumerable<T>;
    public IEnumerator<TItem> GetEnumerator() => Items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    #endregion
}

[DataContract]
public class DtoValueList<TU> : DtoList<DtoValue<TU>> where TU : class, IConvertible
{
    public DtoValueList(IEnumerable<TU> items)
    {
        Items = items.Select(it => new DtoValue<TU>(it)).ToList();
    }

    public DtoValueList(List<object> items)
    {
        // Items that are not TU become DtoValue entries holding null.
        Items = items.Select(it => new DtoValue<TU>(it as TU)).ToList();
    }
}

[DataContract]
public class DtoContainerList<TU> : DtoList<DtoContainer<TU>> where TU : class, new()
{
    public DtoContainerList(IEnumerable<TU> items)
    {
        Items = items.Select(it => new DtoContainer<TU>(it)).ToList();
    }
}
