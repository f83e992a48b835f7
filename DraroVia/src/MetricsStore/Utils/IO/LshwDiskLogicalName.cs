/*
 * Holds one or more logical names of a disk as a read-only string collection. Equals(string) tests
 * membership, so a device listed under several names matches any of them. The mutating ICollection
 * members throw NotSupportedException.
 */
using System.Collections;
using System.Collections.Generic;

namespace MetricsStore.Utils.IO;

public sealed class LshwDiskLogicalName : ICollection<string>
{
    private readonly List<string> _names;

    public LshwDiskLogicalName(string name) => _names = new List<string> { name };

    public LshwDiskLogicalName(IEnumerable<string> names) => _names = new List<string>(names);

    /// <summary>
    /// This overload takes a string and does not override object.Equals; it tests membership, so
    /// for names ["a", "b"], Equals("b") is true.
    /// </summary>
    public bool Equals(string name) => _names.Contains(name);

    public override string ToString()
    {
        if (_names.Count == 1)
        {
            return _names[0];
        }

        if (_names.Count > 1)
        {
            // For example, names ["a", "b"] print as "a; b". A set built from an empty sequence
            // prints "(empty)".
            return string.Join("; ", _names);
        }

        return "(empty)";
    }

    /// <summary>
    /// The cast is explicit, so a string turns into a one-name set only where a cast is written.
    /// </summary>
    public static explicit operator LshwDiskLogicalName(string name) => new(name);

    #region ICollection and IEnumerable implementation

    int ICollection<string>.Count => _names.Count;
    bool ICollection<string>.IsReadOnly => true;
    void ICollection<string>.Add(string item) => throw new System.NotSupportedException();
    void ICollection<string>.Clear() => throw new System.NotSupportedException();
    bool ICollection<string>.Contains(string item) => _names.Contains(item);
    void ICollection<string>.CopyTo(string[] array, int arrayIndex) => _names.CopyTo(array, arrayIndex);
    bool ICollection<string>.Remove(string item) => throw new System.NotSupportedException();
    IEnumerator<string> IEnumerable<string>.GetEnumerator() => _names.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => _names.GetEnumerator();

    #endregion
}
