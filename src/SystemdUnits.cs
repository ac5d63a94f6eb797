using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Monitor.Shared.ServerInformation;
using Serilog;

namespace Monitor.Agent.Services.Linux;

/// <summary>
/// The service units systemd reports: the JSON array of <c>systemctl list-units --output=json</c>
/// and the <c>Key=value</c> blocks of <c>systemctl show</c>.
/// </summary>
internal static class SystemdUnits
{
    /// <summary>
    /// One unit of the listing: its name, sub state (how it runs now) and description.
    /// </summary>
    private readonly record struct Unit(string Name, string State, string Description);

    /// <summary>
    /// Each listed unit's name and running state. Unreadable JSON gives an empty list.
    /// </summary>
    /// <param name="listUnitsJson">What <c>systemctl list-units --output=json</c> printed.</param>
    public static List<ServiceState> ParseStates(string listUnitsJson)
    {
        return Units(listUnitsJson)
            .Select(unit => new ServiceState { Name = unit.Name, State = unit.State })
            .ToList();
    }

    /// <summary>
    /// Each listed unit, with the start type, service type and unit-file path of its block in the
    /// <c>systemctl show</c> output, matched by <c>Id</c>. A unit without a block keeps those
    /// empty.
    /// </summary>
    /// <param name="listUnitsJson">What <c>systemctl list-units --output=json</c> printed.</param>
    /// <param name="showOutput">What <c>systemctl show</c> printed for the same units.</param>
    public static List<InstalledService> ParseInstalled(string listUnitsJson, string showOutput)
    {
        var blocks = Blocks(showOutput);
        return Units(listUnitsJson).Select(unit =>
        {
            var properties = blocks.GetValueOrDefault(unit.Name) ?? [];
            return new InstalledService
            {
                Name = unit.Name,
                Description = unit.Description,
                State = unit.State,
                StartType = properties.GetValueOrDefault("UnitFileState", string.Empty),
                ServiceType = properties.GetValueOrDefault("Type", string.Empty),
                UnitFilePath = properties.GetValueOrDefault("FragmentPath", string.Empty)
            };
        }).ToList();
    }

    private static List<Unit> Units(string listUnitsJson)
    {
        // Empty output is no listing rather than unreadable JSON: systemctl failed, which
        // CommandOutput has logged, or listed nothing.
        if (string.IsNullOrWhiteSpace(listUnitsJson))
        {
            return [];
        }

        try
        {
            using var document = JsonDocument.Parse(listUnitsJson);
            return document.RootElement.EnumerateArray()
                .Select(unit => new Unit(Text(unit, "unit"), Text(unit, "sub"), Text(unit, "description")))
                .ToList();
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException)
        {
            // InvalidOperationException is valid JSON of the wrong shape: not an array of objects.
            Log.Warning(ex, "Could not read the systemctl unit listing");
            return [];
        }
    }

    private static string Text(JsonElement unit, string key)
    {
        return unit.TryGetProperty(key, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()!
            : string.Empty;
    }

    /// <summary>
    /// The blank-line-separated blocks of <c>systemctl show</c>, each by its <c>Id</c>.
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>> Blocks(string showOutput)
    {
        var blocks = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);
        foreach (var block in showOutput.Replace("\r\n", "\n").Split("\n\n"))
        {
            var properties = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var line in block.Split('\n'))
            {
                // Only the first '=' splits, so a value holding '=' stays whole.
                var equals = line.IndexOf('=');
                if (equals > 0)
                {
                    properties[line[..equals]] = line[(equals + 1)..].Trim();
                }
            }

            if (properties.TryGetValue("Id", out var id))
            {
                blocks[id] = properties;
            }
        }

        return blocks;
    }
}
