namespace Monitor.Shared.ServerInformation;

/// <summary>
/// The processes running on the host.
/// </summary>
public class TaskInfo
{
    public List<ProcessInfo> Processes { get; set; } = [];
}
