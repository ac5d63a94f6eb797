namespace Monitor.Shared.ServerInformation;

/// <summary>
/// The services installed on the host.
/// </summary>
public class ServiceInventoryInfo
{
    public List<InstalledService> Services { get; set; } = [];
}
