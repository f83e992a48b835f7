namespace DraroVia.Utils.Linux.IO
{
    public static class DiskHelper
    {
        /// <summary>
        /// Normalizes a disk WWN or serial so that values from udev/lsblk ("0x5000c500a1b2c3d4"),
        /// smartctl ("5 000c50 0a1b2c3d4") and Telegraf match: white space and the "0x" prefix are removed, hex is lower case.
        /// </summary>
        public static string FixDiskId(string diskId)
        {
            // Null stays null, and blank text becomes empty.
            if (string.IsNullOrWhiteSpace(diskId))
            {
                return diskId?.Trim();
            }

            // Splits on any white space: "5 000c50 0a1b2c3d4" becomes "5000c500a1b2c3d4".
            var id = string.Concat(diskId.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries));
            // A bare "0x" is left as it is because the length must exceed 2.
            if (id.Length > 2 && id.StartsWith("0x", System.StringComparison.OrdinalIgnoreCase))
            {
                id = id.Substring(2).ToLowerInvariant();
            }

            return id;
        }
    }
}
