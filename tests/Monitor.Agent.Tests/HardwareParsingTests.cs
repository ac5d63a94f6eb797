/*
 * Feeds fixed text to the static readers for processor, memory, memory modules, display
 * controllers and operating system name, and checks the values each one pulls out. Every input is
 * written inline, so no program runs and no host file is read. A change in how a reader splits
 * lines, matches keys, converts units or falls back when a field is missing shows up here as a
 * wrong value. Several cases run the same reader over inputs that differ in just one field, so
 * each fallback rule is pinned down.
 */
using Monitor.Agent.Services.Linux;

namespace Monitor.Agent.Tests;

/// <summary>
/// The readers behind the hardware report: /proc/cpuinfo, /proc/meminfo, dmidecode, lspci and
/// /etc/os-release.
/// </summary>
public class HardwareParsingTests
{
    /// <summary>
    /// In the first case the "cpu cores" value of 8 loses to the counted physical and core id
    /// pairs. The third has no core ids, so the value 4 is taken. The fourth has neither, so the
    /// core count falls back to the three processor entries.
    /// </summary>
    [Theory]
    // Two hyperthread siblings of core 0 and one thread of core 1: two cores, three processors.
    [InlineData("processor: 0\nphysical id: 0\ncore id: 0\ncpu cores: 8\n\nprocessor: 1\nphysical id: 0\ncore id: 0\n\nprocessor: 2\nphysical id: 0\ncore id: 1\n", 2, 3)]
    // The same core id on two sockets is two cores.
    [InlineData("processor: 0\nphysical id: 0\ncore id: 0\n\nprocessor: 1\nphysical id: 1\ncore id: 0\n", 2, 2)]
    [InlineData("processor: 0\ncpu cores: 4\n\nprocessor: 1\ncpu cores: 4\n", 4, 2)]
    [InlineData("processor: 0\n\nprocessor: 1\n\nprocessor: 2\n", 3, 3)]
    public void CpuCoresCountEachCoreOnceThenFallBack(string cpuinfo, int cores, int logical)
    {
        var reading = CpuInfoReading.Parse(cpuinfo);

        Assert.Equal(cores, reading.PhysicalCores);
        Assert.Equal(logical, reading.LogicalProcessors);
    }

    [Fact]
    public void CpuModelNameFromAnyEntryAndNotOverwrittenByAnEmptyOne()
    {
        // Entries 0 and 2 have an empty model name, so the reader must keep the single non-empty
        // name and not let a later empty one replace it.
        var reading = CpuInfoReading.Parse(
            "processor: 0\nmodel name:\n\nprocessor: 1\nmodel name: Xeon CPU @ 2.30GHz\n\nprocessor: 2\nmodel name:\n");

        Assert.Equal("Xeon CPU @ 2.30GHz", reading.ModelName);
    }

    /// <summary>
    /// kB are divided by 1048576 to give gigabytes: 2097152 kB is 2 and 524288 kB is 0.5, and the
    /// used share (2 - 0.5) / 2 is 75 percent. MemFree is not used in place of MemAvailable.
    /// </summary>
    [Theory]
    [InlineData("MemTotal: 2097152 kB\nMemAvailable: 524288 kB\n", 2, 0.5, 75)]
    // Without MemAvailable all memory counts as used.
    [InlineData("MemTotal: 2097152 kB\nMemFree: 524288 kB\n", 2, 0, 100)]
    // A label that only begins with MemTotal is not MemTotal.
    [InlineData("MemTotalHuge: 4194304 kB\nMemTotal: 1048576 kB\nMemAvailable: 1048576 kB\n", 1, 1, 0)]
    public void MeminfoInGigabytes(string meminfo, double total, double available, double usage)
    {
        var reading = MemoryReading.Parse(meminfo);

        Assert.Equal(total, reading.TotalGb);
        Assert.Equal(available, reading.AvailableGb);
        Assert.Equal(usage, reading.UsagePercentage);
    }

    /// <summary>
    /// The same input runs with LF and with CRLF endings, so a trailing carriage return must
    /// neither stay in a value nor stop a number from parsing.
    /// </summary>
    [Theory]
    [InlineData("\n")]
    [InlineData("\r\n")]
    public void DmidecodeModulesWithReadableSizes(string lineEnd)
    {
        // Three memory devices: a filled slot, an empty slot, and a smaller module whose speed,
        // maker and part number hold no real value.
        const string output = """
            # dmidecode 3.4
            Handle 0x0011, DMI type 17, 40 bytes
            Memory Device
            	Size: 16 GB
            	Configured Memory Speed: 2933 MT/s
            	Speed: 3200 MT/s
            	Manufacturer: Samsung
            	Part Number: M378A2K43CB1-CTD

            Handle 0x0012, DMI type 17, 40 bytes
            Memory Device
            	Size: No Module Installed
            	Manufacturer: Samsung

            Handle 0x0013, DMI type 17, 40 bytes
            Memory Device
            	Size: 512 MB
            	Speed: Unknown
            	Manufacturer: Not Specified
            	Part Number: None
            """;

        var modules = DmiMemory.Parse(output.Replace("\n", lineEnd));

        // The empty slot gives no module, so two remain. The first takes Speed 3200 over the
        // configured 2933, and 512 MB becomes 0.5 GB, while "Unknown", "Not Specified" and "None"
        // read as 0 and empty.
        Assert.Collection(modules,
            module =>
            {
                Assert.Equal(16, module.CapacityGb);
                Assert.Equal(3200, module.SpeedMhz);
                Assert.Equal("Samsung", module.Manufacturer);
                Assert.Equal("M378A2K43CB1-CTD", module.PartNumber);
            },
            module =>
            {
                Assert.Equal(0.5, module.CapacityGb);
                Assert.Equal(0, module.SpeedMhz);
                Assert.Equal("", module.Manufacturer);
                Assert.Equal("", module.PartNumber);
            });
    }

    [Fact]
    public void LspciDisplayControllersWithoutRevision()
    {
        const string output = """
            00:02.0 VGA compatible controller: Intel Corporation HD Graphics 630 (rev 04)
            00:1f.6 Ethernet controller: Intel Corporation Ethernet Connection (2) I219-V
            01:00.0 3D controller: NVIDIA Corporation GP107M [GeForce GTX 1050 Mobile] (rev a1)
            02:00.0 Display controller: Matrox Electronics Systems Ltd. MGA G200e
            """;

        // The Ethernet line is dropped; VGA, 3D and display controllers keep the text after their
        // class's colon, with a trailing revision in parentheses removed.
        Assert.Equal(
            ["Intel Corporation HD Graphics 630", "NVIDIA Corporation GP107M [GeForce GTX 1050 Mobile]", "Matrox Electronics Systems Ltd. MGA G200e"],
            Lspci.DisplayControllers(output));
    }

    [Theory]
    [InlineData("NAME=\"Debian GNU/Linux\"\nPRETTY_NAME=\"Debian GNU/Linux 12 (bookworm)\"\n", "Debian GNU/Linux 12 (bookworm)")]
    [InlineData("NAME=Alpine\nID=alpine\n", "")]
    public void OsReleasePrettyNameWithoutQuotes(string osRelease, string expected)
    {
        Assert.Equal(expected, OsRelease.PrettyName(osRelease));
    }
}
