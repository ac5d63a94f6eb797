namespace Monitor.Shared.ServerInformation;

/// <summary>
/// One installed service: what it is, how it runs now and how it starts.
/// </summary>
public class InstalledService
{
    public string Name { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// How the service runs now, as in <see cref="ServiceState.State"/>.
    /// </summary>
    public string State { get; set; } = string.Empty;

    /// <summary>
    /// Whether the service starts with the host, such as "enabled", "disabled" or "static".
    /// </summary>
    public string StartType { get; set; } = string.Empty;

    /// <summary>
    /// How the service's process is started and tracked, such as "simple", "forking" or "oneshot".
    /// </summary>
    public string ServiceType { get; set; } = string.Empty;

    public string UnitFilePath { get; set; } = string.Empty;
}
