using System;
using System.Collections.Generic;

namespace Monitor.Agent.Services.Linux;

/// <summary>
/// The display controllers <c>lspci</c> reports - one GPU row per controller.
///
/// <para>lspci's brief form is slot and class label, colon, space, then the device and vendor name:
/// "03:00.0 VGA compatible controller: NVIDIA Corporation GK208B [GeForce GT 730] (rev a1)".
/// A line counts when the part before the first ": " ends with a display class.</para>
/// </summary>
internal static class Lspci
{
    /// <summary>
    /// The PCI class labels that describe a display device.
    /// </summary>
    private static readonly string[] DisplayClasses = ["VGA compatible controller", "3D controller", "Display controller"];

    /// <summary>
    /// Every display controller's name - the device and vendor from the brief line,
    /// with the revision suffix stripped. Lines without a name are dropped.
    /// </summary>
    public static List<string> DisplayControllers(string? lspciOutput)
    {
        var gpus = new List<string>();
        if (string.IsNullOrWhiteSpace(lspciOutput))
        {
            return gpus;
        }

        foreach (var rawLine in lspciOutput.Split('\n'))
        {
            var line = rawLine.Trim();
            // The slot ("03:00.0") has colons but no colon-space, so the first ": " ends the class
            // label.
            var separator = line.IndexOf(": ", StringComparison.Ordinal);
            if (separator < 0)
            {
                continue;
            }

            var header = line.AsSpan(0, separator);
            // The header starts with the slot, so the class is matched at its end. The match is
            // ordinal and case-sensitive.
            if (!IsDisplay(header))
            {
                continue;
            }

            // The 2 skips the ": " separator.
            var name = StripRevision(line[(separator + 2)..].Trim());
            if (name.Length > 0)
            {
                gpus.Add(name);
            }
        }

        return gpus;
    }

    /// <summary>
    /// True when the header ends with one of the display class labels.
    /// </summary>
    private static bool IsDisplay(ReadOnlySpan<char> header)
    {
        foreach (var display in DisplayClasses)
        {
            if (header.EndsWith(display, StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// lspci appends the silicon's revision as " (rev NN)" when the chip reports one; the
    /// registry names the controller, not its stepping.
    /// </summary>
    private static string StripRevision(string name)
    {
        var revision = name.LastIndexOf(" (rev ", StringComparison.Ordinal);
        // A " (rev " that is not followed by a closing ')' at the end is kept. For example,
        // "GK208B [GeForce GT 730] (rev a1)" becomes "GK208B [GeForce GT 730]".
        return revision > 0 && name.EndsWith(')') ? name[..revision] : name;
    }
}
