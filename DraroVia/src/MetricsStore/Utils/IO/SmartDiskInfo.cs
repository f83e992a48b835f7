namespace MetricsStore.Utils.IO
{
	/// <summary>
	/// Filled by SmartctlTool from smartctl JSON; setters are internal, so callers outside the
	/// assembly only read it.
	/// </summary>
	public sealed class SmartDiskInfo
	{
		/// <summary>
		/// Gets disk name.
		/// </summary>
		public string Name { get; internal set; }

		/// <summary>
		/// Gets disk model.
		/// </summary>
		public string Model { get; internal set; }

		/// <summary>
		/// Gets disk serial number.
		/// </summary>
		public string Serial { get; internal set; }

		/// <summary>
		/// Gets disk WWN.
		/// </summary>
		public string Wwn { get; internal set; }

		/// <summary>
		/// Gets disk type.
		/// </summary>
		public SmartDiskType Type { get; internal set; }

		/// <summary>
		/// Returns <see langword="true"/> if <see cref="Type"/> is either <see cref="SmartDiskType.SSD"/> or <see cref="SmartDiskType.NVMe"/>, otherwise <see langword="false"/>.
		/// </summary>
		public bool IsSsd => Type == SmartDiskType.SSD || Type == SmartDiskType.NVMe;

		/// <summary>
		/// Gets firmware version.
		/// </summary>
		public string FirmwareVersion { get; internal set; }

		/// <summary>
		/// Gets SATA version.
		/// </summary>
		public string SataVersion { get; internal set; }

		/// <summary>
		/// Gets <see langword="true"/> if S.M.A.R.T. is supported and <see langword="false"/> otherwise.
		/// </summary>
		public bool IsSmartSupportAvailable { get; internal set; }

		/// <summary>
		/// Gets <see langword="true"/> if S.M.A.R.T. support is enabled and <see langword="false"/> otherwise.
		/// </summary>
		public bool IsSmartSupportEnabled { get; internal set; }

		/// <summary>
		/// Gets used defined capacity of drive in bytes
		/// </summary>
		public long Capacity { get; internal set; }

		/// <summary>
		/// Gets logical block size for this device
		/// </summary>
		public int LogicalBlockSize { get; internal set; }

		/// <summary>
		/// Gets physical block size for this device
		/// </summary>
		public int PhysicalBlockSize { get; internal set; }

		/// <summary>
		/// Gets rotation rate of HDD
		/// SSD disks don't have concept of rotation rate
		/// </summary>
		public int RotationRate { get; internal set; }

		/// <summary>
		/// Gets remaining rated write endurance value for SSD and NVMe types, or <see langword="null"/> when the device does not report it.
		/// </summary>
		public double? RemainingRatedWriteEndurance { get; internal set; }
	}
}
