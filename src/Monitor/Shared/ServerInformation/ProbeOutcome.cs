namespace Monitor.Shared.ServerInformation;

/// <summary>
/// How one outbound connection attempt ended.
/// </summary>
public enum ProbeOutcome
{
    /// <summary>
    /// The connection was accepted.
    /// </summary>
    Connected,

    /// <summary>
    /// The host answered that nothing listens on the port.
    /// </summary>
    Refused,

    /// <summary>
    /// No answer came within the wait.
    /// </summary>
    TimedOut,

    /// <summary>
    /// The host could not be reached or its name not resolved.
    /// </summary>
    Unreachable
}
