using System.Runtime.Versioning;
using Monitor.Shared.ServerInformation;

namespace Monitor.Agent.Services.Linux;

/// <summary>
/// The running state of every service unit - one <c>systemctl list-units</c> call over all
/// service units, active or not.
/// </summary>
[SupportedOSPlatform("linux")]
internal class LinuxServiceStateService : IInformationService<ServiceStateInfo>
{
    public ServiceStateInfo GetInfo()
    {
        return new ServiceStateInfo
        {
            States = SystemdUnits.ParseStates(Systemctl.Run("list-units", "--type=service", "--all", "--output=json"))
        };
    }
}
