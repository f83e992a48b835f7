/*
 * Wraps a component uid string. Equality with another uid or with a plain string is ordinal and
 * ignores case, and GetHashCode uses the same comparer, so "AB-1" and "ab-1" match as dictionary
 * keys.
 */
using System;

namespace DraroVia.Common.ComponentModel
{
    public sealed class ComponentUid: IEquatable<ComponentUid>, IEquatable<string>
    {
        private readonly string _uid;

        public ComponentUid(string uid)
        {
            _uid = uid;
        }

        public static ComponentUid Parse(string uid)
        {
            return new ComponentUid(uid);
        }

        public bool Equals(ComponentUid otherParam)
        {
            var otherUid = otherParam?._uid;
            if (otherUid != null)
                return _uid.Equals(otherUid, System.StringComparison.OrdinalIgnoreCase);
            return false;
        }

        /// <summary>
        /// A null or empty string never matches, even if this uid is itself empty.
        /// </summary>
        public bool Equals(string otherParam)
        {
            if (!string.IsNullOrEmpty(otherParam))
                return _uid.Equals(otherParam, System.StringComparison.OrdinalIgnoreCase);
            return false;
        }

        public override string ToString()
        {
            return _uid;
        }

        public override bool Equals(object obj)
        {
            var otherUid = obj as ComponentUid;
            if(otherUid == null)
                return false;
            // Two instances that both wrap null are equal here, although the typed Equals returns
            // false for a null uid on the other side.
            if (_uid == null || otherUid._uid == null)
                return _uid == null && otherUid._uid == null;
            return this.Equals(otherUid);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(_uid);
        }

    }
}
