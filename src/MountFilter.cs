using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;

namespace Monitor.Agent.Services.Linux;

/// <summary>
/// Which entries of the mount table are disks.
/// </summary>
internal static class MountFilter
{
    /// <summary>
    /// Kernel filesystems that hold no data of their own, however large they claim to be.
    /// </summary>
    private static readonly HashSet<string> PseudoFilesystems = new(StringComparer.Ordinal)
    {
        "proc", "sysfs", "tmpfs", "devtmpfs", "devpts", "cgroup", "cgroup2", "securityfs", "debugfs",
        "tracefs", "pstore", "bpf", "mqueue", "hugetlbfs", "configfs", "fusectl", "autofs",
        "binfmt_misc", "efivarfs", "ramfs", "rpc_pipefs", "nsfs"
    };

    /// <summary>
    /// The mounts that are disks. A mount whose format is unknown (<c>null</c>), is a kernel pseudo
    /// filesystem, or has no size is skipped.
    /// </summary>
    /// <param name="drives">The mount table.</param>
    /// <param name="name">The mount point, for the log.</param>
    /// <param name="format">The filesystem type; <c>null</c> when it cannot be read.</param>
    /// <param name="size">The total size in bytes; 0 when it cannot be read.</param>
    public static IEnumerable<T> Disks<T>(
        IEnumerable<T> drives, Func<T, string> name, Func<T, string?> format, Func<T, long> size)
    {
        return drives.Where(drive =>
        {
            var type = format(drive);
            if (type != null && !PseudoFilesystems.Contains(type) && size(drive) > 0)
            {
                return true;
            }

            Log.Debug("{Mount} ({Format}) is not a disk", name(drive), type);
            return false;
        });
    }
}
