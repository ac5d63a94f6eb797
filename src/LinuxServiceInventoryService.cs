using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using Monitor.Shared.ServerInformation;

namespace Monitor.Agent.Services.Linux;

/// <summary>
/// The server service list and inventory on Linux, via systemd:
/// <c>systemctl list-units</c> for the loaded units and their running state,
/// then <c>systemctl show</c> over exactly that name set for each one's identity,
/// start type and unit-file path.
/// </summary>
[SupportedOSPlatform("linux")]
internal class LinuxServiceInventoryService : IInformationService<ServiceInventoryInfo>
{
    public ServiceInventoryInfo GetInfo()
    {
        var units = Systemctl.Run("list-units", "--type=service", "--all", "--output=json");
        if (units.Length == 0)
        {
            // An empty listing returns before the second systemctl call.
            return new ServiceInventoryInfo();
        }

        var names = SystemdUnits.ParseStates(units).Select(state => state.Name).ToArray();
        if (names.Length == 0)
        {
            // With no names, systemctl show would describe the manager instead of units, so the
            // call is skipped.
            return new ServiceInventoryInfo();
        }

        var described = new List<string>
        {
            "show",
            "--property=Id",
            "--property=UnitFileState",
            "--property=Type",
            "--property=FragmentPath"
        };
        // All names go to one show call, so the whole inventory costs two process launches.
        described.AddRange(names);
        var properties = Systemctl.Run(described.ToArray());

        return new ServiceInventoryInfo
        {
            Services = SystemdUnits.ParseInstalled(units, properties)
        };
    }
}
