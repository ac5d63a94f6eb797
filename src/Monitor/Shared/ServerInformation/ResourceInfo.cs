namespace Monitor.Shared.ServerInformation;

/// <summary>
/// Memory, CPU and disk usage at one tick. Sizes are in gigabytes, shares in percent.
/// </summary>
public class ResourceInfo
{
    public double TotalMemory { get; set; }

    public double FreeMemory { get; set; }

    public double UsedMemory { get; set; }

    public double MemoryUsagePercentage { get; set; }

    public double CpuUsagePercentage { get; set; }

    public List<DiskInfo> Disks { get; set; } = [];
}
