namespace Monitor.Shared.ServerInformation;

/// <summary>
/// One mounted disk. Sizes are in gigabytes, the usage in percent.
/// </summary>
public class DiskInfo
{
    /// <summary>
    /// The mount point.
    /// </summary>
    public string DiskName { get; set; } = string.Empty;

    public double DiskSize { get; set; }

    public double DiskFreeSpace { get; set; }

    public double DiskUsedSpace { get; set; }

    public double DiskUsagePercentage { get; set; }
}
