using System.Globalization;

namespace Monitor.Agent.Services.Linux;

/// <summary>
/// The parts of <c>/proc/cpuinfo</c> the CPU panel reports: the marketing model name plus the
/// physical-core and logical-processor counts. <c>model name</c> is identical on every logical
/// processor, and a VM's arrives reformatted ("CPU @ 2.30GHz") while bare metal's is padded
/// ("CPU           @ 2.40GHz"), so the value is taken from whichever entry carries one rather than
/// assuming a particular processor's entry comes first.
/// <para>
/// Kept out of <see cref="LinuxHardwareService"/> because assembling it is pure text work: the
/// collector only supplies the file, which lets the parsing be tested off Linux against recorded
/// <c>/proc/cpuinfo</c> samples of every layout cloud guests produce.
/// </para>
/// </summary>
/// <param name="ModelName">The processor's marketing name; empty when the section carries none.</param>
/// <param name="PhysicalCores">
/// Core count from the <c>physical id</c>/<c>core id</c> pairs, falling back to <c>cpu cores</c>
/// and then to the logical count for the rare layout (notably an ARM SBC) that states neither.
/// </param>
/// <param name="LogicalProcessors">Count of <c>processor</c> entries.</param>
internal readonly record struct CpuInfoReading(string ModelName, int PhysicalCores, int LogicalProcessors)
{
    /// <summary>
    /// Reads <c>/proc/cpuinfo</c>. The (<c>physical id</c>, <c>core id</c>) pair is what names a
    /// physical core exactly, counting hyperthread siblings once, so the distinct pairs give the
    /// core count. When no pair is present the <c>cpu cores</c> field is used, and failing that the
    /// logical count.
    /// </summary>
    /// <param name="procCpuinfo">The text of <c>/proc/cpuinfo</c>.</param>
    public static CpuInfoReading Parse(string procCpuinfo)
    {
        var modelName = string.Empty;
        var logicalProcessors = 0;
        var cpuCoresField = 0;
        var physicalCores = new HashSet<(string PhysicalId, string CoreId)>();
        var physicalId = string.Empty;

        foreach (var line in procCpuinfo.Split('\n'))
        {
            // Lines without a colon, such as the blank lines between processor blocks, are
            // skipped. Only the first colon splits, so a value containing colons stays whole.
            var separator = line.IndexOf(':');
            if (separator < 0)
                continue;

            var key = line.AsSpan(0, separator).Trim();
            var value = line.AsSpan(separator + 1).Trim().ToString();

            if (key.SequenceEqual("processor"))
            {
                logicalProcessors++;
                // Reset per processor entry so a later core id cannot pair with the previous
                // processor's physical id. A core id arriving before any physical id pairs with an
                // empty id.
                physicalId = string.Empty;
            }
            else if (key.SequenceEqual("model name"))
            {
                // An empty value never overwrites a name already found, so any non-empty entry is
                // kept wherever it appears.
                if (value.Length > 0)
                    modelName = value;
            }
            else if (key.SequenceEqual("physical id"))
            {
                physicalId = value;
            }
            else if (key.SequenceEqual("core id"))
            {
                // Hyperthread siblings repeat the same pair, so the set counts each core once. For
                // example, 4 cores with 2 threads each give 8 entries but 4 distinct pairs.
                physicalCores.Add((physicalId, value));
            }
            else if (key.SequenceEqual("cpu cores")
                     && int.TryParse(
                         value,
                         NumberStyles.Integer,
                         CultureInfo.InvariantCulture,
                         out var cores))
            {
                // The last parseable value wins. A non-numeric value is ignored and keeps the
                // earlier one.
                cpuCoresField = cores;
            }
        }

        // Zero pairs and a zero or absent cpu cores field both fall through to the logical count.
        // Empty input therefore yields 0 cores.
        var resolvedCores = physicalCores.Count > 0
            ? physicalCores.Count
            : cpuCoresField > 0 ? cpuCoresField : logicalProcessors;

        return new CpuInfoReading(modelName, resolvedCores, logicalProcessors);
    }
}
