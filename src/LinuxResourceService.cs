using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using Monitor.Shared.ServerInformation;
using Serilog;

namespace Monitor.Agent.Services.Linux;

/// <summary>
/// Tick-time memory, CPU and disk usage.
///
/// <para><b>Memory and CPU.</b> Memory comes from <c>/proc/meminfo</c>. CPU usage is derived
/// from two <c>/proc/stat</c> reads, since Linux reports accumulated ticks rather than a
/// percentage. The first tick waits one sample window; every later tick compares with the
/// previous one, kept on this instance.</para>
///
/// <para><b>Disk.</b> Every mount that fails to read is skipped and the rest still reach the
/// report: <c>DriveInfo.GetDrives()</c> enumerates the mount table.</para>
/// </summary>
[SupportedOSPlatform("linux")]
internal class LinuxResourceService : IInformationService<ResourceInfo>
{
    private const string MeminfoPath = "/proc/meminfo";
    private const string StatPath = "/proc/stat";

    private static readonly TimeSpan FirstSampleWindow = TimeSpan.FromMilliseconds(200);

    /// <summary>
    /// The default sample is invalid, which makes the first tick wait for a window. The baseline
    /// lives on the instance, so the same instance must serve every tick.
    /// </summary>
    private CpuSample _previous;

    public ResourceInfo GetInfo()
    {
        var info = new ResourceInfo();
        var memory = MemoryReading.Parse(ReadOrEmpty(MeminfoPath));
        info.TotalMemory = memory.TotalGb;
        info.FreeMemory = memory.AvailableGb;
        info.UsedMemory = memory.UsedGb;
        info.MemoryUsagePercentage = memory.UsagePercentage;
        info.CpuUsagePercentage = CpuUsage();
        info.Disks.AddRange(Disks());
        return info;
    }

    private double CpuUsage()
    {
        var current = CpuSample.Parse(ReadOrEmpty(StatPath));
        if (!_previous.IsValid)
        {
            // The first tick blocks the caller for the window. Usage is then measured between the
            // two reads taken 200 ms apart.
            Thread.Sleep(FirstSampleWindow);
            var sampled = CpuSample.Parse(ReadOrEmpty(StatPath));
            // The later read becomes the baseline for the next tick.
            _previous = sampled;
            // The later sample measures against the earlier one.
            return sampled.UsageSince(current);
        }

        // Usage covers the whole span since the previous tick, not a fixed window.
        var usage = current.UsageSince(_previous);
        _previous = current;
        return usage;
    }

    private IEnumerable<DiskInfo> Disks()
    {
        DriveInfo[] drives;
        try
        {
            drives = DriveInfo.GetDrives();
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Could not read the mount table");
            // When the mount table cannot be read, the report carries no disks.
            yield break;
        }

        // The filter gets the guarded readers, so a mount whose format or size throws does not
        // stop the filter.
        foreach (var drive in MountFilter.Disks(drives, d => d.Name, SafeFormat, SafeSize))
        {
            // yield return cannot sit inside a try that has a catch, so the disk is built in the
            // try and yielded after it.
            DiskInfo disk;
            try
            {
                var totalGb = Gigabytes(drive.TotalSize);
                var availableGb = Gigabytes(drive.AvailableFreeSpace);
                // Used space counts reserved blocks as used. Usable is used plus what is available
                // to an unprivileged user, as df does. For example, 100 total, 10 free and 5
                // available give 90 used and 95 usable, which is 94.7%.
                var usedGb = Gigabytes(drive.TotalSize - drive.TotalFreeSpace);
                var usableGb = usedGb + availableGb;
                disk = new DiskInfo
                {
                    DiskName = drive.Name,
                    DiskSize = totalGb,
                    DiskFreeSpace = availableGb,
                    DiskUsedSpace = usedGb,
                    DiskUsagePercentage = ResourceMath.SafePercentage(usedGb, usableGb)
                };
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not measure {Mount}", drive.Name);
                continue;
            }

            yield return disk;
        }
    }

    /// <summary>
    /// GiB with three decimals.
    /// </summary>
    private static double Gigabytes(long bytes)
    {
        // For example, 1610612736 bytes gives 1.5.
        return Math.Round(bytes / 1024.0 / 1024.0 / 1024.0, 3);
    }

    /// <summary>
    /// A format that cannot be read resolves to <c>null</c>.
    /// </summary>
    private static string? SafeFormat(DriveInfo drive)
    {
        try
        {
            return drive.DriveFormat;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// A size that cannot be read resolves to zero.
    /// </summary>
    private static long SafeSize(DriveInfo drive)
    {
        try
        {
            return drive.TotalSize;
        }
        catch
        {
            return 0;
        }
    }

    private static string ReadOrEmpty(string path)
    {
        try
        {
            return File.ReadAllText(path);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Could not read {Path}", path);
            return string.Empty;
        }
    }
}
