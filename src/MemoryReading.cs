namespace Monitor.Agent.Services.Linux;

/// <summary>
/// One reading of memory held by a Linux host, in gigabytes, parsed from /proc/meminfo.
/// </summary>
internal readonly record struct MemoryReading(double TotalGb, double AvailableGb) {
    /// <summary>
    /// How much memory is actually in use with everything running.
    /// </summary>
    public double UsedGb => Math.Round(TotalGb - AvailableGb, 3);

    /// <summary>
    /// Used memory as a share of the whole, as a percentage.
    /// </summary>
    public double UsagePercentage => ResourceMath.SafePercentage(UsedGb, TotalGb);

    /// <summary>
    /// Pull MemTotal and MemAvailable out of a /proc/meminfo dump and turn them into gigabytes.
    /// </summary>
    public static MemoryReading Parse(string procMeminfo) {
        double totalKilobytes = KilobytesOf(procMeminfo, "MemTotal");
        // A missing MemAvailable reads as 0, which makes UsedGb equal the whole total.
        double availableKilobytes = KilobytesOf(procMeminfo, "MemAvailable");

        return new MemoryReading(ToGigabytes(totalKilobytes), ToGigabytes(availableKilobytes));
    }

    /// <summary>
    /// Divides by 1024 twice, so 32768764 kB becomes 31.251.
    /// </summary>
    private static double ToGigabytes(double kilobytes) => Math.Round(kilobytes / 1024 / 1024, 3);

    // The number on the "MemTotal: 32768764 kB" style line for the given label,
    // or 0 when the label is missing or its value cannot be read.
    private static double KilobytesOf(string text, string label) {
        foreach (string line in text.Split('\n')) {
            int colon = line.IndexOf(':');

            // The whole trimmed label must match, so a label that only begins with the one asked
            // for is skipped.
            if (colon < 0 || !line.AsSpan(0, colon).Trim().SequenceEqual(label)) {
                continue;
            }

            ReadOnlySpan<char> value = line.AsSpan(colon + 1).Trim();
            int space = value.IndexOf(' ');

            // Keeps just the number before the unit.
            if (space > 0) {
                value = value[..space];
            }

            // Invariant culture keeps parsing independent of the host locale.
            return double.TryParse(value, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out double kilobytes) ? kilobytes : 0;
        }

        return 0;
    }
}
