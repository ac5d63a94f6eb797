using System.Runtime.Versioning;
using Monitor.Shared.ServerInformation;

namespace Monitor.Agent.Services.Linux;

/// <summary>
/// The installed-package inventory on Linux, via dpkg - one process launch.
/// Output that is empty yields an empty inventory.
/// </summary>
[SupportedOSPlatform("linux")]
internal class LinuxSoftwareService : IInformationService<SoftwareInfo>
{
    public SoftwareInfo GetInfo()
    {
        var info = new SoftwareInfo();
        // The format goes as a single -f= argument. It carries literal tab and newline characters,
        // which Parse splits on.
        info.Programs = DpkgQuery.Parse(CommandOutput.Run("dpkg-query", "-W", "-f=" + DpkgQuery.Format));
        return info;
    }
}
