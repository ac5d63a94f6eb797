/*
 * Calls each Linux service's GetInfo against this machine, or against the programs the static
 * constructor puts first on PATH, and checks each report's shape. The constructor runs once before
 * any test, so every systemctl or who lookup here finds the stubs directory's systemctl and the
 * written who script first. Values that depend on the host are checked only by bounds, while the
 * service tests expect the exact units the stub lists. One test makes who stall by creating a flag
 * file and removes it afterward.
 */
using System.Runtime.Versioning;
using Monitor.Agent.Services.Linux;

namespace Monitor.Agent.Tests;

/// <summary>
/// One test a job, each through the service the start runs. The class puts the systemctl
/// stand-in and a recorded who first on PATH, for every job here that calls a program.
/// </summary>
[SupportedOSPlatform("linux")]
public class JobTests
{
    /// <summary>
    /// One user appears on two lines and another on one, so the probe must give each name once.
    /// </summary>
    private const string RecordedWho = """
        alice    pts/0        2026-12-14 09:12 (workstation)
        bob      pts/1        2026-12-14 09:30 (laptop)
        alice    pts/2        2026-12-14 10:02 (workstation)
        """;

    /// <summary>While this file stands beside the recorded who, it prints and then stalls.</summary>
    private static readonly string WhoStallFlag;

    static JobTests()
    {
        // Climbs from the test output directory through its parents until one holds
        // stubs/systemctl.
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "stubs", "systemctl")))
        {
            root = Path.GetDirectoryName(root)!;
        }

        var recorded = Directory.CreateTempSubdirectory("who-").FullName;
        var who = Path.Combine(recorded, "who");
        WhoStallFlag = Path.Combine(recorded, "stall");
        // The script prints the recorded lines from a quoted here-document, then sleeps 30 seconds
        // only while the flag file exists, well past CommandOutput's 10-second wait.
        File.WriteAllText(who, $"#!/bin/sh\ncat <<'EOF'\n{RecordedWho}\nEOF\n[ -e {WhoStallFlag} ] && sleep 30\n");
        File.SetUnixFileMode(who, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        var path = Environment.GetEnvironmentVariable("PATH");
        // Stubs first, then the who directory, then the old PATH, so a lookup by name finds these
        // before any system program.
        Environment.SetEnvironmentVariable("PATH", $"{Path.Combine(root, "stubs")}:{recorded}:{path}");
    }

    [Fact]
    public void HardwareReportsThisMachinesProcessorMemoryAndOs()
    {
        var info = new LinuxHardwareService().GetInfo();

        Assert.True(info.CpuLogicalProcessors > 0);
        Assert.InRange(info.CpuCores, 1, info.CpuLogicalProcessors);
        Assert.True(info.TotalMemoryGb > 0);
        // The caption must equal the PRETTY_NAME value with its double quotes removed.
        Assert.Contains($"PRETTY_NAME=\"{info.OsCaption}\"", File.ReadAllText("/etc/os-release"));
    }

    [Fact]
    public void SoftwareListsDpkgWithItsVersion()
    {
        var info = new LinuxSoftwareService().GetInfo();

        Assert.Contains(info.Programs, program => program.Name == "dpkg" && program.Version.Length > 0);
    }

    [Fact]
    public void ProcessesIncludeThisOne()
    {
        var info = new LinuxProcessService().GetInfo();

        Assert.Contains(info.Processes, process => process.Id == Environment.ProcessId);
    }

    [Fact]
    public void ResourcesOnTwoTicksOfOneInstance()
    {
        var service = new LinuxResourceService();
        // The first call sets the instance's CPU baseline, so the second measures usage against
        // it.
        service.GetInfo();
        var info = service.GetInfo();

        Assert.True(info.TotalMemory > 0);
        Assert.InRange(info.CpuUsagePercentage, 0, 100);
        Assert.Contains(info.Disks, disk => disk.DiskName == "/" && disk.DiskSize > 0);
    }

    [Fact]
    public void ServiceStatesComeFromTheUnitListing()
    {
        var info = new LinuxServiceStateService().GetInfo();

        // The five units and their states come from the stubbed listing, not from this machine.
        Assert.Equal(5, info.States.Count);
        Assert.Contains(info.States, state => state.Name == "cron.service" && state.State == "running");
        Assert.Contains(info.States, state => state.Name == "nginx.service" && state.State == "failed");
    }

    [Fact]
    public void ServiceInventoryJoinsTheListingWithShow()
    {
        var info = new LinuxServiceInventoryService().GetInfo();

        var apt = Assert.Single(info.Services, service => service.Name == "apt-daily.service");
        Assert.Equal("Daily apt download activities", apt.Description);
        Assert.Equal("dead", apt.State);
        Assert.Equal("static", apt.StartType);
        Assert.Equal("oneshot", apt.ServiceType);
        Assert.Equal("/lib/systemd/system/apt-daily.service", apt.UnitFilePath);
        Assert.Equal(5, info.Services.Count);
    }

    [Fact]
    public void LoggedInUsersEachOnceFromWho()
    {
        Assert.Equal(["alice", "bob"], new LinuxSessionProbe().LoggedInUsers());
    }

    [Fact]
    public void LoggedInUsersGiveUpOnAWhoThatStalls()
    {
        // With the flag present, who prints and then sleeps, so the probe should be cut off at the
        // 10-second timeout and return nothing; the 20-second bound leaves room above that.
        File.Create(WhoStallFlag).Dispose();
        try
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            Assert.Empty(new LinuxSessionProbe().LoggedInUsers());
            Assert.InRange(clock.Elapsed.TotalSeconds, 0, 20);
        }
        finally
        {
            // Deleting the flag in finally keeps the other who test from stalling when an assert
            // here fails.
            File.Delete(WhoStallFlag);
        }
    }
}
