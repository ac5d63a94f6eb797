using System;

namespace Monitor.Agent.Services.Linux;

/// <summary>
/// Arithmetic shared by the resource readings.
/// </summary>
internal static class ResourceMath
{
    /// <summary>
    /// <paramref name="part"/> as a percentage of <paramref name="whole"/>, to one decimal; 0 when
    /// the whole is 0 or less, as it is when a reading failed.
    /// </summary>
    public static double SafePercentage(double part, double whole)
    {
        // For example, 90 of 95 gives 94.7.
        return whole > 0 ? Math.Round(part / whole * 100, 1) : 0;
    }
}
