namespace Monitor.Shared.ServerInformation;

/// <summary>
/// The host's identity, processor, memory, display controllers and operating system. A value
/// the host does not give stays empty.
/// </summary>
public class HardwareInfo
{
    public string Manufacturer { get; set; } = string.Empty;

    public string Model { get; set; } = string.Empty;

    public string SerialNumber { get; set; } = string.Empty;

    public string BiosVersion { get; set; } = string.Empty;

    public DateTime? BiosDate { get; set; }

    public string CpuName { get; set; } = string.Empty;

    public int CpuCores { get; set; }

    public int CpuLogicalProcessors { get; set; }

    /// <summary>
    /// The installed modules' sum when they are known, otherwise the kernel's total.
    /// </summary>
    public double TotalMemoryGb { get; set; }

    public List<MemoryModuleInfo> MemoryModules { get; set; } = [];

    /// <summary>
    /// One name per display controller.
    /// </summary>
    public List<string> Gpus { get; set; } = [];

    /// <summary>
    /// The operating system's display name, such as "Debian GNU/Linux 12 (bookworm)".
    /// </summary>
    public string OsCaption { get; set; } = string.Empty;
}
