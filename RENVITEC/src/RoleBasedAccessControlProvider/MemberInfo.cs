/*
 * Describes a member through plain settable properties. String fields default to empty, and
 * MemberOf holds nested MemberInfo entries; the configurator's GetPreconfiguredUserRoles returns
 * sequences of this type.
 */
using System;
using System.Collections.Generic;

namespace RoleBasedAccessControlProvider
{
    public class MemberInfo
    {
        public string Uid { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public MemberType Type { get; set; }
        public IEnumerable<MemberInfo> MemberOf { get; set; } = new List<MemberInfo>();
        public bool IsHidden { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsEditable { get; set; }
        public AccessModifiersType ModificatorType { get; set; }
    }
}
