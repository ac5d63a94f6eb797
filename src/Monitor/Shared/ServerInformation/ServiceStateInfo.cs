namespace Monitor.Shared.ServerInformation;

/// <summary>
/// The running state of every service on the host.
/// </summary>
public class ServiceStateInfo
{
    public List<ServiceState> States { get; set; } = [];
}
