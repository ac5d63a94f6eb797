/*
 * One package's name, version and publisher, a single entry of the software report's package list.
 */
namespace Monitor.Shared.ServerInformation;

/// <summary>
/// One installed package.
/// </summary>
public class InstalledProgram
{
    public string Name { get; set; } = string.Empty;

    public string Version { get; set; } = string.Empty;

    public string Publisher { get; set; } = string.Empty;
}
