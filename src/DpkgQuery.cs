using System;
using System.Collections.Generic;
using Monitor.Shared.ServerInformation;

namespace Monitor.Agent.Services.Linux;

/// <summary>
/// The installed-package inventory, read with <c>dpkg-query</c>.
///
/// <para>The output is tab-delimited, since a maintainer's contact line can hold spaces.</para>
/// </summary>
internal static class DpkgQuery
{
    /// <summary>
    /// The dpkg-query format string: tab-delimited package, version, maintainer and
    /// abbreviated db status.
    /// </summary>
    public const string Format = "${Package}\t${Version}\t${Maintainer}\t${db:Status-Abbrev}\n";

    /// <summary>
    /// Records in the format above, minus anything that is not installed (such as <c>rc</c>,
    /// a removed package with its config files left behind). Ordered by name.
    /// </summary>
    public static List<InstalledProgram> Parse(string? dpkgOutput)
    {
        var programs = new List<InstalledProgram>();
        if (string.IsNullOrWhiteSpace(dpkgOutput))
        {
            return programs;
        }

        // Every record ends in "\n", so the last split entry is empty and is skipped below.
        foreach (var line in dpkgOutput.Split('\n'))
        {
            if (line.Length == 0)
            {
                continue;
            }

            var fields = line.Split('\t');
            // A line with fewer than four tab-separated fields does not match the format and is
            // dropped.
            if (fields.Length < 4 || !IsInstalled(fields[3]))
            {
                continue;
            }

            programs.Add(new InstalledProgram
            {
                Name = fields[0].Trim(),
                Version = fields[1].Trim(),
                Publisher = PublisherOf(fields[2])
            });
        }

        // The order ignores case and the current culture.
        programs.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
        return programs;
    }

    /// <summary>
    /// The second character of the status abbreviation is the package's current state;
    /// <c>i</c> is installed. Anything shorter than two characters is not a package line.
    /// </summary>
    private static bool IsInstalled(string statusAbbrev)
    {
        var status = statusAbbrev.Trim();
        // "ii" is installed. "rc" and a blank status are not.
        return status.Length >= 2 && status[1] == 'i';
    }

    /// <summary>
    /// The maintainer field is "Name &lt;address&gt;"; the publisher is the display name,
    /// not the address.
    /// </summary>
    private static string PublisherOf(string maintainer)
    {
        var angle = maintainer.IndexOf('<');
        // The text before '<' is kept. When there is no '<', or the field starts with one, the
        // whole field is kept.
        return (angle > 0 ? maintainer[..angle] : maintainer).Trim();
    }
}
