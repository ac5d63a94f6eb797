using System;
using System.Collections.Generic;
using System.Globalization;
using Monitor.Shared.ServerInformation;

namespace Monitor.Agent.Services.Linux;

/// <summary>
/// The memory modules the mainboard reports, from <c>dmidecode -t memory</c>.
/// </summary>
internal static class DmiMemory
{
    /// <summary>
    /// dmidecode's text for a field the firmware does not describe.
    /// </summary>
    private const string NotSpecifiedDmi = "Not Specified";

    /// <summary>
    /// Each block is a blank-line-separated record. Only <c>Memory Device</c> records count, and
    /// only those with a readable size.
    /// </summary>
    public static List<MemoryModuleInfo> Parse(string? dmidecodeOutput)
    {
        var modules = new List<MemoryModuleInfo>();
        if (string.IsNullOrWhiteSpace(dmidecodeOutput))
        {
            return modules;
        }

        // CRLF is folded to LF first; otherwise records separated by "\r\n\r\n" would not split on
        // "\n\n" and would run together.
        foreach (var block in dmidecodeOutput.Replace("\r\n", "\n").Split("\n\n"))
        {
            if (!IsMemoryDevice(block))
            {
                continue;
            }

            var capacity = CapacityGb(Field(block, "Size"));
            // A size that is missing, unparsable or in an unknown unit comes back as 0, so such a
            // record is never listed as a module.
            if (capacity <= 0)
            {
                continue;   // "No Module Installed" and the like.
            }

            modules.Add(new MemoryModuleInfo
            {
                CapacityGb = capacity,
                SpeedMhz = SpeedMhz(Field(block, "Speed")),
                Manufacturer = Meaningful(Field(block, "Manufacturer")),
                PartNumber = Meaningful(Field(block, "Part Number"))
            });
        }

        return modules;
    }

    private static bool IsMemoryDevice(string block)
    {
        foreach (var line in block.Split('\n'))
        {
            // The whole trimmed line must equal the title, so other record types whose title only
            // starts with "Memory Device" do not match.
            if (line.Trim() == "Memory Device")
            {
                return true;
            }
        }

        return false;
    }

    private static string Field(string block, string key)
    {
        foreach (var line in block.Split('\n'))
        {
            var trimmed = line.Trim();
            var colon = trimmed.IndexOf(':');
            // The key must equal the whole text before the first colon, so "Speed" does not match
            // "Configured Memory Speed". The first matching line wins.
            if (colon >= 0 && trimmed.AsSpan(0, colon).Trim().SequenceEqual(key))
            {
                // Only the first colon splits, so a value that itself holds colons keeps them.
                return trimmed[(colon + 1)..].Trim();
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// dmidecode reports sizes as <c>16 GB</c> or <c>16384 MB</c>; both are converted with
    /// binary prefixes and rounded to one decimal.
    /// </summary>
    private static double CapacityGb(string size)
    {
        var separator = size.IndexOf(' ');
        // No space, or a leading space, means there is no "number unit" pair. "No Module
        // Installed" gets past this check, then fails the number parse.
        if (separator <= 0)
        {
            return 0;
        }

        if (!double.TryParse(size.AsSpan(0, separator), NumberStyles.Float, CultureInfo.InvariantCulture,
                out var number))
        {
            return 0;
        }

        // For example, "16384 MB" gives 16.0 and "512 MB" gives 0.5.
        return size[(separator + 1)..].Trim() switch
        {
            "GB" => Math.Round(number, 1),
            "MB" => Math.Round(number / 1024.0, 1),
            "TB" => Math.Round(number * 1024.0, 1),
            "KB" => Math.Round(number / 1024.0 / 1024.0, 1),
            _ => 0
        };
    }

    private static int SpeedMhz(string speed)
    {
        var separator = speed.IndexOf(' ');
        // Only the leading number is taken and the unit is not checked: "3200 MT/s" gives 3200,
        // while "Unknown" or an empty field gives 0.
        var number = separator > 0 ? speed.AsSpan(0, separator) : speed.AsSpan();
        return int.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out var mhz) ? mhz : 0;
    }

    /// <summary>
    /// The strings dmidecode writes when it has nothing to say become empty.
    /// </summary>
    private static string Meaningful(string value)
    {
        return value is "Unknown" or NotSpecifiedDmi or "None" or "Not Available" ? string.Empty : value;
    }
}
