namespace Monitor.Shared.ServerInformation;

/// <summary>
/// One installed memory module.
/// </summary>
public class MemoryModuleInfo
{
    public double CapacityGb { get; set; }

    /// <summary>
    /// The rated speed; 0 when the firmware does not give one.
    /// </summary>
    public int SpeedMhz { get; set; }

    public string Manufacturer { get; set; } = string.Empty;

    public string PartNumber { get; set; } = string.Empty;
}
