using System.Globalization;

namespace Monitor.Agent.Services.Linux;

/// <summary>
/// One reading of the aggregate <c>cpu</c> line in <c>/proc/stat</c>. The line's jiffy counters
/// are cumulative since boot and never reset, so the meaningful figure is the delta between two
/// readings — which is why this is kept as a pure value instead of being computed where the file
/// is read. That is what makes <see cref="UsageSince"/> testable against recorded samples without
/// a Linux host or a running collector.
/// </summary>
/// <param name="Idle">Cumulative idle ticks: the <c>idle</c> and <c>iowait</c> fields together.</param>
/// <param name="Total">Cumulative ticks across every field on the line.</param>
internal readonly record struct CpuSample(double Idle, double Total)
{
    /// <summary>
    /// Whether the source line was present and usable. A zero <see cref="Total"/> is the safe
    /// default when the aggregate line is missing or unparseable, which is why
    /// <see cref="UsageSince"/> treats a zero-total reading as "no data" rather than as 0% usage.
    /// </summary>
    public bool IsValid => Total > 0;

    /// <summary>
    /// Parses the aggregate <c>cpu  user nice system idle iowait irq softirq steal…</c> line of a
    /// <c>/proc/stat</c> snapshot. Neither a missing line (stripped sandbox, container without
    /// host <c>/proc</c>) nor a malformed one is a failure: both leave the sample invalid, so the
    /// provider keeps reporting its independent figures instead of throwing.
    /// </summary>
    /// <param name="procStat">The text of <c>/proc/stat</c>.</param>
    public static CpuSample Parse(string procStat)
    {
        foreach (var line in procStat.Split('\n'))
        {
            // The trailing space matches only the aggregate line and excludes per-core lines such
            // as cpu0.
            if (!line.StartsWith("cpu "))
                continue;

            var fields = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var total = 0d;
            var idle = 0d;

            // fields[0] is the literal "cpu"; idle (4) and iowait (5) count as idle time, and every
            // field counts toward the total.
            for (var i = 1; i < fields.Length; i++)
            {
                // An unparseable field is dropped rather than rejecting the line, so the total is
                // still built from the remaining fields.
                if (!double.TryParse(
                        fields[i],
                        NumberStyles.Float,
                        CultureInfo.InvariantCulture,
                        out var value))
                    continue;

                total += value;
                if (i is 4 or 5)
                    idle += value;
            }

            // Only the first aggregate line is read.
            return new CpuSample(idle, total);
        }

        // The default has a zero Total, which is what makes IsValid false.
        return default;
    }

    /// <summary>
    /// Usage over the interval since <paramref name="previous"/>, as a percentage:
    /// <c>(totalDelta - idleDelta) / totalDelta × 100</c>, over the same idle-including-iowait /
    /// everything split <see cref="Parse"/> makes. Returns 0 when either sample is not
    /// <see cref="IsValid"/> (no line to read) or the elapsed interval carried no ticks
    /// (two reads inside the same jiffy), and clamps the result into [0, 100].
    /// </summary>
    /// <param name="previous">The earlier reading; the interval is measured from it to this one.</param>
    public double UsageSince(CpuSample previous)
    {
        if (!IsValid || !previous.IsValid)
            return 0;

        var total = Total - previous.Total;
        var idle = Idle - previous.Idle;
        // This guards the division when no ticks elapsed or the counters went backwards.
        if (total <= 0)
            return 0;

        // For example, a total delta of 400 with an idle delta of 100 gives 300 / 400 × 100 = 75.
        // The clamp keeps an idle delta above the total delta, or a negative one, inside [0, 100].
        return Math.Clamp(Math.Round((total - idle) / total * 100, 3), 0, 100);
    }
}
