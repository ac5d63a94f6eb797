using System;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using Monitor.Shared.ServerInformation;
using Serilog;

namespace Monitor.Agent.Services.Linux;

/// <summary>
/// Identity, processor, memory, GPU and operating system on Linux.
///
/// <para>The BIOS and board identity comes from sysfs; processor and memory totals from
/// <c>/proc</c>; memory modules from <c>dmidecode</c> and display controllers from
/// <c>lspci</c>. A file that cannot be read leaves the value empty, and each reading stands
/// alone so one failure does not erase the rest.</para>
/// </summary>
[SupportedOSPlatform("linux")]
internal class LinuxHardwareService : IInformationService<HardwareInfo>
{
    private const string DmiPath = "/sys/class/dmi/id";
    private const string CpuinfoPath = "/proc/cpuinfo";
    private const string MeminfoPath = "/proc/meminfo";
    private const string OsReleasePath = "/etc/os-release";

    public HardwareInfo GetInfo()
    {
        var info = new HardwareInfo();
        // Each reader writes its own fields and swallows its own failures, so the order here does
        // not affect the result.
        ReadDmiIdentity(info);
        ReadProcessor(info);
        ReadMemory(info);
        ReadGpus(info);
        ReadOperatingSystem(info);
        return info;
    }

    private static void ReadDmiIdentity(HardwareInfo info)
    {
        info.Manufacturer = DmiValue("sys_vendor");
        info.Model = DmiValue("product_name");
        info.SerialNumber = DmiValue("product_serial");
        info.BiosVersion = DmiValue("bios_version");
        info.BiosDate = BiosDate(DmiValue("bios_date"));
    }

    private static void ReadProcessor(HardwareInfo info)
    {
        var cpu = CpuInfoReading.Parse(ReadOrEmpty(CpuinfoPath));
        info.CpuName = cpu.ModelName;
        info.CpuCores = cpu.PhysicalCores;
        info.CpuLogicalProcessors = cpu.LogicalProcessors;
    }

    /// <summary>
    /// The total from <c>/proc/meminfo</c>, replaced by the sum of the modules when
    /// <c>dmidecode -t memory</c> reports any.
    /// </summary>
    private static void ReadMemory(HardwareInfo info)
    {
        // The kernel total is set first, so it stands when dmidecode fails or lists no module with
        // a readable size.
        info.TotalMemoryGb = MemoryReading.Parse(ReadOrEmpty(MeminfoPath)).TotalGb;
        var modules = DmiMemory.Parse(CommandOutput.Run("dmidecode", "-t", "memory"));
        if (modules.Count == 0)
        {
            return;
        }

        info.MemoryModules = modules;
        // The installed capacity replaces the kernel figure. For example, two 8 GB modules give
        // 16.0.
        info.TotalMemoryGb = Math.Round(modules.Sum(m => m.CapacityGb), 1);
    }

    /// <summary>
    /// The display controllers lspci reports; none leaves the default untouched.
    /// </summary>
    private static void ReadGpus(HardwareInfo info)
    {
        var gpus = Lspci.DisplayControllers(CommandOutput.Run("lspci"));
        if (gpus.Count > 0)
        {
            info.Gpus = gpus;
        }
    }

    private static void ReadOperatingSystem(HardwareInfo info)
    {
        info.OsCaption = OsRelease.PrettyName(ReadOrEmpty(OsReleasePath));
    }

    private static string DmiValue(string file)
    {
        try
        {
            var path = Path.Combine(DmiPath, file);
            // A missing file gives an empty value without a warning. Only a failed read is logged.
            return File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Could not read DMI id {File}", file);
            return string.Empty;
        }
    }

    /// <summary>
    /// dmi/id/bios_date is MM/dd/yyyy; anything else - an empty file, a vendor's own
    /// format - stays unrecorded.
    /// </summary>
    private static DateTime? BiosDate(string value)
    {
        // Time is midnight. The kind is marked UTC without any conversion.
        return value.Length > 0
            && DateTime.TryParseExact(value, "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var parsed)
                ? DateTime.SpecifyKind(parsed, DateTimeKind.Utc)
                : null;
    }

    private static string ReadOrEmpty(string path)
    {
        try
        {
            // There is no existence check here, so a missing file is also logged and reads as
            // empty.
            return File.ReadAllText(path);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Could not read {Path}", path);
            return string.Empty;
        }
    }
}
