/*
 * Tree node for a disk-like device and its nested devices. GetDisks walks the subtree depth-first
 * and yields each parent before its children. LogicalNameEqualsTo searches this node and that
 * whole subtree for a logical name.
 */
using System.Collections.Generic;
using System.Linq;

namespace MetricsStore.Utils.IO;

public sealed class LshwDiskInfo
{
    public string Id { get; set; }

    public LshwDiskLogicalName LogicalName { get; set; }

    public string Description { get; set; }

    public string Serial { get; set; }

    public List<LshwDiskInfo> Children { get; } = new();

    public IEnumerable<LshwDiskInfo> GetDisks()
    {
        foreach (LshwDiskInfo child in Children)
        {
            yield return child;
            foreach (LshwDiskInfo grandchild in child.GetDisks())
            {
                yield return grandchild;
            }
        }
    }

    public bool LogicalNameEqualsTo(string name)
    {
        // Nodes without a LogicalName are skipped rather than causing a failure.
        return LogicalName?.Equals(name) == true || GetDisks().Any(i => i.LogicalName?.Equals(name) == true);
    }
}
