namespace Monitor.Agent.Services.Linux;

/// <summary>
/// Calls to <c>systemctl</c>.
/// </summary>
internal static class Systemctl
{
    /// <summary>
    /// What systemctl printed; empty when it could not run or failed without output.
    /// </summary>
    public static string Run(params string[] arguments)
    {
        return CommandOutput.Run("systemctl", arguments) ?? string.Empty;
    }
}
