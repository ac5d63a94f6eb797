using Monitor.Agent.Services.Linux;

namespace Monitor.Agent.Tests;

/// <summary>
/// The rules behind the resource report: CPU from /proc/stat, the disk filter and percentages.
/// </summary>
public class ResourceRuleTests
{
    [Fact]
    public void ProcStatAggregateLineCountsIowaitAsIdle()
    {
        var sample = CpuSample.Parse("cpu0 1 1 1 1 1 1 1 1\ncpu  100 20 80 600 100 50 50 0\nintr 12345\n");

        Assert.Equal(new CpuSample(700, 1000), sample);
    }

    [Theory]
    // 400 ticks elapsed, 100 of them idle.
    [InlineData(100, 200, 200, 600, 75)]
    // An invalid (missing) sample measures nothing.
    [InlineData(0, 0, 200, 600, 0)]
    // Two reads inside the same jiffy.
    [InlineData(100, 600, 100, 600, 0)]
    public void CpuUsageSinceThePreviousSample(double idleBefore, double totalBefore, double idle, double total, double usage)
    {
        Assert.Equal(usage, new CpuSample(idle, total).UsageSince(new CpuSample(idleBefore, totalBefore)));
    }

    [Fact]
    public void MountsThatAreNotDisksAreSkipped()
    {
        (string Name, string? Format, long Size)[] mounts =
        [
            ("/", "ext4", 100), ("/proc", "proc", 0), ("/dev/shm", "tmpfs", 100), ("/unknown", null, 100),
            ("/empty", "ext4", 0), ("/data", "xfs", 50)
        ];

        var disks = MountFilter.Disks(mounts, mount => mount.Name, mount => mount.Format, mount => mount.Size);

        Assert.Equal(["/", "/data"], disks.Select(disk => disk.Name));
    }

    [Theory]
    [InlineData(90, 95, 94.7)]
    [InlineData(90, 0, 0)]
    [InlineData(90, -1, 0)]
    public void SafePercentageOfAWholeAboveZero(double part, double whole, double expected)
    {
        Assert.Equal(expected, ResourceMath.SafePercentage(part, whole));
    }
}
