namespace Monitor.Shared.ServerInformation;

/// <summary>
/// One service and its running state.
/// </summary>
public class ServiceState
{
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// How the service runs now, such as "running", "exited", "dead" or "failed".
    /// </summary>
    public string State { get; set; } = string.Empty;
}
