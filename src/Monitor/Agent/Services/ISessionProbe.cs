namespace Monitor.Agent.Services;

/// <summary>
/// The users logged in to the host.
/// </summary>
internal interface ISessionProbe
{
    /// <summary>
    /// Each logged-in user's name once; empty when none is logged in or the sessions cannot be read.
    /// </summary>
    IReadOnlyList<string> LoggedInUsers();
}
