using Monitor.Shared.ServerInformation;

namespace Monitor.Agent.Probes;

/// <summary>
/// The answer to one outbound reachability attempt.
/// </summary>
/// <param name="Outcome">How the attempt ended.</param>
/// <param name="ConnectMilliseconds">The wait that settled the question, when there was one.</param>
internal readonly record struct PortProbe(ProbeOutcome Outcome, int? ConnectMilliseconds = null);
