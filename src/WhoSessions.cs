using System;
using System.Collections.Generic;
using System.Linq;

namespace Monitor.Agent.Services.Linux;

/// <summary>
/// The users in the output of <c>who(1)</c>.
/// </summary>
internal static class WhoSessions
{
    /// <summary>
    /// who pads its columns with spaces; a carriage return ends a CRLF line.
    /// </summary>
    private static readonly char[] Separators = [' ', '\t', '\r'];

    /// <summary>
    /// The user name, the first field of each line, once per user in the order of the lines. A
    /// user with several terminals open has several lines.
    /// </summary>
    /// <param name="whoOutput">What <c>who</c> printed.</param>
    public static List<string> Parse(string whoOutput)
    {
        return whoOutput.Split('\n')
            .Select(line => line.Split(Separators, StringSplitOptions.RemoveEmptyEntries))
            .Where(fields => fields.Length > 0)
            .Select(fields => fields[0])
            .Distinct(StringComparer.Ordinal)
            .ToList();
    }
}
