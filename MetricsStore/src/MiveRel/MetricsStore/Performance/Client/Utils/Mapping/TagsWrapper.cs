/*
 * Presents a Dictionary<string, string> as an IDictionary<string, object> without copying, so
 * string tags can be passed to AutoMapper as an object-valued dictionary. All reads go through to
 * the wrapped dictionary, so later changes to it show up here. IsReadOnly reports true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace MiveRel.MetricsStore.Performance.Client.Utils.Mapping;

internal sealed class TagsWrapper : IDictionary<string, object>
{
    private readonly Dictionary<string, string> _tags;

    public TagsWrapper(Dictionary<string, string> tags)
    {
        // A null dictionary is rejected at construction, so no member needs a null check.
        _tags = tags ?? throw new ArgumentNullException(nameof(tags));
    }

    public object this[string key]
    {
        // A missing key throws KeyNotFoundException, the same as the wrapped dictionary.
        get => _tags[key];
        set => throw new NotImplementedException();
    }

    /// <summary>
    /// A live view of the keys, unlike Values below.
    /// </summary>
    public ICollection<string> Keys => _tags.Keys;
    /// <summary>
    /// A snapshot array taken on each access.
    /// </summary>
    public ICollection<object> Values => _tags.Values.ToArray();
    public int Count => _tags.Count;
    public bool IsReadOnly => true;

    public void Add(string key, object value)
    {
        throw new NotImplementedException();
    }

    public void Add(KeyValuePair<string, object> item)
    {
        throw new NotImplementedException();
    }

    public void Clear()
    {
        throw new NotImplementedException();
    }

    public bool Contains(KeyValuePair<string, object> item)
    {
        // Only string values can match. For example, ("n", "1") is found when tags["n"] is "1",
        // but ("n", 1) is not.
        return _tags.TryGetValue(item.Key, out string value)
               && item.Value is string itemValue && itemValue == value;
    }

    public bool ContainsKey(string key)
    {
        return _tags.ContainsKey(key);
    }

    public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
    {
        throw new NotImplementedException();
    }

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
    {
        // Pairs are produced lazily, so changing the wrapped dictionary during enumeration makes
        // its enumerator throw.
        foreach (var tag in _tags)
        {
            yield return new KeyValuePair<string, object>(tag.Key, tag.Value);
        }
    }

    public bool Remove(string key)
    {
        throw new NotImplementedException();
    }

    public bool Remove(KeyValuePair<string, object> item)
    {
        throw new NotImplementedException();
    }

    public bool TryGetValue(string key, [MaybeNullWhen(false)] out object value)
    {
        // A missing key returns false with a null value.
        bool result = _tags.TryGetValue(key, out string tag);

        value = tag;

        return result;
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
