namespace Monitor.Shared.ServerInformation;

/// <summary>
/// The installed-package inventory.
/// </summary>
public class SoftwareInfo
{
    public List<InstalledProgram> Programs { get; set; } = [];
}
