using System;

namespace Monitor.Agent.Services.Linux;

/// <summary>
/// The operating system's name, from <c>/etc/os-release</c>.
/// </summary>
internal static class OsRelease
{
    private const string PrettyNameKey = "PRETTY_NAME=";

    /// <summary>
    /// The <c>PRETTY_NAME</c> value without its quotes, such as "Debian GNU/Linux 12 (bookworm)";
    /// empty when the file has none.
    /// </summary>
    /// <param name="osRelease">The text of <c>/etc/os-release</c>.</param>
    public static string PrettyName(string osRelease)
    {
        foreach (var line in osRelease.Split('\n'))
        {
            var trimmed = line.Trim();
            if (trimmed.StartsWith(PrettyNameKey, StringComparison.Ordinal))
            {
                // The value may be double-quoted, single-quoted or bare.
                return trimmed[PrettyNameKey.Length..].Trim('"', '\'');
            }
        }

        return string.Empty;
    }
}
