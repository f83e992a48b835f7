namespace DraroVia.Utils.Linux.IO
{
    /// <summary>
    /// Looks up identifiers of the disk drives of this machine; every method returns null when nothing matches.
    /// </summary>
    public interface IDiskInfoProvider
    {
        /// <summary>
        /// DiskInfoProvider normalizes serial and WWN arguments with DiskHelper.FixDiskId before
        /// comparing.
        /// </summary>
        string GetWwnBySerial(string serial);

        string GetWwnByName(string devName);

        string GetSerialByWwn(string wwn);

        string GetSerialByName(string devName);
    }
}
