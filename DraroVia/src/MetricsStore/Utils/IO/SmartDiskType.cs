/*
 * Disk type categories; Unknown is value 0, so an unset value reads as Unknown.
 */
namespace MetricsStore.Utils.IO
{
    public enum SmartDiskType
    {
        Unknown,
        HDD,
        SSD,
        NVMe
    }
}
