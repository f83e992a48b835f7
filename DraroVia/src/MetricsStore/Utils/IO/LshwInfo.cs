/*
 * Models the storage tree reported by lshw, in which each storage controller owns a tree of disk
 * nodes. The constructor drops controllers that hold no disks, and GetDisks flattens every
 * remaining tree. The two lookups map a device name to its controller's Id or to its own
 * description, checking only each controller's direct children.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MetricsStore.Utils.IO
{
    public sealed class LshwInfo
    {
        public List<LshwStorageInfo> Storages { get; }

        public LshwInfo(IEnumerable<LshwStorageInfo> storages = null)
        {
            if (storages == null)
                storages = Array.Empty<LshwStorageInfo>();

            // Storages without any disk are dropped; the List copy below evaluates this deferred
            // filter once.
            storages = storages.Where(i => i.GetDisks().Any());

            Storages = new List<LshwStorageInfo>(storages);
        }

        public IEnumerable<LshwDiskInfo> GetDisks()
        {
            foreach (var child in Storages.SelectMany(i => i.GetDisks()))
                yield return child;
        }

        public string GetBusProtocol(string devName)
        {
            if (string.IsNullOrEmpty(devName))
                return "";

            // Only direct children are matched, so a device nested deeper than one level yields ""
            // here and in GetDeviceType.
            var bus = (from i in Storages
                       where i.Children.Any(i => i.LogicalNameEqualsTo(devName))
                       select i).FirstOrDefault();

            return bus?.Id ?? "";
        }

        public string GetDeviceType(string devName)
        {
            if (string.IsNullOrEmpty(devName))
                return "";

            var device = (from i in Storages
                          from j in i.Children
                          where j.LogicalNameEqualsTo(devName)
                          select j).FirstOrDefault();
            
            return device?.Description ?? "";
        }
    }

    public sealed class LshwStorageInfo
    {
        public string Id { get; set; }

        /// <summary>
        /// Gets all disks associated with this storage
        /// </summary>
        public IEnumerable<LshwDiskInfo> GetDisks()
        {
            // Pre-order walk: each child is yielded before its own descendants.
            foreach (var child in Children)
            {
                yield return child;
                foreach (var grandchild in child.GetDisks())
                    yield return grandchild;
            }
        }

        /// <summary>
        /// Created up front, so Children is never null even when no children are added.
        /// </summary>
        public List<LshwDiskInfo> Children { get; } = new List<LshwDiskInfo>();
    }
}
