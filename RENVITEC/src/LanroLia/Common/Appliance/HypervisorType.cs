namespace LanroLia.Common.Appliance
{
    /// <summary>
    /// Unknown comes first, so it has value zero and is the default for unset fields.
    /// </summary>
    public enum HypervisorType
    {
        /// <summary>
        /// The unknown hypervisor type.
        /// </summary>
        Unknown,

        /// <summary>
        /// The VMware hypervisor type.
        /// </summary>
        VMware,

        /// <summary>
        /// The HyperV hypervisor type.
        /// </summary>
        HyperV,

        /// <summary>
        /// The KVM hypervisor type.
        /// </summary>
        Kvm
    }
}
