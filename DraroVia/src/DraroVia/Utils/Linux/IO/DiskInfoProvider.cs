/*
 * Answers disk lookups from one cached table holding name, serial and WWN per disk. Each public
 * method normalizes its input and calls Find. Under a lock, Find reloads the table from lsblk's
 * JSON when it is missing or over a minute old, then returns the first matching row or null.
 * Serials and WWNs are stored after DiskHelper.FixDiskId, so they compare in normalized form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraroVia.Common.Log;
using Newtonsoft.Json.Linq;
using NLog;

namespace DraroVia.Utils.Linux.IO
{
    /// <summary>
    /// <see cref="IDiskInfoProvider"/> reading the disks from 'lsblk' (refreshed at most once a minute).
    /// </summary>
    public class DiskInfoProvider : IDiskInfoProvider
    {
        private const string ListDisksCmd = "lsblk --json --nodeps --output NAME,SERIAL,WWN";

        private static readonly TimeSpan CacheTime = TimeSpan.FromMinutes(1);

        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();
        private readonly object _lock = new object();
        /// <summary>
        /// Null until the first lookup; each reload replaces the whole list instead of editing it.
        /// </summary>
        private List<(string Name, string Serial, string Wwn)> _disks;
        private DateTime _readTime;

        public string GetWwnBySerial(string serial)
        {
            serial = DiskHelper.FixDiskId(serial);
            // The empty check keeps a blank serial from matching disks that report no serial.
            return Find(d => !string.IsNullOrEmpty(serial) && d.Serial == serial)?.Wwn;
        }

        public string GetWwnByName(string devName)
        {
            // GetName strips spaces and "/dev/", so "/dev/sda" and "sda" both match the lsblk name
            // "sda".
            return Find(d => d.Name == GetName(devName))?.Wwn;
        }

        public string GetSerialByWwn(string wwn)
        {
            wwn = DiskHelper.FixDiskId(wwn);
            return Find(d => !string.IsNullOrEmpty(wwn) && d.Wwn == wwn)?.Serial;
        }

        public string GetSerialByName(string devName)
        {
            return Find(d => d.Name == GetName(devName))?.Serial;
        }

        private static string GetName(string devName)
        {
            return devName?.Trim().Replace("/dev/", string.Empty);
        }

        private (string Name, string Serial, string Wwn)? Find(Func<(string Name, string Serial, string Wwn), bool> predicate)
        {
            lock (_lock)
            {
                if (_disks == null || DateTime.UtcNow - _readTime > CacheTime)
                {
                    _disks = ReadDisks();
                    _readTime = DateTime.UtcNow;
                }

                // Casting to the nullable tuple makes FirstOrDefault return null on no match,
                // instead of a tuple of nulls.
                return _disks.Where(predicate).Select(d => ((string, string, string)?)d).FirstOrDefault();
            }
        }

        private List<(string Name, string Serial, string Wwn)> ReadDisks()
        {
            try
            {
                var output = ShellHelper.CreateCommand(ListDisksCmd).SetTimeout(TimeSpan.FromSeconds(10)).Execute().Output;

                return JObject.Parse(output)["blockdevices"]
                    .Select(d => ((string)d["name"], DiskHelper.FixDiskId((string)d["serial"]), DiskHelper.FixDiskId((string)d["wwn"])))
                    .ToList();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to read disk drives [cmd: '{0}']", ListDisksCmd);
                // The empty list is cached like a real read, so lookups return null until the next
                // read a minute later.
                return new List<(string, string, string)>();
            }
        }
    }
}
