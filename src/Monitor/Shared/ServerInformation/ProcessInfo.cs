namespace Monitor.Shared.ServerInformation;

/// <summary>
/// One running process.
/// </summary>
public class ProcessInfo
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;
}
